/*
 * Defines a four-spell wand with no config-driven secret spell. It picks a fire-leaning base
 * prefab and then clones and strips one game SpellData per spell, storing each on its component
 * and in SpellDataStore by type. Three of the clones have their looping sound cleared, and impact
 * sounds are overridden from the hit data or from GameParts where those exist. The VoiceSpell's
 * list is then replaced with the four components in order.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using FMODUnity;

namespace JujutsuWand
{
    /// <summary>Hiruzen's Wand: Shuriken Shadow Clone, Dragon Flame Bullet, Summoning: Enma (hold-melee
    /// staff), Summoning: Reaper Death Seal.</summary>
    internal sealed class HiruzenWandDef : CustomWand
    {
        public override string Id { get { return "HiruzenWand"; } }
        public override string NameKey { get { return "HIRUZEN_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.HiruzenWandName.Value; } }
        public override Color Tint { get { return new Color(.58f, .12f, .16f); } }
        protected override Type KeepSpellType { get { return null; } }

        public const string KeyShuriken = "HIRUZEN_SHURIKEN_SHADOW_CLONE";
        public const string KeyDragon = "HIRUZEN_DRAGON_FLAME_BULLET";
        public const string KeyEnma = "HIRUZEN_SUMMONING_ENMA";
        public const string KeyReaper = "HIRUZEN_REAPER_DEATH_SEAL";

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyShuriken, Cfg.HiruzenShurikenPhrase.Value },
                { KeyDragon, Cfg.HiruzenDragonPhrase.Value },
                { KeyEnma, Cfg.HiruzenEnmaPhrase.Value },
                { KeyReaper, Cfg.HiruzenReaperPhrase.Value }
            };
        }
        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyShuriken, "Throw one shuriken; mid-air it splits into a storm of ten that fly at the monsters ahead." },
                { KeyDragon, "A dragon of fire bursts out of your mouth, burns through everything in its way and explodes." },
                { KeyEnma, "A monkey appears and turns into an unbreakable staff: left click to swing it, and it shoots out at far targets." },
                { KeyReaper, "A death god drags the monster you aim at underground." }
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // The first existing prefab whose NetworkPuppetWandProp holds a VoiceSpell is
            // returned; otherwise the PushSpell wand lookup is used.
            string[] order = { "PropWandOfFire", "PropWandOfDestruction", "PropWandOfBasics" };
            foreach (string n in order)
            {
                GameObject p = catalog.PrefabNamed(n);
                if (p == null) continue;
                NetworkPuppetWandProp prop = p.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return p;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // When none of these exist, Setup stops before adding any component to the template.
            SpellData baseData = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_FIR_BALLS", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (baseData == null) { Plugin.Log.LogError("Hiruzen Wand: couldn't find any of the game's spells to base it on."); return false; }
            // Never null, since it falls back to the already-checked baseData.
            SpellData hit = c.Data("SPELL_TEL_TELE_BLAST") ?? baseData;

            // Spell 1 - Shuriken Shadow Clone: one throw, ten shuriken mid-air.
            HiruzenShurikenSpell shuriken = tpl.AddComponent<HiruzenShurikenSpell>();
            SpellData shurikenData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? baseData, "Shuriken Shadow Clone", KeyShuriken,
                Cfg.HiruzenShurikenCharges.Value, Cfg.HiruzenShurikenRecharge.Value));
            // Resetting loopEvent to its default means the clone carries no looping sound over
            // from its source. Shuriken, Dragon and Enma do this, and Reaper keeps whatever loop
            // its source had.
            shurikenData.loopEvent = default(EventReference);
            shuriken.spellData = shurikenData;
            SpellDataStore.Set(typeof(HiruzenShurikenSpell), shurikenData);

            // Spell 2 - Dragon Flame Bullet: a fire streak with a big blast.
            HiruzenDragonSpell dragon = tpl.AddComponent<HiruzenDragonSpell>();
            SpellData dragonData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_TONGUE", "SPELL_FIR_BALLS", "SPELL_FIR_MINE") ?? baseData, "Dragon Flame Bullet", KeyDragon,
                Cfg.HiruzenDragonCharges.Value, Cfg.HiruzenDragonRecharge.Value));
            dragonData.loopEvent = default(EventReference);
            // GameParts.ExplosionSfx is used only when it has been set; otherwise the cloned
            // impact sound stays.
            if (!GameParts.ExplosionSfx.IsNull) dragonData.impactEvent = GameParts.ExplosionSfx;
            dragon.spellData = dragonData;
            SpellDataStore.Set(typeof(HiruzenDragonSpell), dragonData);

            // Spell 3 - Summoning: Enma: a monkey that turns into a staff.
            HiruzenEnmaSpell enma = tpl.AddComponent<HiruzenEnmaSpell>();
            SpellData enmaData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ILU_POOF", "SPELL_ILL_DECOY", "SPELL_BLS_AEGIS") ?? baseData, "Summoning: Enma", KeyEnma,
                Cfg.HiruzenEnmaCharges.Value, Cfg.HiruzenEnmaRecharge.Value));
            enmaData.loopEvent = default(EventReference);
            // Unlike the other wand, this overrides the impact sound whenever hit has one, even if
            // the clone already had its own.
            if (!hit.impactEvent.IsNull) enmaData.impactEvent = hit.impactEvent;
            enma.spellData = enmaData;
            SpellDataStore.Set(typeof(HiruzenEnmaSpell), enmaData);

            // Spell 4 - Summoning: Reaper Death Seal: drags the aimed monster underground.
            HiruzenReaperSpell reaper = tpl.AddComponent<HiruzenReaperSpell>();
            SpellData reaperData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_LOCK", "SPELL_BLS_AEGIS") ?? baseData, "Reaper Death Seal", KeyReaper,
                Cfg.HiruzenReaperCharges.Value, Cfg.HiruzenReaperRecharge.Value));
            if (!hit.impactEvent.IsNull) reaperData.impactEvent = hit.impactEvent;
            reaper.spellData = reaperData;
            // Reaper is set as not secret directly, with no config switch.
            reaper.isSecret = false;
            SpellDataStore.Set(typeof(HiruzenReaperSpell), reaperData);

            // Four entries here, so this wand has one fewer spell slot than the five-spell wands.
            voice.spells = new Spell[] { shuriken, dragon, enma, reaper };
            return true;
        }
    }
}
