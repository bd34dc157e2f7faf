/*
 * Builds a custom wand with four voice-triggered spells. PickBase chooses a stock wand prefab
 * whose prop carries a VoiceSpell. Setup then adds the four spell components to that template.
 * Each gets a stripped clone of some stock spell's data, with its own name, key and Cfg charges
 * and recharge, and that data is recorded in SpellDataStore under the spell's type. The spells are
 * then installed on the voice spell. Phrases and SpellAbout map the same four keys to the spoken
 * phrase and to a description.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // -------------------------------------------------------------------------
    // The Kakashi Wand: lightning, Ninja Hounds, Sharingan copy, Kamui.
    //
    // Same blueprint as the Kakuzu wand: copy an existing wand's prefab, strip
    // its spells, build our four and give them our phrases.
    // -------------------------------------------------------------------------

    internal sealed class KakashiWandDef : CustomWand
    {
        /// <summary>
        /// Each key is used in Phrases, in SpellAbout and in Setup's Clone call, so a new spell
        /// needs an entry in all three.
        /// </summary>
        public const string KeyLightning = "KAKASHI_LIGHTNING";
        public const string KeyHounds = "KAKASHI_NINJA_HOUNDS";
        public const string KeySharingan = "KAKASHI_SHARINGAN_COPY";
        public const string KeyKamui = "KAKASHI_KAMUI";

        public override string Id { get { return "KakashiWand"; } }
        public override string NameKey { get { return "KAKASHI_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.KakashiWandName.Value; } }
        public override Color Tint { get { return new Color(0.72f, 0.78f, 0.92f, 1f); } }

        protected override Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Builds a fresh map on every call and reads the phrases from Cfg at that moment. Add
        /// throws on a duplicate key, so the four keys must stay distinct.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyLightning, Cfg.KakashiLightningPhrase.Value);
            p.Add(KeyHounds, Cfg.KakashiHoundsPhrase.Value);
            p.Add(KeySharingan, Cfg.KakashiSharinganPhrase.Value);
            p.Add(KeyKamui, Cfg.KakashiKamuiPhrase.Value);
            return p;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var a = new Dictionary<string, string>();
            a.Add(KeyLightning, "A bolt of lightning strikes whatever is under your crosshair.");
            a.Add(KeyHounds, "Hounds burst out of the ground around the nearest monster, pin it down and bite.");
            a.Add(KeySharingan, "Your eye glows red and you cast the last spell another player cast near you.");
            a.Add(KeyKamui, "Space twists into a vortex that swallows the monster or object you aim at.");
            return a;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Astral first, then Illusions, then Basics.
            string[] order = { "PropWandOfAstral", "PropWandOfIllusions", "PropWandOfBasics" };
            // Returns the first listed prefab that exists and whose NetworkPuppetWandProp holds a
            // VoiceSpell. For example, if Astral is missing and the Illusions prop holds some
            // other spell, Basics is tried next.
            foreach (string w in order)
            {
                GameObject p = catalog.PrefabNamed(w);
                if (p == null) continue;
                NetworkPuppetWandProp prop = p.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return p;
            }
            // When no listed prefab qualifies, falls back to whatever wand the catalog reports for
            // PushSpell.
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // blast is the fallback data for every spell below. If none of these four stock spells
            // is found, the wand is not built and Setup reports failure.
            SpellData blast = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_ARC_SWAP");
            if (blast == null)
            {
                Plugin.Log.LogError("Kakashi Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }

            // The hounds' impact sound borrows from Tele Blast or Vento when those exist.
            SpellData impactSrc = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            KakashiLightningSpell lightning = tpl.AddComponent<KakashiLightningSpell>();
            // Lightning clones Tele Blast or Vento data, else blast. It is the only spell here
            // given 0.5f rather than 1f as Clone's last argument.
            SpellData lightningData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? blast,
                "Lightning", KeyLightning, Cfg.KakashiLightningCharges.Value, Cfg.KakashiLightningRecharge.Value, 0.5f));
            lightning.spellData = lightningData;
            SpellDataStore.Set(typeof(KakashiLightningSpell), lightningData);

            KakashiHoundsSpell hounds = tpl.AddComponent<KakashiHoundsSpell>();
            SpellData houndsData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILU_ECHO_ME", "SPELL_ARC_LUX_ANA") ?? blast,
                "Summoning: Ninja Hounds", KeyHounds, Cfg.KakashiHoundsCharges.Value, Cfg.KakashiHoundsRecharge.Value, 1f));
            // The hounds keep their cloned impact sound unless impactSrc exists and has a
            // non-empty impact event, which then replaces it.
            if (impactSrc != null && !impactSrc.impactEvent.IsNull) houndsData.impactEvent = impactSrc.impactEvent;
            hounds.spellData = houndsData;
            SpellDataStore.Set(typeof(KakashiHoundsSpell), houndsData);

            KakashiSharinganSpell sharingan = tpl.AddComponent<KakashiSharinganSpell>();
            SpellData sharinganData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_ASTRAL_EYES", "SPELL_ARC_SWAP") ?? blast,
                "Sharingan Copy", KeySharingan, Cfg.KakashiSharinganCharges.Value, Cfg.KakashiSharinganRecharge.Value, 1f));
            sharingan.spellData = sharinganData;
            SpellDataStore.Set(typeof(KakashiSharinganSpell), sharinganData);

            KakashiKamuiSpell kamui = tpl.AddComponent<KakashiKamuiSpell>();
            SpellData kamuiData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_TELE_PORT_ANA", "SPELL_ARC_BLINK", "SPELL_TEL_TELE_LOCK") ?? blast,
                "Kamui", KeyKamui, Cfg.KakashiKamuiCharges.Value, Cfg.KakashiKamuiRecharge.Value, 1f));
            kamui.spellData = kamuiData;
            SpellDataStore.Set(typeof(KakashiKamuiSpell), kamuiData);

            // Reached only after all four spells are built; an early return on a missing base
            // skips it.
            KakashiCastLog.Hook();

            // The array order matches the order in which Phrases adds its keys.
            voice.spells = new Spell[] { lightning, hounds, sharingan, kamui };
            return true;
        }
    }

}
