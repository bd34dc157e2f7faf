/*
 * Builds Yamato's wand the same way as the other wand definitions. PickBase chooses a game wand
 * prefab with a VoiceSpell as the template. Setup adds four spell components and gives each a
 * cloned, visually stripped SpellData named and keyed for that spell, with its configured charges
 * and recharge. Where a borrowed sound exists, it overrides the impact event, then registers the
 * data per spell type and sets the four spells as the voice spell's list. Phrases and SpellAbout
 * map the same four keys to a spoken phrase and to description text.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Yamato's wand: wood-style prison, wood barrage, wood clones and tailed-beast suppression.
    /// </summary>
    internal sealed class YamatoWandDef : CustomWand
    {
        /// <summary>
        /// Each key is shared by Phrases, SpellAbout and the cloned SpellData in Setup, so renaming
        /// one means changing it in all three places.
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
            var p = new Dictionary<string, string>();
            p.Add(KeyPrison, Cfg.WoodPrisonPhrase.Value);
            p.Add(KeyBarrage, Cfg.WoodBarragePhrase.Value);
            p.Add(KeyClone, Cfg.WoodClonePhrase.Value);
            p.Add(KeySuppression, Cfg.SuppressionPhrase.Value);
            return p;
        }

        /// <summary>
        /// These descriptions are fixed English text, not read from config, and use the same keys
        /// as Phrases.
        /// </summary>
        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> a = new Dictionary<string, string>();
            a.Add(KeyPrison, "Wooden pillars shoot up around the monster you aim at and close into a cage.");
            a.Add(KeyBarrage, "Trees burst out of the floor under every monster and object around you.");
            a.Add(KeyClone, "Two wooden copies of you grow out of the ground and fight beside you.");
            a.Add(KeySuppression, "Locks the monster you aim at in wood for the rest of the trial.");
            return a;
        }

        /// <summary>
        /// Prefers the telekinesis wand, then elements, then basics, taking the first whose prop
        /// holds a VoiceSpell. A PushSpell wand is the last resort.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            string[] names = { "PropWandOfTelekinesis", "PropWandOfElements", "PropWandOfBasics" };
            foreach (string n in names)
            {
                GameObject t = catalog.PrefabNamed(n);
                if (t == null) continue;
                NetworkPuppetWandProp p = t.GetComponent<NetworkPuppetWandProp>();
                if (p != null && p.Spell is VoiceSpell) return t;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Logs an error and returns false when none of these resolves, leaving the template
            // without the four spells.
            SpellData fallback = c.Data("SPELL_TEL_TELE_LOCK", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (fallback == null)
            {
                Plugin.Log.LogError("Yamato Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // This lookup is optional. When it is null or its impact event is empty, every spell
            // keeps the impact event its clone carries.
            SpellData poof = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            YamatoWoodPrisonSpell prison = tpl.AddComponent<YamatoWoodPrisonSpell>();
            // The listed source is tried first, and the general fallback is used only when it
            // yields null. So a missing lock spell still produces a prison built on the fallback
            // data.
            SpellData prData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ICE_LOCK_FROST") ?? fallback, "Wood Style Prison", KeyPrison,
                Cfg.WoodPrisonCharges.Value, Cfg.WoodPrisonRecharge.Value, 1f));
            if (poof != null && !poof.impactEvent.IsNull) prData.impactEvent = poof.impactEvent;
            prison.spellData = prData;
            // Both steps use the same SpellData object, so the component and the store share one
            // instance.
            SpellDataStore.Set(typeof(YamatoWoodPrisonSpell), prData);

            YamatoWoodBarrageSpell barrage = tpl.AddComponent<YamatoWoodBarrageSpell>();
            SpellData baData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST") ?? fallback, "Wood Barrage", KeyBarrage,
                Cfg.WoodBarrageCharges.Value, Cfg.WoodBarrageRecharge.Value, 1f));
            if (poof != null && !poof.impactEvent.IsNull) baData.impactEvent = poof.impactEvent;
            barrage.spellData = baData;
            SpellDataStore.Set(typeof(YamatoWoodBarrageSpell), baData);

            YamatoWoodCloneSpell clone = tpl.AddComponent<YamatoWoodCloneSpell>();
            SpellData clData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILU_ECHO_ME", "SPELL_ARC_LUX_ANA") ?? fallback, "Wood Clone Jutsu", KeyClone,
                Cfg.WoodCloneCharges.Value, Cfg.WoodCloneRecharge.Value, 1f));
            if (poof != null && !poof.impactEvent.IsNull) clData.impactEvent = poof.impactEvent;
            clone.spellData = clData;
            SpellDataStore.Set(typeof(YamatoWoodCloneSpell), clData);

            YamatoSuppressionSpell sup = tpl.AddComponent<YamatoSuppressionSpell>();
            // Uses the same source ids as the prison but gets its own clone, name, key and config
            // values, and is registered under its own type.
            SpellData suData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ICE_LOCK_FROST") ?? fallback, "Tailed Beast Suppression", KeySuppression,
                Cfg.SuppressionCharges.Value, Cfg.SuppressionRecharge.Value, 1f));
            if (poof != null && !poof.impactEvent.IsNull) suData.impactEvent = poof.impactEvent;
            sup.spellData = suData;
            SpellDataStore.Set(typeof(YamatoSuppressionSpell), suData);

            // The order prison, barrage, clone, suppression fixes each spell's index in the voice
            // spell.
            voice.spells = new Spell[] { prison, barrage, clone, sup };
            return true;
        }
    }
}
