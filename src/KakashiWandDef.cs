/*
 * Builds a wand with four voice spells. PickBase chooses the prefab to build on. Setup then adds
 * one spell component per spell to that template. Each component gets a cloned and stripped copy
 * of donor spell data, with charges and recharge taken from config, and that data is also
 * registered against the spell's type in SpellDataStore. After calling KakashiCastLog.Hook, Setup
 * replaces the voice spell's list with the four new components. Phrases and SpellAbout map the
 * same four keys to the spoken phrase and the description text.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // =========================================================================
    // KAKASHI WAND — lightning bolt · ninja hound summoning · copy ninja ·
    // kamui.
    // =========================================================================
    internal sealed class KakashiWandDef : CustomWand
    {
        /// <summary>
        /// The two dictionaries and the Clone calls in Setup all use these constants, so changing a
        /// value here changes the key in all three places together.
        /// </summary>
        public const string KeyLightning = "KAKASHI_LIGHTNING";
        public const string KeyHounds    = "KAKASHI_NINJA_HOUNDS";
        public const string KeySharingan = "KAKASHI_SHARINGAN_COPY";
        public const string KeyKamui     = "KAKASHI_KAMUI";

        public override string Id => "KakashiWand";
        public override string NameKey => "KAKASHI_WAND_NAME";
        public override string DisplayName => Cfg.KakashiWandName.Value;
        public override Color Tint => new Color(0.72f, 0.78f, 0.92f, 1f);
        protected override Type KeepSpellType => null;                  // built entirely in Setup
        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyLightning, Cfg.KakashiLightningPhrase.Value },
            { KeyHounds,    Cfg.KakashiHoundsPhrase.Value },
            { KeySharingan, Cfg.KakashiSharinganPhrase.Value },
            { KeyKamui,     Cfg.KakashiKamuiPhrase.Value },
        };
        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyLightning, "A bolt of lightning strikes whatever is under your crosshair." },
            { KeyHounds,    "Hounds burst out of the ground around the nearest monster, pin it down and bite." },
            { KeySharingan, "Your eye glows red and you cast the last spell another player cast near you." },
            { KeyKamui,     "Space twists into a vortex that swallows the monster or object you aim at." },
        };

        /// <summary>
        /// Walks the preferred prefab names and returns the first prefab that exists and whose
        /// NetworkPuppetWandProp holds a VoiceSpell. If none qualifies, it asks the catalog for a
        /// wand carrying a PushSpell.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            string[] names = { "PropWandOfAstral", "PropWandOfIllusions", "PropWandOfBasics" };
            foreach (string n in names)
            {
                GameObject p = catalog.PrefabNamed(n);
                // A missing prefab is skipped and the search goes on to the next name.
                if (p == null) continue;
                var npwp = p.GetComponent<NetworkPuppetWandProp>();
                if (npwp != null && npwp.Spell is VoiceSpell) return p;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        /// <summary>
        /// Logs an error and returns false when no fallback data can be found. Otherwise it
        /// attaches all four spells and returns true.
        /// </summary>
        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Effect donors: the telekinetic blast's impact sound is reused for the hounds.
            SpellData fb = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_ARC_SWAP");
            if (fb == null) { Plugin.Log.LogError("Kakashi Wand: couldn't find any of the game's spells to base it on."); return false; }
            // Unlike fb, this lookup has no fallback, so it can be null and is checked before use
            // below.
            SpellData doneMover = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            // Lightning - strikes whatever is under the crosshair.
            var lightning = tpl.AddComponent<KakashiLightningSpell>();
            // Each spell's data is cloned from its preferred donor, or from fb when none of those
            // donors is found. The clone gets its own display name, key, and config charge and
            // recharge counts.
            SpellData lData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? fb, "Lightning", KeyLightning,
                                     Cfg.KakashiLightningCharges.Value, Cfg.KakashiLightningRecharge.Value, 0.5f));
            lightning.spellData = lData;
            // The same data is stored both on the component and in SpellDataStore under the
            // spell's type.
            SpellDataStore.Set(typeof(KakashiLightningSpell), lData);

            // Ninja Hounds - summon hounds around the nearest monster.
            var hounds = tpl.AddComponent<KakashiHoundsSpell>();
            SpellData hData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_ILU_ECHO_ME", "SPELL_ARC_LUX_ANA") ?? fb, "Summoning: Ninja Hounds", KeyHounds,
                                     Cfg.KakashiHoundsCharges.Value, Cfg.KakashiHoundsRecharge.Value, 1f));
            // The hounds take the blast's impact sound only when that donor exists and its event
            // is set. An empty event never overwrites the cloned one.
            if (doneMover != null && !doneMover.impactEvent.IsNull) hData.impactEvent = doneMover.impactEvent;
            hounds.spellData = hData;
            SpellDataStore.Set(typeof(KakashiHoundsSpell), hData);

            // Sharingan - copy a player's last cast, then perform it yourself.
            var sharingan = tpl.AddComponent<KakashiSharinganSpell>();
            SpellData sData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_ARC_ASTRAL_EYES", "SPELL_ARC_SWAP") ?? fb, "Sharingan Copy", KeySharingan,
                                     Cfg.KakashiSharinganCharges.Value, Cfg.KakashiSharinganRecharge.Value, 1f));
            sharingan.spellData = sData;
            SpellDataStore.Set(typeof(KakashiSharinganSpell), sData);

            // Kamui - warp space in on the monster or object under the crosshair.
            var kamui = tpl.AddComponent<KakashiKamuiSpell>();
            SpellData kData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_ARC_TELE_PORT_ANA", "SPELL_ARC_BLINK", "SPELL_TEL_TELE_LOCK") ?? fb, "Kamui", KeyKamui,
                                     Cfg.KakashiKamuiCharges.Value, Cfg.KakashiKamuiRecharge.Value, 1f));
            kamui.spellData = kData;
            SpellDataStore.Set(typeof(KakashiKamuiSpell), kData);

            // Runs during Setup, after all four components exist and before they are handed to the
            // voice spell.
            KakashiCastLog.Hook();

            // The base wand's own voice spells are replaced entirely, not extended, by these four
            // components in this order.
            voice.spells = new Spell[] { lightning, hounds, sharingan, kamui };
            return true;
        }
    }
}
