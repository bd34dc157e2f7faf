/*
 * Defines a four-spell wand. Phrases and SpellAbout map each spell key to a configured voice
 * phrase and a description. PickBase returns the first listed wand prefab whose
 * NetworkPuppetWandProp carries a VoiceSpell. Setup adds each spell component to that prefab and
 * gives it cloned, visual-stripped spell data, which is also registered in SpellDataStore under
 * the component type. Setup then puts the four spells on the voice spell. One fallback donor must
 * resolve first, or Setup logs an error and returns false.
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
/// The Sasori Wand, Naruto spells: Poison Needle Barrage, Hiruko, Iron Sand and the Performance of a Hundred Puppets.
/// </summary>
internal sealed class SasoriWandDef : CustomWand
{
    /// <summary>
    /// These keys must match across Phrases, SpellAbout and the Clone calls in Setup.
    /// </summary>
    public const string KeyNeedles = "SASORI_POISON_NEEDLES";
    public const string KeyHiruko = "SASORI_HIRUKO";
    public const string KeyIronSand = "SASORI_IRON_SAND";
    public const string KeyPuppets = "SASORI_HUNDRED_PUPPETS";

    public override string Id => "SasoriWand";
    public override string NameKey => "SASORI_WAND_NAME";
    public override string DisplayName => Cfg.SasoriWandName.Value;
    public override Color Tint => new(0.62f, 0.36f, 0.22f, 1f);

    protected override Type KeepSpellType => null!; // keep nothing

    public override Dictionary<string, string> Phrases() => new()
    {
        [KeyNeedles] = Cfg.SasoriNeedlesPhrase.Value,
        [KeyHiruko] = Cfg.SasoriHirukoPhrase.Value,
        [KeyIronSand] = Cfg.SasoriIronSandPhrase.Value,
        [KeyPuppets] = Cfg.SasoriPuppetsPhrase.Value,
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        [KeyNeedles] = "A puppet arm opens up and sprays poisoned needles in a cone. Whatever they hit keeps taking poison damage.",
        [KeyHiruko] = "Climb into a hunched wooden puppet: you take far less damage but move slowly, and its scorpion tail stabs anything that comes close. Say it again to climb out.",
        [KeyIronSand] = "A tall puppet rises beside you and rains iron sand spikes down on where you aim.",
        [KeyPuppets] = "A hundred puppets drop down on glowing threads and swarm every monster around you.",
    };

    protected override GameObject PickBase(Catalog catalog)
    {
        // A wand that already has a verbal spell.
        foreach (var name in new[] { "PropWandOfGrotesque", "PropWandOfMinorArcanes", "PropWandOfBasics" })
        {
            var tpl = catalog.PrefabNamed(name);
            // The null-conditional lets a prefab without NetworkPuppetWandProp fall through to the
            // next name instead of throwing. If none of the three names qualifies, the wand
            // holding a PushSpell is used.
            if (tpl != null && tpl.GetComponent<NetworkPuppetWandProp>()?.Spell is VoiceSpell) return tpl;
        }
        return catalog.WandWith<PushSpell>()!;
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // The donor is the last fallback for every clone below. Without it the wand is not built.
        var donor = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
        if (donor == null) { Plugin.Log.LogError("Sasori Wand: couldn't find any of the game's spells to base it on."); return false; }
        // The burst falls back to the donor, so it is never null here and its impact cue can be
        // read directly.
        var burst = c.Data("SPELL_TEL_TELE_BLAST") ?? donor;

        // A: the needle burst.
        var needles = tpl.AddComponent<SasoriNeedlesSpell>();
        // Each spell repeats one pattern: clone a game spell's data under a new name and key, with
        // charges and recharge from config, strip its visuals, assign it to the component, and
        // register it by type. The needles try fire balls, then the telekinesis blast, then the
        // donor.
        var needlesData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_FIR_BALLS", "SPELL_TEL_TELE_BLAST") ?? donor, "Poison Needle Barrage",
            KeyNeedles, Cfg.SasoriNeedlesCharges.Value, Cfg.SasoriNeedlesRecharge.Value, 0.5f));
        // The impact cue is replaced only when the burst has one. An IsNull cue leaves the clone's
        // own cue.
        if (!burst.impactEvent.IsNull) needlesData.impactEvent = burst.impactEvent;
        needles.spellData = needlesData;
        SpellDataStore.Set(typeof(SasoriNeedlesSpell), needlesData);

        // B: Hiruko.
        var hiruko = tpl.AddComponent<SasoriHirukoSpell>();
        // Hiruko clones the aegis data, else the telekinesis lock, else the donor.
        var hirukoData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_LOCK") ?? donor, "Hiruko",
            KeyHiruko, Cfg.SasoriHirukoCharges.Value, Cfg.SasoriHirukoRecharge.Value, 1f));
        if (!burst.impactEvent.IsNull) hirukoData.impactEvent = burst.impactEvent;
        hiruko.spellData = hirukoData;
        SpellDataStore.Set(typeof(SasoriHirukoSpell), hirukoData);

        // C: Iron Sand.
        var iron = tpl.AddComponent<SasoriIronSandSpell>();
        // Iron Sand clones the tempest data, else fire balls, else the donor.
        var ironData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_BAS_TEMPEST", "SPELL_FIR_BALLS") ?? donor, "Iron Sand Drizzle",
            KeyIronSand, Cfg.SasoriIronSandCharges.Value, Cfg.SasoriIronSandRecharge.Value, 1f));
        if (!burst.impactEvent.IsNull) ironData.impactEvent = burst.impactEvent;
        // The poof's cast cue becomes the custom cue.
        var poof = c.Data("SPELL_ILU_POOF");
        // When the poof spell is missing or has no cast cue, the clone keeps its own customEvent.
        if (poof != null && !poof.castEvent.IsNull) ironData.customEvent = poof.castEvent;
        iron.spellData = ironData;
        SpellDataStore.Set(typeof(SasoriIronSandSpell), ironData);

        // D: the puppet swarm.
        var puppets = tpl.AddComponent<SasoriPuppetsSpell>();
        var puppetsData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_ILL_DECOY", "SPELL_ILU_POOF", "SPELL_TEL_TELE_FLOAT") ?? donor, "Performance of a Hundred Puppets",
            KeyPuppets, Cfg.SasoriPuppetsCharges.Value, Cfg.SasoriPuppetsRecharge.Value, 1f));
        if (!burst.impactEvent.IsNull) puppetsData.impactEvent = burst.impactEvent;
        puppets.spellData = puppetsData;
        SpellDataStore.Set(typeof(SasoriPuppetsSpell), puppetsData);

        // The voice spell always holds exactly these four, in this order.
        voice.spells = new Spell[] { needles, hiruko, iron, puppets };
        return true;
    }
}
