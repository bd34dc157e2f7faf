/*
 * Defines a five-spell wind wand: the spell keys, the voice phrases read from Cfg, the description
 * text, the choice of an existing wand prefab as a template, and the spell components added to
 * that template. PickBase picks the template wand. Setup fills a template's VoiceSpell with one
 * component per key, all created through NoelleKit.Add from one shared donor. The same key
 * constant links each spell's phrase, description and component. If no donor spell data is found,
 * Setup returns false before it adds any component.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// =====================================================================
// Yuno Wand  -  Black Clover's Yuno: a storm of wind.
//
//   "Tornado fang"             drill tornado that bulldozes down the corridor
//   "Wind blade shower"        wind blades rain on where you aim
//   "Gust"                     blast of wind: stuns and knocks monsters back
//   "Spirit dive"              ride the wind in the look direction
//   "Spirit of Zephyr"         wind spirit by your side
// =====================================================================

internal sealed class YunoWandDef : CustomWand
{
    /// <summary>
    /// Each key is used in Phrases, SpellAbout and one NoelleKit.Add call, so changing a value here
    /// changes all three uses together.
    /// </summary>
    public const string KeyTornado = "YUNO_TORNADO_FANG";
    public const string KeyShower  = "YUNO_WIND_BLADE_SHOWER";
    public const string KeyGust    = "YUNO_GUST";
    public const string KeyDive    = "YUNO_SPIRIT_DIVE";
    public const string KeyZephyr  = "YUNO_SPIRIT_OF_ZEPHYR";

    public override string Id          => "YunoWand";
    public override string NameKey     => "YUNO_WAND_NAME";
    /// <summary>
    /// The name is read from config on every access because the property has no backing field.
    /// </summary>
    public override string DisplayName => Cfg.YunoWandName.Value;
    /// <summary>
    /// A new Color is built on each read. The channels are in the 0 to 1 range, and alpha takes
    /// Unity's default of 1.
    /// </summary>
    public override Color  Tint        => new(0.70f, 0.95f, 0.80f);

    /// <summary>
    /// Returns a new dictionary on each call, so the phrases reflect the config values at the time
    /// of the call.
    /// </summary>
    public override Dictionary<string, string> Phrases() => new()
    {
        { KeyTornado, Cfg.YunoTornadoPhrase.Value },
        { KeyShower,  Cfg.YunoShowerPhrase.Value },
        { KeyGust,    Cfg.YunoGustPhrase.Value },
        { KeyDive,    Cfg.YunoDivePhrase.Value },
        { KeyZephyr,  Cfg.YunoZephyrPhrase.Value },
    };

    /// <summary>
    /// Unlike the phrases, the descriptions are fixed text, keyed by the same constants.
    /// </summary>
    public override Dictionary<string, string> SpellAbout() => new()
    {
        { KeyTornado, "A drilling tornado races down the corridor, catching and shoving everything in its way." },
        { KeyShower,  "Wind blades rain down on the area you aim at, cutting everything there." },
        { KeyGust,    "A blast of wind in front of you stuns monsters and blows them back to the wall." },
        { KeyDive,    "Ride the wind: fly where you look for a while." },
        { KeyZephyr,  "A wind spirit fights at your shoulder, firing wind blades at monsters it can see." },
    };

    public override string Series => "BlackClover";

    // Uncapped by design.
    protected override Type? KeepSpellType => null;

    /// <summary>
    /// Tries the preferred prefab names in order and returns the first prefab that has a
    /// NetworkPuppetWandProp whose Spell is a VoiceSpell. A missing prefab, or a prop with any
    /// other spell type, is skipped. If no name qualifies, it falls back to the catalog's wand for
    /// PushSpell, which can still be null.
    /// </summary>
    protected override GameObject? PickBase(Catalog catalog)
    {
        string[] prefereds = { "PropWandOfBasics", "PropWandOfTelekinesis", "PropWandOfElements" };
        foreach (string name in prefereds)
        {
            var tpl = catalog.PrefabNamed(name);
            if (tpl == null) continue;
            var script = tpl.GetComponent<NetworkPuppetWandProp>();
            if (script != null && script.Spell is VoiceSpell) return tpl;
        }
        return catalog.WandWith<PushSpell>();
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // donor is passed to all five Add calls as their shared spell data. If the lookup returns
        // null, nothing is added to the template.
        SpellData? donor = c.Data("SPELL_BAS_VENTO", "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST");
        if (donor == null)
        {
            Plugin.Log.LogError("Yuno Wand: couldn't find any of the game's spells to base it on.");
            return false;
        }

        // Each Add call gets the component type, the template, the catalog, the donor, a display
        // name, the key, charges and recharge from config, a secret flag, and then extra spell
        // names. Only Zephyr takes its secret flag from config; the other four pass false.
        var tornado = NoelleKit.Add<YunoTornadoSpell>(tpl, c, donor, "Tornado Fang", KeyTornado,
            Cfg.YunoTornadoCharges.Value, Cfg.YunoTornadoRecharge.Value, false,
            "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO");
        var shower = NoelleKit.Add<YunoShowerSpell>(tpl, c, donor, "Wind Blade Shower", KeyShower,
            Cfg.YunoShowerCharges.Value, Cfg.YunoShowerRecharge.Value, false,
            "SPELL_BAS_VENTO", "SPELL_BAS_TEMPEST");
        var gust = NoelleKit.Add<YunoGustSpell>(tpl, c, donor, "Gust", KeyGust,
            Cfg.YunoGustCharges.Value, Cfg.YunoGustRecharge.Value, false,
            "SPELL_BAS_VENTO");
        var dive = NoelleKit.Add<YunoDiveSpell>(tpl, c, donor, "Spirit Dive", KeyDive,
            Cfg.YunoDiveCharges.Value, Cfg.YunoDiveRecharge.Value, false,
            "SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG", "SPELL_BAS_VENTO");
        var zephyr = NoelleKit.Add<YunoZephyrSpell>(tpl, c, donor, "Spirit of Zephyr", KeyZephyr,
            Cfg.YunoZephyrCharges.Value, Cfg.YunoZephyrRecharge.Value, Cfg.YunoZephyrSecret.Value, "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO");

        // Assigning a new array replaces whatever spells the base wand's VoiceSpell held. The wand
        // is left with exactly these five spells, in this order.
        voice.spells = new Spell[] { tornado, shower, gust, dive, zephyr };
        return true;
    }
}
