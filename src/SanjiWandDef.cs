/*
 * Defines a five-spell wand. Phrases and SpellAbout map each spell key to a configured voice
 * phrase and a short description. PickBase chooses a game wand prefab to build on. Setup attaches
 * one spell component per key through SanjiKit.Add and lists them on the voice spell. Setup needs
 * a donor spell from the catalog and returns false, building nothing, when none of its three
 * candidates is found.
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
/// The Sanji Wand, One Piece spells: Diable Jambe, Concasse, Sky Walk, Cooking and the secret Ifrit Jambe.
/// </summary>
internal sealed class SanjiWandDef : CustomWand
{
    /// <summary>
    /// Each key is used three times: as the phrase entry, as the description entry, and as the key
    /// handed to SanjiKit.Add. Renaming one means keeping all three in step.
    /// </summary>
    public const string KeyDiable = "SANJI_DIABLE_JAMBE";
    public const string KeyConcasse = "SANJI_CONCASSE";
    public const string KeySky = "SANJI_SKY_WALK";
    public const string KeyCook = "SANJI_COOKING";
    public const string KeyIfrit = "SANJI_IFRIT_JAMBE";

    public override string Id => "SanjiWand";
    public override string NameKey => "SANJI_WAND_NAME";
    public override string DisplayName => Cfg.SanjiWandName.Value;
    public override Color Tint => new(1f, 0.78f, 0.55f, 1f);
    public override string? Series => "OnePiece";
    protected override Type KeepSpellType => null!; // keep nothing

    public override Dictionary<string, string> Phrases() => new()
    {
        [KeyDiable] = Cfg.SanjiDiablePhrase.Value,
        [KeyConcasse] = Cfg.SanjiConcassePhrase.Value,
        [KeySky] = Cfg.SanjiSkyPhrase.Value,
        [KeyCook] = Cfg.SanjiCookPhrase.Value,
        [KeyIfrit] = Cfg.SanjiIfritPhrase.Value,
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        [KeyDiable] = "Lunge into a flaming kick that burns every monster it catches.",
        [KeyConcasse] = "Leap and bring your heel down, stunning everything where you land.",
        [KeySky] = "For a while you can jump off thin air, again and again.",
        [KeyCook] = "Cook a quick meal: every player near you gets a plate that heals them.",
        [KeyIfrit] = "Your legs burn with blue fire: you move faster and every kick explodes on the monsters near you.",
    };

    /// <summary>
    /// Passes three wand prefab names to SanjiKit.PickBase, most preferred first.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog)
        => SanjiKit.PickBase(catalog, "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis");

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // The donor is the shared fallback spell data for all five spells. The error below fires
        // only when none of the three names resolves.
        var donor = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_BLS_AEGIS");
        if (donor == null) { Plugin.Log.LogError("Sanji Wand: couldn't find any of the game's spells to base it on."); return false; }

        // Each spell gets the shared donor plus two more game spell names. The bool is false for
        // the first four spells and comes from Cfg.SanjiIfritSecret for Ifrit Jambe.
        var diable = SanjiKit.Add<SanjiDiableSpell>(tpl, c, donor, "Diable Jambe", KeyDiable, Cfg.SanjiDiableCharges.Value, Cfg.SanjiDiableRecharge.Value, false, "SPELL_FIR_MINE", "SPELL_BAS_VENTO");
        var concasse = SanjiKit.Add<SanjiConcasseSpell>(tpl, c, donor, "Concasse", KeyConcasse, Cfg.SanjiConcasseCharges.Value, Cfg.SanjiConcasseRecharge.Value, false, "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
        var sky = SanjiKit.Add<SanjiSkySpell>(tpl, c, donor, "Sky Walk", KeySky, Cfg.SanjiSkyCharges.Value, Cfg.SanjiSkyRecharge.Value, false, "SPELL_BAS_UPDOG", "SPELL_ARC_BLINK");
        var cook = SanjiKit.Add<SanjiCookSpell>(tpl, c, donor, "Cooking", KeyCook, Cfg.SanjiCookCharges.Value, Cfg.SanjiCookRecharge.Value, false, "SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA");
        var ifrit = SanjiKit.Add<SanjiIfritSpell>(tpl, c, donor, "Ifrit Jambe", KeyIfrit, Cfg.SanjiIfritCharges.Value, Cfg.SanjiIfritRecharge.Value, Cfg.SanjiIfritSecret.Value, "SPELL_FIR_MINE", "SPELL_BAS_TEMPEST");

        // The array holds the spells in this order: Diable, Concasse, Sky Walk, Cooking, Ifrit.
        voice.spells = new Spell[] { diable, concasse, sky, cook, ifrit };
        return true;
    }
}
