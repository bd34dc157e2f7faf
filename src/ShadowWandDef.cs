/*
 * Defines a four-spell healing wand. Phrases maps each spell key to a configured voice phrase.
 * PickBase returns the first of Blessed, Minor Arcanes or Basics that carries a VoiceSpell, or
 * else the PushSpell wand. Setup adds each spell component, clones its data from a game spell with
 * a shared donor as fallback, strips visuals, and registers the data in SpellDataStore under the
 * component type. Setup returns false when no donor resolves.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand;

/// <summary>
/// The Shadow Magician Wand: Heal Me Please, Heal Pulse, Revive and the secret Raise Dead.
/// </summary>
internal sealed class ShadowWandDef : CustomWand
{
    /// <summary>
    /// Each key has to match both its Phrases entry and its Clone call in Setup.
    /// </summary>
    public const string KeyHealBat = "SHADOW_HEAL_ME_PLEASE";
    public const string KeyHealPulse = "SHADOW_HEAL_PULSE";
    public const string KeyRevive = "SHADOW_REVIVE";
    public const string KeyRaiseDead = "SHADOW_RAISE_DEAD";

    public override string Id => "ShadowMagicianWand";
    public override string NameKey => "SHADOW_WAND_NAME";
    public override string DisplayName => Cfg.ShadowWandName.Value;
    public override Color Tint => new(0.42f, 0.24f, 0.62f, 1f);

    protected override Type KeepSpellType => null!; // keep nothing

    public override Dictionary<string, string> Phrases() => new()
    {
        [KeyHealBat] = Cfg.HealBatPhrase.Value,
        [KeyHealPulse] = Cfg.HealPulsePhrase.Value,
        [KeyRevive] = Cfg.RevivePhrase.Value,
        [KeyRaiseDead] = Cfg.RaiseDeadPhrase.Value,
    };

    protected override GameObject PickBase(Catalog catalog)
    {
        // Blessed first, then Minor Arcanes, then Basics.
        foreach (var name in new[] { "PropWandOfBlessed", "PropWandOfMinorArcanes", "PropWandOfBasics" })
        {
            var tpl = catalog.PrefabNamed(name);
            // A missing prefab, or one without a VoiceSpell, falls through to the next name.
            if (tpl != null && tpl.GetComponent<NetworkPuppetWandProp>()?.Spell is VoiceSpell) return tpl;
        }
        return catalog.WandWith<PushSpell>()!;
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // Four candidates are tried for the shared fallback. The aegis comes first here.
        var donor = c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
        if (donor == null) { Plugin.Log.LogError("Shadow Magician Wand: couldn't find any of the game's spells to base it on."); return false; }
        // There is no donor fallback, so the burst can be null. It is used only behind the null
        // check in the Raise Dead step.
        var burst = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

        // A: Heal Me Please.
        var bat = tpl.AddComponent<ShadowHealBatSpell>();
        var batData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_BLS_BUB_ANA", "SPELL_BLS_MERCI") ?? donor, "Heal Me Please",
            KeyHealBat, Cfg.HealBatCharges.Value, Cfg.HealBatRecharge.Value, 1f));
        bat.spellData = batData;
        SpellDataStore.Set(typeof(ShadowHealBatSpell), batData);

        // B: Heal Pulse.
        var pulse = tpl.AddComponent<ShadowHealPulseSpell>();
        var pulseData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_BLS_MERCI", "SPELL_BLS_AEGIS") ?? donor, "Heal Pulse",
            KeyHealPulse, Cfg.HealPulseCharges.Value, Cfg.HealPulseRecharge.Value, 1f));
        pulse.spellData = pulseData;
        SpellDataStore.Set(typeof(ShadowHealPulseSpell), pulseData);

        // C: Revive.
        var rev = tpl.AddComponent<ShadowReviveSpell>();
        // Tries the game's revive spell, then the aegis, then the donor.
        var revData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_BLS_REVIVE", "SPELL_BLS_AEGIS") ?? donor, "Revive",
            KeyRevive, Cfg.ReviveCharges.Value, Cfg.ReviveRecharge.Value, 1f));
        rev.spellData = revData;
        SpellDataStore.Set(typeof(ShadowReviveSpell), revData);

        // D: Raise Dead, with the burst's impact cue.
        var raise = tpl.AddComponent<ShadowRaiseDeadSpell>();
        var raiseData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_ILU_ECHO_ME", "SPELL_ARC_LUX_ANA") ?? donor, "Raise Dead",
            KeyRaiseDead, Cfg.RaiseDeadCharges.Value, Cfg.RaiseDeadRecharge.Value, 1f));
        // Raise Dead takes the burst's impact cue only when the burst exists and has one.
        if (burst != null && !burst.impactEvent.IsNull) raiseData.impactEvent = burst.impactEvent;
        raise.spellData = raiseData;
        // Raise Dead is the only spell here marked secret, and the flag comes from config.
        raise.isSecret = Cfg.RaiseDeadSecret.Value;
        SpellDataStore.Set(typeof(ShadowRaiseDeadSpell), raiseData);

        // The voice spell holds these four in this order.
        voice.spells = new Spell[] { bat, pulse, rev, raise };
        return true;
    }
}
