/*
 * Defines a five-spell fire wand. Two dictionaries keyed by the same five constants supply each
 * spell's configured voice phrase and help text. PickBase chooses the game wand prefab to build
 * on. Setup creates one spell per key through EdwardKit.Add on that template and installs all five
 * on the voice spell. Setup first needs one game spell as fallback data; without it, no spell is
 * created and the method returns false.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Roy Wand — Fullmetal Alchemist.
/// Five spells: Snap (a burst of fire where you aim), Flame Lane (a fire line
/// along the floor), Smother (choke the monster you look at), Flare (a light
/// over you that teammates see through walls) and, when the secret is set,
/// Flame Alchemy (a pillar of fire under every monster you can see).</summary>
internal sealed class RoyWandDef : CustomWand
{
    //  === identity
    public const string KeySnap = "ROY_SNAP";
    public const string KeyLane = "ROY_FLAME_LANE";
    public const string KeySmother = "ROY_SMOTHER";
    public const string KeyFlare = "ROY_FLARE";
    public const string KeyAlchemy = "ROY_FLAME_ALCHEMY";

    public override string Id => "RoyWand";
    public override string NameKey => "ROY_WAND_NAME";
    /// <summary>
    /// Read from config on each access, so a changed name shows the next time it is read.
    /// </summary>
    public override string DisplayName => Cfg.RoyWandName.Value;
    public override Color Tint => new Color(1f, 0.8f, 0.68f, 1f);
    public override string Series => "Other";
    protected override Type KeepSpellType => null;

    /// <summary>
    /// A new dictionary is built on every call from the current config values, so edited phrases
    /// are picked up the next time this is called.
    /// </summary>
    public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
    {
        { KeySnap, Cfg.RoySnapPhrase.Value }, { KeyLane, Cfg.RoyLanePhrase.Value },
        { KeySmother, Cfg.RoySmotherPhrase.Value }, { KeyFlare, Cfg.RoyFlarePhrase.Value },
        { KeyAlchemy, Cfg.RoyAlchemyPhrase.Value },
    };

    /// <summary>
    /// Uses the same five keys as Phrases and Setup; a key missing here leaves that spell without a
    /// help text in this dictionary.
    /// </summary>
    public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
    {
        { KeySnap, "Snap your fingers: a spark flies to where you aim and goes off in a burst of fire." },
        { KeyLane, "A line of fire races along the floor ahead of you and keeps burning for a few seconds." },
        { KeySmother, "Pull the air away from the monster you look at: it gasps, stumbles and chokes." },
        { KeyFlare, "A flare hangs burning over you, lighting the room; your teammates see where you are through walls." },
        { KeyAlchemy, "A pillar of fire bursts up under every monster you can see." },
    };

    /// <summary>
    /// The three prefab names go to EdwardKit.PickBase in this order, with the elements wand first.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog) =>
        EdwardKit.PickBase(catalog, "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis");

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // Fallback data handed to every Add call below. Null means none of the four ids gave data;
        // Setup then logs and returns false before any spell is created, leaving voice.spells
        // untouched.
        SpellData src = c.Data("SPELL_FIR_MINE", "SPELL_FIR_BALLS", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
        if (src == null) { Plugin.Log.LogError("Roy Wand: couldn't find any of the game's spells to base it on."); return false; }

        // Each Add receives the template, catalog, fallback data, display name, key, charges and
        // recharge from config, a flag, and then game spell ids. The flag is false for the first
        // four spells.
        RoySnapSpell snap = EdwardKit.Add<RoySnapSpell>(tpl, c, src, "Snap", KeySnap,
            Cfg.RoySnapCharges.Value, Cfg.RoySnapRecharge.Value, false, "SPELL_FIR_BALLS", "SPELL_FIR_MINE");
        RoyLaneSpell lane = EdwardKit.Add<RoyLaneSpell>(tpl, c, src, "Flame Lane", KeyLane,
            Cfg.RoyLaneCharges.Value, Cfg.RoyLaneRecharge.Value, false, "SPELL_FIR_LEGS", "SPELL_FIR_MINE");
        RoySmotherSpell smother = EdwardKit.Add<RoySmotherSpell>(tpl, c, src, "Smother", KeySmother,
            Cfg.RoySmotherCharges.Value, Cfg.RoySmotherRecharge.Value, false, "SPELL_BAS_VENTO", "SPELL_TEL_TELE_LOCK");
        RoyFlareSpell flare = EdwardKit.Add<RoyFlareSpell>(tpl, c, src, "Flare", KeyFlare,
            Cfg.RoyFlareCharges.Value, Cfg.RoyFlareRecharge.Value, false, "SPELL_BAS_TORCH", "SPELL_ARC_LUX_ANA", "SPELL_FIR_BALLS");
        // Only this call passes a config value as the flag, so Flame Alchemy alone depends on
        // RoyAlchemySecret.
        RoyAlchemySpell alchemy = EdwardKit.Add<RoyAlchemySpell>(tpl, c, src, "Flame Alchemy", KeyAlchemy,
            Cfg.RoyAlchemyCharges.Value, Cfg.RoyAlchemyRecharge.Value, Cfg.RoyAlchemySecret.Value,
            "SPELL_FIR_MINE", "SPELL_FIR_BALLS");

        // The array replaces the voice spell's list in this order. All five spells are included
        // whatever the secret setting holds.
        voice.spells = new Spell[] { snap, lane, smother, flare, alchemy };
        return true;
    }
}
