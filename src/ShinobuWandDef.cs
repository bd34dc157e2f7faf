/*
 * Builds a five-spell poison wand from config phrases and descriptions, a base prefab chosen by
 * DemonSlayerSetup.Base, and spell components attached through DemonSlayerKit.Add. Setup resolves
 * a fallback spell data and passes it to each Add call. Each call also gets the spell's key,
 * configured charges and recharge, a secret flag and that spell's preferred source keys. Once all
 * five exist, Setup fills the voice spell list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/* Shinobu Kocho's butterfly poison weapon.
   Butterfly Caprice is a needle-stab that adds a dose of poison; Compound Eye is a blur of
   stabs into one monster; Butterfly Steps makes the wearer fast and tireless;
   Medicine heals a teammate (or yourself); and Wisteria Cloud (optionally secret) is a poison cloud. */

internal sealed class ShinobuWandDef : CustomWand
{
    /// <summary>
    /// Each key is shared by Phrases, SpellAbout and the matching DemonSlayerKit.Add call, so the
    /// three stay linked.
    /// </summary>
    public const string KeyCaprice = "SHINOBU_BUTTERFLY_CAPRICE";
    public const string KeyEye = "SHINOBU_COMPOUND_EYE";
    public const string KeySteps = "SHINOBU_BUTTERFLY_STEPS";
    public const string KeyMedicine = "SHINOBU_MEDICINE";
    public const string KeyCloud = "SHINOBU_WISTERIA_CLOUD";

    public override string Id => "ShinobuWand";
    public override string NameKey => "SHINOBU_WAND_NAME";
    public override string DisplayName => Cfg.ShinobuWandName.Value;
    public override Color Tint => new(0.85f, 0.75f, 1f, 1f);
    public override string Series => "DemonSlayer";
    protected override Type KeepSpellType => null;

    /// <summary>
    /// Built anew on each call, so it reflects the config values at that moment.
    /// </summary>
    public override Dictionary<string, string> Phrases() => new()
    {
        [KeyCaprice] = Cfg.ShinobuCapricePhrase.Value,
        [KeyEye] = Cfg.ShinobuEyePhrase.Value,
        [KeySteps] = Cfg.ShinobuStepsPhrase.Value,
        [KeyMedicine] = Cfg.ShinobuMedicinePhrase.Value,
        [KeyCloud] = Cfg.ShinobuCloudPhrase.Value,
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        [KeyCaprice] = "A lunging needle-stab; a monster gets a dose of poison, more with every stab.",
        [KeyEye] = "A blur of stabs into one monster from every side, each another dose of poison.",
        [KeySteps] = "Light as a butterfly: faster and tireless for a while.",
        [KeyMedicine] = "Heal the teammate you look at (or yourself).",
        [KeyCloud] = "A cloud of wisteria poison where you aim, eating away at every monster in it.",
    };

    /// <summary>
    /// DemonSlayerSetup.Base gets this candidate list. It is used in place of the prefab search that some
    /// other wands do inline.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog)
        => DemonSlayerSetup.Base(catalog, ["PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements"]);

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // feed is the first catalog entry found among these keys. A null result makes Setup return
        // false before any spell component is added.
        var feed = c.Data(["SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO"]);
        if (feed == null) {
            Plugin.Log.LogError("Shinobu Wand: couldn't find any of the game's spells to base it on.");
            return false;
        }

        // No separate impact source is passed here; each call gets feed plus two preferred source
        // keys of its own.
        var caprice = DemonSlayerKit.Add<ShinobuCapriceSpell>(tpl, c, feed, "Butterfly Caprice", KeyCaprice,
            Cfg.ShinobuCapriceCharges.Value, Cfg.ShinobuCapriceRecharge.Value, false, ["SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST"]);
        var eye = DemonSlayerKit.Add<ShinobuEyeSpell>(tpl, c, feed, "Compound Eye", KeyEye,
            Cfg.ShinobuEyeCharges.Value, Cfg.ShinobuEyeRecharge.Value, false, ["SPELL_TEL_TELE_BLAST", "SPELL_ARC_GRAB_ANA"]);
        var steps = DemonSlayerKit.Add<ShinobuStepsSpell>(tpl, c, feed, "Butterfly Steps", KeySteps,
            Cfg.ShinobuStepsCharges.Value, Cfg.ShinobuStepsRecharge.Value, false, ["SPELL_BAS_UPDOG", "SPELL_ILU_SCOUT"]);
        var medicine = DemonSlayerKit.Add<ShinobuMedicineSpell>(tpl, c, feed, "Medicine", KeyMedicine,
            Cfg.ShinobuMedicineCharges.Value, Cfg.ShinobuMedicineRecharge.Value, false, ["SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA"]);
        // Wisteria Cloud is the only spell whose secret flag comes from config; the other four
        // pass false.
        var cloud = DemonSlayerKit.Add<ShinobuCloudSpell>(tpl, c, feed, "Wisteria Cloud", KeyCloud,
            Cfg.ShinobuCloudCharges.Value, Cfg.ShinobuCloudRecharge.Value,
            Cfg.ShinobuCloudSecret.Value, ["SPELL_ILU_SCOUT", "SPELL_BAS_TEMPEST"]);

        // The array order here is the order of spells on the voice spell.
        voice.spells = [caprice, eye, steps, medicine, cloud];
        return true;
    }
}
