/*
 * Defines a five-spell lightning wand. Every spell is created through NoelleKit.Add from one
 * shared donor, and each call lists its own extra spell names. Instead of looping over prefabs
 * itself, PickBase hands the choice of base wand to TanjiroShared.VoiceBase, so the preferred
 * prefab names live in that call's arguments. Setup first looks for a donor and returns false
 * without adding anything if none is found. Otherwise it adds the five spells and replaces the
 * VoiceSpell's list with them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// =====================================================================
// Zenitsu Wand  -  Demon Slayer's Zenitsu: thunder and panic.
//
//   "Thunderclap and flash"        instant lightning dash
//   "Sixfold"                      six bouncing lightning dashes
//   "Panic scream"                 terrified scream that staggers the room
//   "Sharp hearing"                sound reveals everyone
//   "Flaming thunder god"          a flame-and-lightning dragon charge
// =====================================================================

internal sealed class ZenitsuWandDef : CustomWand
{
    /// <summary>
    /// The key strings connect Phrases, SpellAbout and each NoelleKit.Add call. Renaming one in only
    /// one place breaks the link for that spell.
    /// </summary>
    public const string KeyThunderclap  = "ZENITSU_THUNDERCLAP_AND_FLASH";
    public const string KeySixfold      = "ZENITSU_SIXFOLD";
    public const string KeyPanicScream  = "ZENITSU_PANIC_SCREAM";
    public const string KeyHearing      = "ZENITSU_HEARING";
    public const string KeyThunderGod   = "ZENITSU_FLAMING_THUNDER_GOD";

    public override string Id          => "ZenitsuWand";
    public override string NameKey     => "ZENITSU_WAND_NAME";
    /// <summary>
    /// Read from config on every access, so a changed name shows up the next time it is read.
    /// </summary>
    public override string DisplayName => Cfg.ZenitsuWandName.Value;
    /// <summary>
    /// Unity Color with red and green at or near full and blue lower. Alpha defaults to 1.
    /// </summary>
    public override Color  Tint        => new(1f, 0.90f, 0.45f);

    /// <summary>
    /// Returns a new dictionary per call, built from the current config phrase values.
    /// </summary>
    public override Dictionary<string, string> Phrases() => new()
    {
        { KeyThunderclap, Cfg.ZenitsuThunderclapPhrase.Value },
        { KeySixfold,     Cfg.ZenitsuSixfoldPhrase.Value },
        { KeyPanicScream, Cfg.ZenitsuPanicScreamPhrase.Value },
        { KeyHearing,     Cfg.ZenitsuHearingPhrase.Value },
        { KeyThunderGod,  Cfg.ZenitsuThunderGodPhrase.Value },
    };

    /// <summary>
    /// Fixed description strings, keyed by the same constants as the phrases.
    /// </summary>
    public override Dictionary<string, string> SpellAbout() => new()
    {
        { KeyThunderclap, "An instant lightning dash that cuts through everything in a line." },
        { KeySixfold,     "Six lightning dashes bouncing from monster to monster." },
        { KeyPanicScream, "A terrified scream that makes nearby monsters stagger." },
        { KeyHearing,     "Sound rings show you every monster and player near you, through walls." },
        { KeyThunderGod,  "A dragon of flame and lightning carries you through a whole line of monsters." },
    };

    public override string Series => "DemonSlayer";

    // Uncapped by design.
    protected override Type? KeepSpellType => null;

    /// <summary>
    /// The names are passed in order; TanjiroShared.VoiceBase resolves them to the base wand.
    /// </summary>
    protected override GameObject? PickBase(Catalog catalog)
        => TanjiroShared.VoiceBase(catalog, "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements");

    /// <summary>
    /// Uses the same early-exit rule as the other wands: no donor means no components and a false
    /// result.
    /// </summary>
    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // This donor is shared by all five Add calls below.
        SpellData? donor = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
        if (donor == null)
        {
            Plugin.Log.LogError("Zenitsu Wand: couldn't find any of the game's spells to base it on.");
            return false;
        }

        // After the secret flag, each call passes its own list of extra spell names. Thunderclap
        // and Sixfold pass the same pair.
        var thunderclap = NoelleKit.Add<ZenitsuThunderclapSpell>(tpl, c, donor, "Thunderclap and Flash", KeyThunderclap,
            Cfg.ZenitsuThunderclapCharges.Value, Cfg.ZenitsuThunderclapRecharge.Value, false,
            "SPELL_ARC_BLINK", "SPELL_TEL_TELE_BLAST");
        var sixfold = NoelleKit.Add<ZenitsuSixfoldSpell>(tpl, c, donor, "Sixfold", KeySixfold,
            Cfg.ZenitsuSixfoldCharges.Value, Cfg.ZenitsuSixfoldRecharge.Value, false,
            "SPELL_ARC_BLINK", "SPELL_TEL_TELE_BLAST");
        var scream = NoelleKit.Add<ZenitsuPanicScreamSpell>(tpl, c, donor, "Panic Scream", KeyPanicScream,
            Cfg.ZenitsuPanicScreamCharges.Value, Cfg.ZenitsuPanicScreamRecharge.Value, false,
            "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST");
        // Sharp Hearing is the only spell in this wand whose extra names include neither the blink
        // spell nor the tele blast spell.
        var hearing = NoelleKit.Add<ZenitsuHearingSpell>(tpl, c, donor, "Sharp Hearing", KeyHearing,
            Cfg.ZenitsuHearingCharges.Value, Cfg.ZenitsuHearingRecharge.Value, false,
            "SPELL_ILU_SCOUT", "SPELL_ARC_LUX_ANA");
        // Flaming Thunder God is the only spell here whose secret flag comes from config; the
        // other four pass false.
        var god = NoelleKit.Add<ZenitsuThunderGodSpell>(tpl, c, donor, "Flaming Thunder God", KeyThunderGod,
            Cfg.ZenitsuThunderGodCharges.Value, Cfg.ZenitsuThunderGodRecharge.Value, Cfg.ZenitsuThunderGodSecret.Value,
            "SPELL_FIR_MINE", "SPELL_ARC_BLINK");

        // Overwrites the VoiceSpell's previous spells, leaving these five in this order.
        voice.spells = new Spell[] { thunderclap, sixfold, scream, hearing, god };
        return true;
    }
}
