/*
 * Builds a five-spell wand from config phrases and descriptions, a base prefab chosen by
 * TanjiroShared.VoiceBase, and spell components attached through NoelleKit.Add. Setup resolves a
 * fallback spell data and passes it to each Add call with the spell's key, configured charges and
 * recharge, a secret flag and preferred source keys. It then stores the five spells on the voice
 * spell in a fixed order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/* Severus Snape's wand. Sectumsempra cuts a monster so it bleeds;
   Levicorpus hangs one upside down (or flips an object so it spills its gold early);
   Legilimens sees through a monster's eyes and where it means to go; the Silver Doe walks to loot
   no one has found; and Dark Smoke (optionally secret) lets you fly as smoke, unharmed, hurting monsters you pass. */

internal sealed class SnapeWandDef : CustomWand
{
    /// <summary>
    /// Each key appears in Phrases, in SpellAbout and in the matching NoelleKit.Add call, linking a
    /// spell's phrase and description to its data.
    /// </summary>
    public const string KeySectumsempra = "SNAPE_SECTUMSEMPRA";
    public const string KeyLevicorpus = "SNAPE_LEVICORPUS";
    public const string KeyLegilimens = "SNAPE_LEGILIMENS";
    public const string KeySilverDoe = "SNAPE_SILVER_DOE";
    public const string KeyDarkSmoke = "SNAPE_DARK_SMOKE";

    public override string Id => "SnapeWand";
    public override string NameKey => "SNAPE_WAND_NAME";
    public override string DisplayName => Cfg.SnapeWandName.Value;
    public override Color Tint => new(0.62f, 0.66f, 0.62f, 1f);
    public override string Series => "HarryPotter";
    protected override Type KeepSpellType => null;

    /// <summary>
    /// Built anew on each call, reading the current config values.
    /// </summary>
    public override Dictionary<string, string> Phrases() => new()
    {
        [KeySectumsempra] = Cfg.SnapeSectumsempraPhrase.Value,
        [KeyLevicorpus] = Cfg.SnapeLevicorpusPhrase.Value,
        [KeyLegilimens] = Cfg.SnapeLegilimensPhrase.Value,
        [KeySilverDoe] = Cfg.SnapeSilverDoePhrase.Value,
        [KeyDarkSmoke] = Cfg.SnapeDarkSmokePhrase.Value,
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        [KeySectumsempra] = "An unseen cut: heavy damage, and a monster bleeds for a while.",
        [KeyLevicorpus] = "Hang a monster upside down for a few seconds (it can't move), or flip an object so it spills its gold early.",
        [KeyLegilimens] = "See through a monster's eyes for a few seconds and where it means to go.",
        [KeySilverDoe] = "A glowing silver doe walks slowly to the nearest loot no one has found.",
        [KeyDarkSmoke] = "Become black smoke: fly, take no damage, and hurt monsters you pass through.",
    };

    /// <summary>
    /// TanjiroShared.VoiceBase gets the candidate prefab names in the order listed here.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog)
        => TanjiroShared.VoiceBase(catalog, ["PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements"]);

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // feed is the first catalog entry found among these keys. A null result makes Setup return
        // false before any spell component is added to the template.
        var feed = c.Data(["SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS"]);
        if (feed == null) {
            Plugin.Log.LogError("Snape Wand: couldn't find any of the game's spells to base it on.");
            return false;
        }

        // Each NoelleKit.Add call receives feed as the fallback and two preferred source keys of
        // its own.
        var sectumsempra = NoelleKit.Add<SnapeSectumsempraSpell>(tpl, c, feed, "Sectumsempra", KeySectumsempra,
            Cfg.SnapeSectumsempraCharges.Value, Cfg.SnapeSectumsempraRecharge.Value,
            false, ["SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO"]);
        var levicorpus = NoelleKit.Add<SnapeLevicorpusSpell>(tpl, c, feed, "Levicorpus", KeyLevicorpus,
            Cfg.SnapeLevicorpusCharges.Value, Cfg.SnapeLevicorpusRecharge.Value,
            false, ["SPELL_TEL_TELE_LOCK", "SPELL_BAS_UPDOG"]);
        var legilimens = NoelleKit.Add<SnapeLegilimensSpell>(tpl, c, feed, "Legilimens", KeyLegilimens,
            Cfg.SnapeLegilimensCharges.Value, Cfg.SnapeLegilimensRecharge.Value,
            false, ["SPELL_ILU_SCOUT", "SPELL_ARC_LUX_ANA"]);
        var doe = NoelleKit.Add<SnapeSilverDoeSpell>(tpl, c, feed, "Silver Doe", KeySilverDoe,
            Cfg.SnapeSilverDoeCharges.Value, Cfg.SnapeSilverDoeRecharge.Value,
            false, ["SPELL_BLS_AEGIS", "SPELL_ARC_LUX_ANA"]);
        // Dark Smoke is the only spell whose secret flag comes from config; the other four pass
        // false.
        var smoke = NoelleKit.Add<SnapeDarkSmokeSpell>(tpl, c, feed, "Dark Smoke", KeyDarkSmoke,
            Cfg.SnapeDarkSmokeCharges.Value, Cfg.SnapeDarkSmokeRecharge.Value,
            Cfg.SnapeDarkSmokeSecret.Value, ["SPELL_BAS_UPDOG", "SPELL_ILU_SCOUT"]);

        // The array order here is the order of spells on the voice spell.
        voice.spells = [sectumsempra, levicorpus, legilimens, doe, smoke];
        return true;
    }
}
