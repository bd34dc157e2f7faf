/*
 * Builds a six-spell wand and, before adding its spells, gathers the game's mind-control glow and
 * sounds into static fields. Setup calls InoParts.Collect, which scans every catalog prefab and
 * fills each field at most once. Each spell then gets a cloned, visual-stripped SpellData, which
 * goes on the component and into SpellDataStore by type. Two of the spells take their secret flag
 * from config, and the VoiceSpell's list is replaced with all six in order.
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
    /// <summary>
    /// Static fields are shared by every reader and keep their values between Setup runs.
    /// </summary>
    internal static class InoParts
    {
        public static GameObject MindVfx;
        public static EventReference MindSfx;
        public static EventReference MindReleaseSfx;

        /// <summary>
        /// Whatever was found first is kept: each field is set only while it is still empty, so
        /// repeated calls never replace earlier results. Any exception during the scan is logged as
        /// a warning, and the fields found so far stay filled.
        /// </summary>
        public static void Collect(Catalog c)
        {
            try
            {
                foreach (GameObject pr in c.Prefabs)
                {
                    if (pr == null) continue;
                    // Passing true includes inactive child objects, so spells on disabled parts of
                    // a prefab are still found.
                    ScoutSpell[] scouts = pr.GetComponentsInChildren<ScoutSpell>(true);
                    foreach (ScoutSpell s in scouts)
                    {
                        if (s == null) continue;
                        if (MindVfx == null && s.mindControlVFX != null) MindVfx = s.mindControlVFX;
                        if (MindSfx.IsNull && !s.mindControlSfx.IsNull) MindSfx = s.mindControlSfx;
                        if (MindReleaseSfx.IsNull && !s.mindControlReleaseSfx.IsNull) MindReleaseSfx = s.mindControlReleaseSfx;
                    }
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Ino Wand: couldn't look for the game's mind-control effects: " + e.Message); }
            // This runs whether or not the scan threw, and it reports the glow's name and whether
            // a sound was found.
            Plugin.Log.LogInfo("Ino Wand: the game's mind-control glow " + (MindVfx != null ? "'" + MindVfx.name + "' found" : "wasn't found (the mod's own is used)")
                + (MindSfx.IsNull ? ", no mind-control sound." : ", with its sound."));
        }
    }

    /// <summary>Ino's Wand of Mind: Mind Control, Mind Transmission, Medical Ninjutsu, Mind Body Switch,
    /// Clean Dishes (secret) and Analyze (secret).</summary>
    internal sealed class InoWandDef : CustomWand
    {
        public override string Id { get { return "InoWand"; } }
        public override string NameKey { get { return "INO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.InoWandName.Value; } }
        public override Color Tint { get { return new Color(.78f, .58f, 1f); } }
        protected override Type KeepSpellType { get { return null; } }

        public const string KeyMindControl = "INO_MIND_CONTROL";
        public const string KeyTransmission = "INO_MIND_TRANSMISSION";
        public const string KeyMedical = "INO_MEDICAL_NINJUTSU";
        public const string KeySwitch = "INO_MIND_BODY_SWITCH";
        public const string KeyDishes = "INO_CLEAN_DISHES";
        public const string KeyAnalyze = "INO_ANALYZE";

        /// <summary>
        /// Built fresh on every call from the current config values.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyMindControl, Cfg.InoMindControlPhrase.Value },
                { KeyTransmission, Cfg.InoTransmissionPhrase.Value },
                { KeyMedical, Cfg.InoMedicalPhrase.Value },
                { KeySwitch, Cfg.InoSwitchPhrase.Value },
                { KeyDishes, Cfg.InoDishesPhrase.Value },
                { KeyAnalyze, Cfg.InoAnalyzePhrase.Value }
            };
        }
        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyMindControl, "Scramble a monster's mind: it wanders aimlessly and attacks other monsters (or scramble another player's controls)." },
                { KeyTransmission, "Link everyone's minds: any monster one player can see shows through walls for all of you." },
                { KeyMedical, "Hold still and heal every player around you at once." },
                { KeySwitch, "Your body slumps and you take over the monster you aim at for a few seconds. Shift lets go." },
                { KeyDishes, "A sink appears and the target is stuck doing the dishes for 10 seconds." },
                { KeyAnalyze, "See every monster and breakable object through walls for a while." }
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // The first existing prefab with a VoiceSpell on its NetworkPuppetWandProp wins; the
            // PushSpell wand lookup is the last resort.
            string[] ilPref = { "PropWandOfIllusions", "PropWandOfAstral", "PropWandOfMinorArcanes", "PropWandOfBasics" };
            foreach (string n in ilPref)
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
            // A null result aborts Setup before any component is added to the template.
            SpellData baseData = c.Data("SPELL_ILU_ECHO_ME", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (baseData == null) { Plugin.Log.LogError("Ino Wand: couldn't find any of the game's spells to base it on."); return false; }

            // Find the game's own mind-control glow and sounds.
            InoParts.Collect(c);

            // Spell 1 - Mind Control: scrambles the target's mind.
            InoMindControlSpell mind = tpl.AddComponent<InoMindControlSpell>();
            // By this point Collect has run, so the static mind-control effects are already
            // filled.
            SpellData mindData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_WIP_MIND_CONTROL", "SPELL_ILU_SCOUT", "SPELL_ILU_ECHO_ME") ?? baseData, "Mind Control", KeyMindControl,
                Cfg.InoMindControlCharges.Value, Cfg.InoMindControlRecharge.Value));
            mind.spellData = mindData;
            SpellDataStore.Set(typeof(InoMindControlSpell), mindData);

            // Spell 2 - Mind Transmission: monsters one player sees show through walls for everyone.
            InoMindTransmissionSpell tele = tpl.AddComponent<InoMindTransmissionSpell>();
            // Analyze uses this same list of sources, but each call to Clone makes its own copy,
            // so the two spells do not share one data object.
            SpellData teleData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ARC_ASTRAL_EYES", "SPELL_WIP_DETECT", "SPELL_ARC_LUX_ANA") ?? baseData, "Mind Transmission", KeyTransmission,
                Cfg.InoTransmissionCharges.Value, Cfg.InoTransmissionRecharge.Value));
            tele.spellData = teleData;
            SpellDataStore.Set(typeof(InoMindTransmissionSpell), teleData);

            // Spell 3 - Medical Ninjutsu: heals everyone around her.
            InoMedicalNinjutsuSpell medical = tpl.AddComponent<InoMedicalNinjutsuSpell>();
            SpellData medicalData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA") ?? baseData, "Medical Ninjutsu", KeyMedical,
                Cfg.InoMedicalCharges.Value, Cfg.InoMedicalRecharge.Value));
            medical.spellData = medicalData;
            SpellDataStore.Set(typeof(InoMedicalNinjutsuSpell), medicalData);

            // Spell 4 - Mind Body Switch: temporarily puppets the monster you're aiming at.
            InoMindBodySwitchSpell swap = tpl.AddComponent<InoMindBodySwitchSpell>();
            // The first two source names are the same as Mind Control's, so both spells usually
            // clone the same game data into separate copies.
            SpellData swapData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_WIP_MIND_CONTROL", "SPELL_ILU_SCOUT", "SPELL_ARC_SWAP") ?? baseData, "Mind Body Switch", KeySwitch,
                Cfg.InoSwitchCharges.Value, Cfg.InoSwitchRecharge.Value));
            swap.spellData = swapData;
            SpellDataStore.Set(typeof(InoMindBodySwitchSpell), swapData);

            // Spell 5 (secret) - Clean Dishes: the target is stuck at a sink, doing the dishes.
            InoCleanDishesSpell dishes = tpl.AddComponent<InoCleanDishesSpell>();
            SpellData dishesData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ILU_POOF", "SPELL_GRS_FISH_YUK", "SPELL_ILU_ECHO_ME") ?? baseData, "Clean Dishes", KeyDishes,
                Cfg.InoDishesCharges.Value, Cfg.InoDishesRecharge.Value));
            dishes.spellData = dishesData;
            // Each of the last two spells has its own config switch for secrecy.
            dishes.isSecret = Cfg.InoDishesSecret.Value;
            SpellDataStore.Set(typeof(InoCleanDishesSpell), dishesData);

            // Spell 6 (secret) - Analyze: shows every monster and breakable object through walls.
            InoAnalyzeSpell analyze = tpl.AddComponent<InoAnalyzeSpell>();
            SpellData analyzeData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ARC_ASTRAL_EYES", "SPELL_WIP_DETECT", "SPELL_ARC_LUX_ANA") ?? baseData, "Analyze", KeyAnalyze,
                Cfg.InoAnalyzeCharges.Value, Cfg.InoAnalyzeRecharge.Value));
            analyze.spellData = analyzeData;
            analyze.isSecret = Cfg.InoAnalyzeSecret.Value;
            SpellDataStore.Set(typeof(InoAnalyzeSpell), analyzeData);

            // Six entries in this order; they replace the base VoiceSpell's own spells.
            voice.spells = new Spell[] { mind, tele, medical, swap, dishes, analyze };
            return true;
        }
    }
}
