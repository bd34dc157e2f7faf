/*
 * Builds a six-spell wand and gathers the game's own mind-control effects. Setup checks that some
 * base spell exists, calls InoParts.Collect, and then adds six spell components. Their data is
 * cloned from game spells, stripped of visuals, given configured charges and recharge, and
 * registered in SpellDataStore by component type. InoParts keeps what Collect finds in static
 * fields, so the values outlive the call. None of the six clones gets a sound swapped in.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Ino's six mind moves. All six phrases.</summary>
internal sealed class InoWandDef : CustomWand
{
    /// <summary>
    /// Each key links a configured phrase, a description and one cloned spell data entry in Setup.
    /// </summary>
    public const string KeyMindControl = "INO_MIND_CONTROL";
    public const string KeyTransmission = "INO_MIND_TRANSMISSION";
    public const string KeyMedical = "INO_MEDICAL_NINJUTSU";
    public const string KeySwitch = "INO_MIND_BODY_SWITCH";
    public const string KeyDishes = "INO_CLEAN_DISHES";
    public const string KeyAnalyze = "INO_ANALYZE";

    public override string Id => "InoWand";
    public override string NameKey => "INO_WAND_NAME";
    public override string DisplayName => Cfg.InoWandName.Value;
    public override Color Tint => new Color(0.78f, 0.58f, 1f, 1f);
    protected override System.Type KeepSpellType => null;

    public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
    {
        { KeyMindControl, Cfg.InoMindControlPhrase.Value },
        { KeyTransmission, Cfg.InoTransmissionPhrase.Value },
        { KeyMedical, Cfg.InoMedicalPhrase.Value },
        { KeySwitch, Cfg.InoSwitchPhrase.Value },
        { KeyDishes, Cfg.InoDishesPhrase.Value },
        { KeyAnalyze, Cfg.InoAnalyzePhrase.Value },
    };

    public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
    {
        { KeyMindControl, "Scramble a monster's mind: it wanders aimlessly and attacks other monsters (or scramble another player's controls)." },
        { KeyTransmission, "Link everyone's minds: any monster one player can see shows through walls for all of you." },
        { KeyMedical, "Hold still and heal every player around you at once." },
        { KeySwitch, "Your body slumps and you take over the monster you aim at for a few seconds. Shift lets go." },
        { KeyDishes, "A sink appears and the target is stuck doing the dishes for 10 seconds." },
        { KeyAnalyze, "See every monster and breakable object through walls for a while." },
    };

    protected override GameObject PickBase(Catalog catalog)
    {
        // Tries these names in order and takes the first prefab whose prop carries a VoiceSpell.
        // It falls back to a PushSpell wand from the catalog.
        foreach (var name in new[] { "PropWandOfIllusions", "PropWandOfAstral", "PropWandOfMinorArcanes", "PropWandOfBasics" })
        {
            var prefab = catalog.PrefabNamed(name);
            if (prefab == null) continue;
            var prop = prefab.GetComponent<NetworkPuppetWandProp>();
            if (prop != null && prop.Spell is VoiceSpell) return prefab;
        }
        return catalog.WandWith<PushSpell>(null);
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        var anyBase = c.Data("SPELL_ILU_ECHO_ME", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
        // The catalog is scanned only after this check, so a failed wand triggers no scan.
        if (anyBase == null) { Plugin.Log.LogError("Ino Wand: couldn't find any of the game's spells to base it on."); return false; }
        // Runs each time Setup gets this far. Because Collect only fills empty fields, a second
        // run keeps the values found first.
        InoParts.Collect(c);

        var mind = tpl.AddComponent<InoMindControlSpell>();
        // Mind Control and Mind Body Switch share their first two candidate ids, so both may be
        // cloned from the same game spell, each in its own Clone call.
        var mindData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_WIP_MIND_CONTROL", "SPELL_ILU_SCOUT", "SPELL_ILU_ECHO_ME") ?? anyBase,
            "Mind Control", KeyMindControl, Cfg.InoMindControlCharges.Value, Cfg.InoMindControlRecharge.Value));
        mind.spellData = mindData;
        SpellDataStore.Set(typeof(InoMindControlSpell), mindData);

        var trans = tpl.AddComponent<InoMindTransmissionSpell>();
        // Mind Transmission and Analyze use the same three candidates and differ only in name, key
        // and config values.
        var transData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_ASTRAL_EYES", "SPELL_WIP_DETECT", "SPELL_ARC_LUX_ANA") ?? anyBase,
            "Mind Transmission", KeyTransmission, Cfg.InoTransmissionCharges.Value, Cfg.InoTransmissionRecharge.Value));
        trans.spellData = transData;
        SpellDataStore.Set(typeof(InoMindTransmissionSpell), transData);

        var medic = tpl.AddComponent<InoMedicalNinjutsuSpell>();
        var medicData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA") ?? anyBase,
            "Medical Ninjutsu", KeyMedical, Cfg.InoMedicalCharges.Value, Cfg.InoMedicalRecharge.Value));
        medic.spellData = medicData;
        SpellDataStore.Set(typeof(InoMedicalNinjutsuSpell), medicData);

        var sw = tpl.AddComponent<InoMindBodySwitchSpell>();
        var swData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_WIP_MIND_CONTROL", "SPELL_ILU_SCOUT", "SPELL_ARC_SWAP") ?? anyBase,
            "Mind Body Switch", KeySwitch, Cfg.InoSwitchCharges.Value, Cfg.InoSwitchRecharge.Value));
        sw.spellData = swData;
        SpellDataStore.Set(typeof(InoMindBodySwitchSpell), swData);

        var dishes = tpl.AddComponent<InoCleanDishesSpell>();
        var dishesData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILU_POOF", "SPELL_GRS_FISH_YUK", "SPELL_ILU_ECHO_ME") ?? anyBase,
            "Clean Dishes", KeyDishes, Cfg.InoDishesCharges.Value, Cfg.InoDishesRecharge.Value));
        dishes.spellData = dishesData;
        // Dishes and Analyze take their secret flag from the config; the other four leave isSecret
        // as it was.
        dishes.isSecret = Cfg.InoDishesSecret.Value;
        SpellDataStore.Set(typeof(InoCleanDishesSpell), dishesData);

        var analyze = tpl.AddComponent<InoAnalyzeSpell>();
        var analyzeData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_ASTRAL_EYES", "SPELL_WIP_DETECT", "SPELL_ARC_LUX_ANA") ?? anyBase,
            "Analyze", KeyAnalyze, Cfg.InoAnalyzeCharges.Value, Cfg.InoAnalyzeRecharge.Value));
        analyze.spellData = analyzeData;
        analyze.isSecret = Cfg.InoAnalyzeSecret.Value;
        SpellDataStore.Set(typeof(InoAnalyzeSpell), analyzeData);

        // Replaces the voice spell's list with all six components, in key order.
        voice.spells = new Spell[] { mind, trans, medic, sw, dishes, analyze };
        return true;
    }
}

/// <summary>
/// Holds the mind-control glow, sound and release sound taken from the game's scout spells. MindVfx
/// stays null and the sounds stay unset until Collect finds a value.
/// </summary>
internal static class InoParts
{
    public static GameObject MindVfx;
    public static EventReference MindSfx;
    public static EventReference MindReleaseSfx;

    /// <summary>The game's mind-control effects (from its scout spell) so ours match.</summary>
    public static void Collect(Catalog c)
    {
        // An exception during the scan is caught and logged as a warning. Any values found before
        // it are kept.
        try
        {
            foreach (var go in c.Prefabs)
            {
                if (go == null) continue;
                // Passing true includes inactive children, so scout spells on disabled parts of a
                // prefab are found too.
                foreach (var scout in go.GetComponentsInChildren<ScoutSpell>(true))
                {
                    if (scout == null) continue;
                    // Each field takes the first non-empty value met in prefab order. Collect
                    // never overwrites a field once it is set, even on a later call.
                    if (MindVfx == null && scout.mindControlVFX != null) MindVfx = scout.mindControlVFX;
                    if (MindSfx.IsNull && !scout.mindControlSfx.IsNull) MindSfx = scout.mindControlSfx;
                    if (MindReleaseSfx.IsNull && !scout.mindControlReleaseSfx.IsNull) MindReleaseSfx = scout.mindControlReleaseSfx;
                }
            }
        }
        catch (Exception e) { Plugin.Log.LogWarning("Ino Wand: couldn't look for the game's mind-control effects: " + e.Message); }
        // Logged even after an exception. It names the glow object if found and reports whether
        // the mind-control sound was found, but says nothing of the release sound.
        Plugin.Log.LogInfo("Ino Wand: the game's mind-control glow " + (MindVfx != null ? "'" + MindVfx.name + "' found" : "wasn't found (the mod's own is used)")
                           + (MindSfx.IsNull ? ", no mind-control sound." : ", with its sound."));
    }
}
