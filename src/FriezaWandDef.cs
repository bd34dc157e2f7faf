/*
 * Defines a five-trick voice wand with configurable phrases, charges and recharges, built through
 * FriezaKitSetup. PickBase and the fallback lookup are both delegated to that helper. Setup stops
 * with false when no fallback is found. Otherwise it adds each trick with an ordered array of
 * donor spell names and then lists the five components on the voice spell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// Frieza (Dragon Ball) — beam, saucer, telekinesis, hover pod, and a charging death ball.
/// Phrases and charges are configurable; the base spell on each trick is picked from the game's own spells.
internal sealed class FriezaWandDef : CustomWand
{
    public override string Id => "FriezaWand";
    public override string NameKey => "FRIEZA_WAND_NAME";
    /// <summary>
    /// Read from config on each access, so the shown name follows the current setting.
    /// </summary>
    public override string DisplayName => Cfg.FriezaWandName.Value;
    public override Color Tint => new(0.85f, 0.72f, 0.95f, 1f);
    public override string Series => "DragonBall";

    /// <summary>
    /// Each key must match across Phrases, SpellAbout and Setup.
    /// </summary>
    public const string KeyBeam        = "FRIEZA_DEATH_BEAM";
    public const string KeySaucer      = "FRIEZA_DEATH_SAUCER";
    public const string KeyTelekinesis = "FRIEZA_TELEKINESIS";
    public const string KeyPod         = "FRIEZA_HOVER_POD";
    public const string KeyBall        = "FRIEZA_DEATH_BALL";

    protected override Type KeepSpellType => null;     // don't keep the base wand spell — merge it down, start clean

    public override Dictionary<string, string> Phrases() => new()
    {
        { KeyBeam,        Cfg.FriezaBeamPhrase.Value        },
        { KeySaucer,      Cfg.FriezaSaucerPhrase.Value      },
        { KeyTelekinesis, Cfg.FriezaTelekinesisPhrase.Value },
        { KeyPod,         Cfg.FriezaPodPhrase.Value         },
        { KeyBall,        Cfg.FriezaBallPhrase.Value        },
    };

    /// <summary>
    /// The descriptions are fixed strings, unlike the phrases, which come from config on every
    /// call.
    /// </summary>
    public override Dictionary<string, string> SpellAbout() => new()
    {
        { KeyBeam,        "A thin, fast beam from your fingertip that pierces everything in a line." },
        { KeySaucer,      "A spinning cutting disc that chases a monster down, slicing what it passes." },
        { KeyTelekinesis, "Lift the monster you look at, then hurl it the way you're looking." },
        { KeyPod,         "Ride a floating pod for 20 seconds." },
        { KeyBall,        "A slow, giant ball of energy that crushes what it rolls through and then explodes." },
    };

    protected override GameObject PickBase(Catalog catalog) => FriezaKitSetup.PickBase(catalog);

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // FriezaKitSetup.Fallback receives the wand's name. A null result returns false before any
        // trick is added.
        var fallback = FriezaKitSetup.Fallback(c, "Frieza Wand");                     if (fallback == null) return false;

        // Each trick is built from one of the game's own spells:
        var beam      = FriezaKitSetup.Add<FriezaBeamSpell>      (tpl, c, fallback, new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" },   "Death Beam",  KeyBeam,        Cfg.FriezaBeamCharges.Value,        Cfg.FriezaBeamRecharge.Value, false, false);
        // Here the donors are passed as an array before the title. After key, charges and recharge
        // come two booleans: the first gets the Death Ball's secret setting from config and is
        // false for the other tricks, and the second is false for all five.
        var saucer    = FriezaKitSetup.Add<FriezaSaucerSpell>    (tpl, c, fallback, new[] { "SPELL_BAS_VENTO",      "SPELL_TEL_TELE_BLAST" }, "Death Saucer", KeySaucer,      Cfg.FriezaSaucerCharges.Value,      Cfg.FriezaSaucerRecharge.Value, false, false);
        var telekinesis = FriezaKitSetup.Add<FriezaTelekinesisSpell>(tpl, c, fallback, new[] { "SPELL_TEL_TELE_LOCK",   "SPELL_TEL_TELE_BLAST" }, "Telekinesis",  KeyTelekinesis, Cfg.FriezaTelekinesisCharges.Value, Cfg.FriezaTelekinesisRecharge.Value, false, false);
        var pod       = FriezaKitSetup.Add<FriezaPodSpell>       (tpl, c, fallback, new[] { "SPELL_BAS_UPDOG",      "SPELL_TEL_FLOAT_DOG" },   "Hover Pod",   KeyPod,         Cfg.FriezaPodCharges.Value,         Cfg.FriezaPodRecharge.Value, false, false);
        var ball      = FriezaKitSetup.Add<FriezaBallSpell>      (tpl, c, fallback, new[] { "SPELL_FIR_MINE",       "SPELL_TEL_TELE_BLAST" }, "Death Ball",   KeyBall,        Cfg.FriezaBallCharges.Value,        Cfg.FriezaBallRecharge.Value, Cfg.FriezaBallSecret.Value, false);

        // The voice spell holds the tricks in this order.
        voice.spells = new Spell[] { beam, saucer, telekinesis, pod, ball };
        return true;
    }
}
