/*
 * Builds a wand with four voice spells. PickBase picks a prefab whose NetworkPuppetWandProp holds
 * a VoiceSpell, or a PushSpell wand as a last resort. Setup finds fallback SpellData and returns
 * false if there is none. It then adds one component per spell, clones donor data for each with
 * config charges and recharge, and registers that data in SpellDataStore under the spell's type.
 * Only the chains get an extra sound swap. Finally the voice spell's list is replaced by the four
 * components.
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
    // KARIN WAND — Kagura eye vision · chakra lock-on (with on-screen arrow) ·
    // healing bite · adamantine sealing chains (bind all monsters nearby).
    // =========================================================================
    internal sealed class KarinWandDef : CustomWand
    {
        public const string KeyKagura  = "KARIN_EYE_OF_KAGURA";
        public const string KeyLockOn  = "KARIN_CHAKRA_LOCK_ON";
        public const string KeyBite    = "KARIN_HEALING_BITE";
        public const string KeyChains  = "KARIN_SEALING_CHAINS";

        public override string Id => "KarinWand";
        public override string NameKey => "KARIN_WAND_NAME";
        public override string DisplayName => Cfg.KarinWandName.Value;
        public override Color Tint => new Color(0.9f, 0.25f, 0.3f, 1f);
        protected override Type KeepSpellType => null;                  // built entirely in Setup
        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyKagura, Cfg.KarinKaguraPhrase.Value },
            { KeyLockOn, Cfg.KarinLockOnPhrase.Value },
            { KeyBite,   Cfg.KarinBitePhrase.Value },
            { KeyChains, Cfg.KarinChainsPhrase.Value },
        };
        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyKagura, "Close your eyes for a moment, then see every monster in the level through walls as a chakra flame. Bigger flames are stronger monsters." },
            { KeyLockOn, "Lock on to the monster you're looking at: for the rest of the round it shows through walls and an arrow on your screen points to it." },
            { KeyBite,   "Heal the player you're looking at, at the cost of a little of your own health." },
            { KeyChains, "Golden chains burst out of you and hold every monster nearby in place." },
        };

        protected override GameObject PickBase(Catalog catalog)
        {
            // Tried one at a time; a name with no prefab, or with no VoiceSpell on its prop, moves
            // the search on to the next.
            string[] names = { "PropWandOfBlessed", "PropWandOfIllusions", "PropWandOfBasics" };
            foreach (string n in names)
            {
                GameObject p = catalog.PrefabNamed(n);
                if (p == null) continue;
                var npwp = p.GetComponent<NetworkPuppetWandProp>();
                if (npwp != null && npwp.Spell is VoiceSpell) return p;
            }
            // Reached only when no listed prefab qualifies.
            return catalog.WandWith<PushSpell>(null);
        }

        /// <summary>
        /// Returns false after logging when no fallback data is found. Otherwise it always builds
        /// all four spells and returns true.
        /// </summary>
        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Effect donors: a launch sound for the chains.
            SpellData fb = c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (fb == null) { Plugin.Log.LogError("Karin Wand: couldn't find any of the game's spells to base it on."); return false; }

            // Eye of Kagura - see every monster through walls.
            var kagura = tpl.AddComponent<KarinKaguraSpell>();
            // The clone source is a preferred donor when one resolves and fb otherwise, so Clone
            // is never given null. The clone's name, key, charges and recharge come from here and
            // config.
            SpellData kData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_ILU_SCOUT", "SPELL_ARC_LUX_ANA") ?? fb, "Eye of Kagura", KeyKagura,
                                     Cfg.KarinKaguraCharges.Value, Cfg.KarinKaguraRecharge.Value, 1f));
            kagura.spellData = kData;
            // Each spell's data is set both on its component and in SpellDataStore under the
            // spell's type.
            SpellDataStore.Set(typeof(KarinKaguraSpell), kData);

            // Chakra Lock-On - mark who you look at with the arrow.
            var lockOn = tpl.AddComponent<KarinLockOnSpell>();
            SpellData lData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ARC_LUX_ANA") ?? fb, "Chakra Lock-On", KeyLockOn,
                                     Cfg.KarinLockOnCharges.Value, Cfg.KarinLockOnRecharge.Value, 1f));
            lockOn.spellData = lData;
            SpellDataStore.Set(typeof(KarinLockOnSpell), lData);

            // Healing Bite - heal a player, it hurts you a little.
            var bite = tpl.AddComponent<KarinBiteSpell>();
            SpellData bData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA") ?? fb, "Healing Bite", KeyBite,
                                     Cfg.KarinBiteCharges.Value, Cfg.KarinBiteRecharge.Value, 1f));
            bite.spellData = bData;
            SpellDataStore.Set(typeof(KarinBiteSpell), bData);

            // Adamantine Sealing Chains - hold every monster nearby.
            var chains = tpl.AddComponent<KarinChainsSpell>();
            SpellData chData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_BLS_AEGIS") ?? fb, "Adamantine Sealing Chains", KeyChains,
                                     Cfg.KarinChainsCharges.Value, Cfg.KarinChainsRecharge.Value, 1f));
            // This launch-sound lookup has no fallback, so it is null-checked. The cloned impact
            // sound stays when the donor is missing or its impact event is empty.
            SpellData launchDonor = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            if (launchDonor != null && !launchDonor.impactEvent.IsNull) chData.impactEvent = launchDonor.impactEvent;
            chains.spellData = chData;
            SpellDataStore.Set(typeof(KarinChainsSpell), chData);

            // The base wand's own voice spells are replaced by these four components in this
            // order.
            voice.spells = new Spell[] { kagura, lockOn, bite, chains };
            return true;
        }
    }
}
