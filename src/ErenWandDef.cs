/*
 * Defines a five-trick voice wand whose keys link each trick's configured phrase, its description
 * and its spell component. PickBase and every trick's construction go through JinwooKit. Setup
 * first resolves a fallback spell straight from the catalog and logs an error and returns false if
 * there is none. It then adds the five spells and lists them on the voice spell in a fixed order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// Eren Yeager from Attack on Titan — blades, a thunder spear, a grapple, a smoke signal, and a big lightning titan.
internal sealed class ErenWandDef : CustomWand
{
    public override string Id => "ErenWand";
    public override string NameKey => "EREN_WAND_NAME";
    /// <summary>
    /// Read from config on each access, so the shown name follows the current setting.
    /// </summary>
    public override string DisplayName => Cfg.ErenWandName.Value;
    public override Color Tint => new(0.78f, 0.72f, 0.62f, 1f);   // worn paper/leather
    public override string Series => "Other";

    /// <summary>
    /// These keys must match across Phrases, SpellAbout and Setup; a key missing from one table
    /// leaves that trick without a phrase or description.
    /// </summary>
    public const string KeySpin   = "EREN_BLADE_SPIN";
    public const string KeySpear  = "EREN_THUNDER_SPEAR";
    public const string KeyGear   = "EREN_MANEUVER_GEAR";
    public const string KeySignal = "EREN_SMOKE_SIGNAL";
    public const string KeyTitan  = "EREN_TITAN_SHIFT";

    protected override Type KeepSpellType => null;     // merge onto a clean slate

    /// <summary>
    /// Built anew on every call from the current config values.
    /// </summary>
    public override Dictionary<string, string> Phrases() => new()
    {
        { KeySpin,   Cfg.ErenSpinPhrase.Value   },
        { KeySpear,  Cfg.ErenSpearPhrase.Value  },
        { KeyGear,   Cfg.ErenGearPhrase.Value   },
        { KeySignal, Cfg.ErenSignalPhrase.Value },
        { KeyTitan,  Cfg.ErenTitanPhrase.Value  },
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        { KeySpin,   "Two blades spin around you, cutting everything in reach." },
        { KeySpear,  "A spear flies where you aim, sticks in and explodes a moment later." },
        { KeyGear,   "Grapple lines hook where you aim and reel you there fast." },
        { KeySignal, "A flare bursts into green smoke: your team sees where you are, through walls." },
        { KeyTitan,  "Lightning strikes and you rise as a towering titan for a while." },
    };

    /// <summary>
    /// Prefab choice is left entirely to JinwooKit, the same helper that builds the tricks in
    /// Setup.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog) => JinwooKit.PickBase(catalog);

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // The four names go to c.Data, and the result is passed to every Add call as the fallback
        // donor.
        var f = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
        // When c.Data returns null, Setup stops here, before any spell component is added to the
        // template.
        if (f == null) { Plugin.Log.LogError("Eren Wand: couldn't find any of the game's spells to base it on."); return false; }

        // Each trick also names two donor spells of its own. The donors for Maneuver Gear, Smoke
        // Signal and the second donor of Titan Shift are not among the four fallback names above.
        // Only Titan Shift takes its secret flag from config; the rest pass false.
        var spin   = JinwooKit.Add<ErenSpinSpell>  (tpl, c, f, "Blade Spin",     KeySpin,   Cfg.ErenSpinCharges.Value,   Cfg.ErenSpinRecharge.Value,   false, "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST");
        var spear  = JinwooKit.Add<ErenSpearSpell> (tpl, c, f, "Thunder Spear",  KeySpear,  Cfg.ErenSpearCharges.Value,  Cfg.ErenSpearRecharge.Value,  false, "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
        var gear   = JinwooKit.Add<ErenGearSpell>  (tpl, c, f, "Maneuver Gear",  KeyGear,   Cfg.ErenGearCharges.Value,   Cfg.ErenGearRecharge.Value,   false, "SPELL_ARC_GRAB_ANA", "SPELL_ARC_BLINK");
        var signal = JinwooKit.Add<ErenSignalSpell>(tpl, c, f, "Smoke Signal",   KeySignal, Cfg.ErenSignalCharges.Value, Cfg.ErenSignalRecharge.Value, false, "SPELL_ILU_SCOUT", "SPELL_BAS_TEMPEST");
        var titan  = JinwooKit.Add<ErenTitanSpell> (tpl, c, f, "Titan Shift",    KeyTitan,  Cfg.ErenTitanCharges.Value,  Cfg.ErenTitanRecharge.Value,  Cfg.ErenTitanSecret.Value, "SPELL_FIR_MINE", "SPELL_BAS_TEMPEST");

        // The tricks go onto the voice spell in this order, using the components just added.
        voice.spells = new Spell[] { spin, spear, gear, signal, titan };
        return true;
    }
}
