/*
 * Builds a five-spell decay wand: a display name and tint, a config-driven voice phrase and a
 * description for each spell key, a base prefab, and the spell components themselves. Setup first
 * finds a fallback spell data in the catalog. It then hands each spell to GokuKit.Add with its
 * key, configured charges and recharge, secret flag, an optional impact source and its own
 * preferred source keys. It ends by storing the five spells on the voice spell in a fixed order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/* Shigaraki Tomura's decay weapon.
   Decay crumbles what is right in front of you; Menacing Aura freezes monsters that can see you;
   Decay Door crumbles a locked door open; Warp Gate steps through black mist;
   Decay Wave (optionally secret) rolls a crumbling wave across the floor. */

internal sealed class ShigarakiWandDef : CustomWand
{
    /// <summary>
    /// Each key is used in three places: in Phrases, in SpellAbout and in the matching GokuKit.Add
    /// call. Renaming a key here therefore keeps all three in step.
    /// </summary>
    public const string KeyDecay = "SHIGARAKI_DECAY";
    public const string KeyAura = "SHIGARAKI_MENACING_AURA";
    public const string KeyDoor = "SHIGARAKI_DECAY_DOOR";
    public const string KeyWarp = "SHIGARAKI_WARP_GATE";
    public const string KeyWave = "SHIGARAKI_DECAY_WAVE";

    public override string Id => "ShigarakiWand";
    public override string NameKey => "SHIGARAKI_WAND_NAME";
    public override string DisplayName => Cfg.ShigarakiWandName.Value;
    public override Color Tint => new(0.62f, 0.66f, 0.74f, 1f);
    public override string Series => "MyHeroAcademia";
    protected override Type KeepSpellType => null;

    /// <summary>
    /// Built anew on each call, so it carries whatever the config values are at that moment.
    /// </summary>
    public override Dictionary<string, string> Phrases() => new()
    {
        [KeyDecay] = Cfg.ShigarakiDecayPhrase.Value,
        [KeyAura] = Cfg.ShigarakiAuraPhrase.Value,
        [KeyDoor] = Cfg.ShigarakiDoorPhrase.Value,
        [KeyWarp] = Cfg.ShigarakiWarpPhrase.Value,
        [KeyWave] = Cfg.ShigarakiWavePhrase.Value,
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        [KeyDecay] = "Touch what is right in front of you and it starts to crumble to dust.",
        [KeyAura] = "A wave of dread: monsters near you that can see you freeze.",
        [KeyDoor] = "Crumble the locked door you are looking at, and it opens.",
        [KeyWarp] = "Step into black mist and out at the spot you are looking at.",
        [KeyWave] = "Decay races out across the floor around you, crumbling everything it reaches.",
    };

    /// <summary>
    /// GokuKit.PickBase gets the candidate prefab names in the order listed here.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog)
        => GokuKit.PickBase(catalog, ["PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements"]);

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // feed is the first catalog entry found among these keys. A null result makes Setup return
        // false before any spell component is added, so nothing is attached to the template.
        var feed = c.Data(["SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS"]);
        if (feed == null) {
            Plugin.Log.LogError("Shigaraki Wand: couldn't find any of the game's spells to base it on.");
            return false;
        }
        // handImpact may be null and is passed on as it is to Decay, Door and Wave, while Aura and
        // Warp are given null for their impact source.
        var handImpact = c.Data(["SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO"]);
        var decay = GokuKit.Add<ShigarakiDecaySpell>(tpl, c, feed, "Decay", KeyDecay,
            Cfg.ShigarakiDecayCharges.Value, Cfg.ShigarakiDecayRecharge.Value, false,
            handImpact, ["SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO"]);
        var aura = GokuKit.Add<ShigarakiAuraSpell>(tpl, c, feed, "Menacing Aura", KeyAura,
            Cfg.ShigarakiAuraCharges.Value, Cfg.ShigarakiAuraRecharge.Value, false,
            null, ["SPELL_BAS_TEMPEST", "SPELL_ILU_SCOUT"]);
        var door = GokuKit.Add<ShigarakiDoorSpell>(tpl, c, feed, "Decay Door", KeyDoor,
            Cfg.ShigarakiDoorCharges.Value, Cfg.ShigarakiDoorRecharge.Value, false,
            handImpact, ["SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO"]);
        var warp = GokuKit.Add<ShigarakiWarpSpell>(tpl, c, feed, "Warp Gate", KeyWarp,
            Cfg.ShigarakiWarpCharges.Value, Cfg.ShigarakiWarpRecharge.Value, false,
            null, ["SPELL_ARC_BLINK", "SPELL_TEL_TELE_LOCK"]);
        // Wave is the only spell whose secret flag comes from config; the other four pass false.
        var wave = GokuKit.Add<ShigarakiWaveSpell>(tpl, c, feed, "Decay Wave", KeyWave,
            Cfg.ShigarakiWaveCharges.Value, Cfg.ShigarakiWaveRecharge.Value,
            Cfg.ShigarakiWaveSecret.Value, handImpact, ["SPELL_BAS_TEMPEST", "SPELL_FIR_MINE"]);

        // The order of this array is the order of spells on the voice spell.
        voice.spells = [decay, aura, door, warp, wave];
        return true;
    }
}
