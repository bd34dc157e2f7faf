/*
 * Builds a five-spell wand. PickBase picks a game wand prefab to copy. Setup adds one spell
 * component per key, each with data cloned from a game spell, stripped of visuals, given
 * configured charges and recharge, and registered in SpellDataStore by component type. The
 * telekinetic blast data is both the sound source for two spells and the direct base of the two
 * self-stab spells. Setup returns false, leaving the template unchanged, when no base spell is
 * found.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Hidan's five rituals. All five phrases on one wand.</summary>
internal sealed class HidanWandDef : CustomWand
{
    /// <summary>
    /// Each key links a configured phrase, a description and one cloned spell data entry in Setup.
    /// </summary>
    public const string KeyScythe = "HIDAN_SCYTHE_THROW";
    public const string KeyRitual = "HIDAN_JASHIN_RITUAL";
    public const string KeyImmortality = "HIDAN_IMMORTALITY";
    public const string KeyCut = "HIDAN_CUT_SELF";
    public const string KeyBaker = "HIDAN_BAKER";

    public override string Id => "HidanWand";
    public override string NameKey => "HIDAN_WAND_NAME";
    public override string DisplayName => Cfg.HidanWandName.Value;
    public override Color Tint => new Color(0.62f, 0.1f, 0.12f, 1f);
    protected override System.Type KeepSpellType => null;

    public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
    {
        { KeyScythe, Cfg.HidanScythePhrase.Value },
        { KeyRitual, Cfg.HidanRitualPhrase.Value },
        { KeyImmortality, Cfg.HidanImmortalityPhrase.Value },
        { KeyCut, Cfg.HidanCutPhrase.Value },
        { KeyBaker, Cfg.HidanBakerPhrase.Value },
    };

    public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
    {
        { KeyScythe, "Throw your scythe on its cable: it loops through everything in front of you and comes back." },
        { KeyRitual, "Link yourself to the monster you aim at. While you stand in the ritual circle, every hit you take, it takes too." },
        { KeyImmortality, "For two and a half minutes your health can't drop below 1." },
        { KeyCut, "Stab yourself. It hurts you, and through the ritual it hurts your target." },
        { KeyBaker, "With Immortality on, stab yourself thirteen times in a row." },
    };

    protected override GameObject PickBase(Catalog catalog)
    {
        // The first existing prefab whose prop carries a VoiceSpell wins. Otherwise a PushSpell
        // wand from the catalog is used.
        foreach (var name in new[] { "PropWandOfGrotesque", "PropWandOfDestruction", "PropWandOfFire", "PropWandOfBasics" })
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
        var anyBase = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
        // This failure happens before any AddComponent call, so nothing is left half-built.
        if (anyBase == null) { Plugin.Log.LogError("Hidan Wand: couldn't find any of the game's spells to base it on."); return false; }

        // Telekinetic blast base, for its impact sound and the self-stabs.
        var tele = c.Data("SPELL_TEL_TELE_BLAST") ?? anyBase;

        // Scythe Throw: Tempest base.
        var scythe = tpl.AddComponent<HidanScytheSpell>();
        // Scythe Throw and Cut Self pass one more number to Clone than the other three spells do.
        var scytheData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO") ?? anyBase,
            "Scythe Throw", KeyScythe, Cfg.HidanScytheCharges.Value, Cfg.HidanScytheRecharge.Value, 0.5f));
        // The blast's impact sound only fills an empty slot; an impact sound the clone already has
        // is kept.
        if (scytheData.impactEvent.IsNull && !tele.impactEvent.IsNull) scytheData.impactEvent = tele.impactEvent;
        scythe.spellData = scytheData;
        SpellDataStore.Set(typeof(HidanScytheSpell), scytheData);

        // Jashin Ritual: the echo illusion if there is one, otherwise the arcane lux, otherwise the lock.
        var ritual = tpl.AddComponent<HidanRitualSpell>();
        var ritualData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILU_ECHO_ME", "SPELL_ARC_LUX_ANA", "SPELL_TEL_TELE_LOCK") ?? anyBase,
            "Jashin Ritual", KeyRitual, Cfg.HidanRitualCharges.Value, Cfg.HidanRitualRecharge.Value));
        if (ritualData.impactEvent.IsNull && !tele.impactEvent.IsNull) ritualData.impactEvent = tele.impactEvent;
        ritual.spellData = ritualData;
        SpellDataStore.Set(typeof(HidanRitualSpell), ritualData);

        // Immortality: the shield if there is one, otherwise the fire legs.
        var imm = tpl.AddComponent<HidanImmortalitySpell>();
        var immData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_FIR_LEGS") ?? anyBase,
            "Immortality", KeyImmortality, Cfg.HidanImmortalityCharges.Value, Cfg.HidanImmortalityRecharge.Value));
        // Immortality gets no impact sound from the blast, unlike the scythe and the ritual.
        imm.spellData = immData;
        SpellDataStore.Set(typeof(HidanImmortalitySpell), immData);

        var cut = tpl.AddComponent<HidanCutSelfSpell>();
        // Cut Self and Baker skip the catalog lookup and clone tele directly, so both rest on the
        // same data, which is anyBase when the blast is missing.
        var cutData = SpellDataStore.StripVisuals(SpellDataStore.Clone(tele, "Cut Self", KeyCut, Cfg.HidanCutCharges.Value, Cfg.HidanCutRecharge.Value, 0.4f));
        cut.spellData = cutData;
        SpellDataStore.Set(typeof(HidanCutSelfSpell), cutData);

        var baker = tpl.AddComponent<HidanBakerSpell>();
        var bakerData = SpellDataStore.StripVisuals(SpellDataStore.Clone(tele, "Baker", KeyBaker, Cfg.HidanBakerCharges.Value, Cfg.HidanBakerRecharge.Value));
        baker.spellData = bakerData;
        // Baker's secret flag comes from the config; no other spell on this wand sets isSecret.
        baker.isSecret = Cfg.HidanBakerSecret.Value;
        SpellDataStore.Set(typeof(HidanBakerSpell), bakerData);

        // Replaces the voice spell's list with these five components, in key order.
        voice.spells = new Spell[] { scythe, ritual, imm, cut, baker };
        return true;
    }
}
