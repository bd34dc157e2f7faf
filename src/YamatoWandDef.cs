/*
 * Builds a custom wand with four voice spells. Phrases and SpellAbout map the four spell keys to
 * configured phrases and fixed descriptions. PickBase chooses a game wand prefab to build on.
 * Setup repeats one inline pattern for each spell: add the component, clone a donor spell's data
 * (or the fallback) under the new title, key, charges and recharge, then strip its visuals. It
 * then attaches the thump impact event, assigns the data to the component and records it in
 * SpellDataStore under the component's type.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using YAPYAP;

namespace JujutsuWand {
    /// <summary>
    ///   The Yamato Wand: four wood-style spells - Wood Style Prison, Wood Barrage, Wood Clone Jutsu
    ///   and Tailed Beast Suppression.
    /// </summary>
    internal sealed class YamatoWandDef : CustomWand
    {
        /// <summary>
        /// Keys used by Phrases, SpellAbout and Setup. Each must be distinct for the Dictionary.Add
        /// calls.
        /// </summary>
        public const string KeyPrison = "YAMATO_WOOD_PRISON";
        public const string KeyBarrage = "YAMATO_WOOD_BARRAGE";
        public const string KeyClone = "YAMATO_WOOD_CLONE";
        public const string KeySuppression = "YAMATO_SUPPRESSION";

        public override string Id { get { return "YamatoWand"; } }
        public override string NameKey { get { return "YAMATO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.YamatoWandName.Value; } }
        public override Color Tint { get { return new Color(0.6f, 0.42f, 0.24f, 1f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyPrison, Cfg.WoodPrisonPhrase.Value);
            d.Add(KeyBarrage, Cfg.WoodBarragePhrase.Value);
            d.Add(KeyClone, Cfg.WoodClonePhrase.Value);
            d.Add(KeySuppression, Cfg.SuppressionPhrase.Value);
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyPrison, "Wooden pillars shoot up around the monster you aim at and close into a cage.");
            d.Add(KeyBarrage, "Trees burst out of the floor under every monster and object around you.");
            d.Add(KeyClone, "Two wooden copies of you grow out of the ground and fight beside you.");
            d.Add(KeySuppression, "Locks the monster you aim at in wood for the rest of the trial.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // The names are tried in order. The first prefab whose NetworkPuppetWandProp holds a
            // VoiceSpell wins, and missing prefabs are skipped.
            string[] prefer = { "PropWandOfTelekinesis", "PropWandOfElements", "PropWandOfBasics" };
            for (int i = 0; i < prefer.Length; i++)
            {
                GameObject p = catalog.PrefabNamed(prefer[i]);
                if (p == null) continue;
                NetworkPuppetWandProp prop = p.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return p;
            }
            // This fallback is used when no preferred prefab qualifies. It returns whatever wand
            // the catalog finds carrying PushSpell.
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // The shared fallback for every donor lookup below. If it is null, Setup logs an
            // error, adds no spell and returns false.
            SpellData fallback = c.Data("SPELL_TEL_TELE_LOCK", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (fallback == null) { Plugin.Log.LogError("Yamato Wand: couldn't find any of the game's spells to base it on."); return false; }
            SpellData thump = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            YamatoWoodPrisonSpell prison = tpl.AddComponent<YamatoWoodPrisonSpell>();
            // Prison and Suppression try the same donor names. They still get separate Clone calls
            // with their own titles, keys, charges and recharge.
            SpellData pd = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ICE_LOCK_FROST") ?? fallback,
                "Wood Style Prison", KeyPrison, Cfg.WoodPrisonCharges.Value, Cfg.WoodPrisonRecharge.Value, 1f));
            // Whenever thump has an impact event, it replaces any event the donor brought, unlike
            // the Venusaur helper, which only fills an empty one. With no thump, the donor's event
            // stays.
            if (thump != null && !thump.impactEvent.IsNull) pd.impactEvent = thump.impactEvent;
            prison.spellData = pd;
            SpellDataStore.Set(typeof(YamatoWoodPrisonSpell), pd);

            // Barrage tries SPELL_BAS_TEMPEST and SPELL_TEL_TELE_BLAST. It uses the fallback only
            // if that lookup returns null.
            YamatoWoodBarrageSpell barrage = tpl.AddComponent<YamatoWoodBarrageSpell>();
            SpellData bd = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST") ?? fallback,
                "Wood Barrage", KeyBarrage, Cfg.WoodBarrageCharges.Value, Cfg.WoodBarrageRecharge.Value, 1f));
            if (thump != null && !thump.impactEvent.IsNull) bd.impactEvent = thump.impactEvent;
            barrage.spellData = bd;
            SpellDataStore.Set(typeof(YamatoWoodBarrageSpell), bd);

            YamatoWoodCloneSpell clone = tpl.AddComponent<YamatoWoodCloneSpell>();
            SpellData cd = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ILU_ECHO_ME", "SPELL_ARC_LUX_ANA") ?? fallback,
                "Wood Clone Jutsu", KeyClone, Cfg.WoodCloneCharges.Value, Cfg.WoodCloneRecharge.Value, 1f));
            if (thump != null && !thump.impactEvent.IsNull) cd.impactEvent = thump.impactEvent;
            clone.spellData = cd;
            SpellDataStore.Set(typeof(YamatoWoodCloneSpell), cd);

            YamatoSuppressionSpell supp = tpl.AddComponent<YamatoSuppressionSpell>();
            SpellData sd = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ICE_LOCK_FROST") ?? fallback,
                "Tailed Beast Suppression", KeySuppression, Cfg.SuppressionCharges.Value, Cfg.SuppressionRecharge.Value, 1f));
            if (thump != null && !thump.impactEvent.IsNull) sd.impactEvent = thump.impactEvent;
            supp.spellData = sd;
            SpellDataStore.Set(typeof(YamatoSuppressionSpell), sd);

            // The array lists the four components in the order they were added.
            voice.spells = new Spell[] { prison, barrage, clone, supp };
            return true;
        }
    }
}
