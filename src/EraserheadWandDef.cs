/*
 * Defines a voice-cast wand with five tricks, each tied to a key constant that links its
 * configured spoken phrase, its description text and the spell component built for it. PickBase
 * names the prefabs to build on, and Setup attaches the five spell components to the template
 * through HeroSetup and lists them on the voice spell in a fixed order. Phrases and SpellAbout
 * must use the same keys that Setup passes to HeroSetup.Add, or a trick ends up with no phrase or
 * no description.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// A wand themed after Eraserhead (My Hero Academia) — five tricks: cloth slam, erase freeze, capture swing, goggles, and a secret Nobody Moves.
internal sealed class EraserheadWandDef : CustomWand
{
    public override string Id => "EraserheadWand";
    public override string NameKey => "ERASERHEAD_WAND_NAME";
    /// <summary>
    /// DisplayName is read from config on each access, unlike Id and NameKey, which are fixed
    /// strings.
    /// </summary>
    public override string DisplayName => Cfg.EraserheadWandName.Value;
    public override Color Tint => new(0.62f, 0.62f, 0.66f, 1f);   // dull goggle-strap grey
    public override string Series => "MyHeroAcademia";

    /// <summary>
    /// Each key appears once in Phrases, once in SpellAbout and once in Setup, so renaming one
    /// means changing it in all three places.
    /// </summary>
    public const string KeySlam   = "ERASERHEAD_CLOTH_SLAM";
    public const string KeyErase  = "ERASERHEAD_ERASE";
    public const string KeySwing  = "ERASERHEAD_CAPTURE_SWING";
    public const string KeyGoggles = "ERASERHEAD_GOGGLES_ON";
    public const string KeyAll    = "ERASERHEAD_NOBODY_MOVES";

    protected override Type KeepSpellType => null;     // merge onto a clean slate — no garbage from the base wand

    /// <summary>
    /// A new dictionary is built from the current config values on every call.
    /// </summary>
    public override Dictionary<string, string> Phrases() => new()
    {
        { KeySlam,    Cfg.EraserheadSlamPhrase.Value    },
        { KeyErase,   Cfg.EraserheadErasePhrase.Value   },
        { KeySwing,   Cfg.EraserheadSwingPhrase.Value   },
        { KeyGoggles, Cfg.EraserheadGogglesPhrase.Value },
        { KeyAll,     Cfg.EraserheadAllPhrase.Value     },
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        { KeySlam,    "Binding cloth wraps a monster and slams it into the floor." },
        { KeyErase,   "The monster you stare at is frozen while you keep looking at it." },
        { KeySwing,   "Cloth catches the spot you aim at and swings you there." },
        { KeyGoggles, "See in the dark: monsters near you glow through walls." },
        { KeyAll,     "Every monster you can see is frozen while you keep looking their way." },
    };

    protected override GameObject PickBase(Catalog catalog) => HeroSetup.PickBase(catalog, "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements");

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // Without a fallback spell nothing can be built, so Setup returns false before any spell
        // component is added to the template.
        var fallback = HeroSetup.Fallback(c, "Eraserhead Wand");  if (fallback == null) return false;

        // Each call takes the template, the catalog, the fallback, a title, the trick's key, its
        // charges and recharge from config, a secret flag and two donor spell names. Only Nobody
        // Moves reads its secret flag from config; the other four pass false.
        var slam   = HeroSetup.Add<EraserheadSlamSpell>  (tpl, c, fallback, "Cloth Slam", KeySlam,    Cfg.EraserheadSlamCharges.Value,   Cfg.EraserheadSlamRecharge.Value,   false, "SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST");
        var erase  = HeroSetup.Add<EraserheadEraseSpell> (tpl, c, fallback, "Erase",       KeyErase,   Cfg.EraserheadEraseCharges.Value,  Cfg.EraserheadEraseRecharge.Value,  false, "SPELL_TEL_TELE_LOCK", "SPELL_ILU_SCOUT");
        var swing  = HeroSetup.Add<EraserheadSwingSpell> (tpl, c, fallback, "Capture Swing", KeySwing,  Cfg.EraserheadSwingCharges.Value,  Cfg.EraserheadSwingRecharge.Value,  false, "SPELL_ARC_GRAB_ANA", "SPELL_ARC_BLINK");
        var goggles= HeroSetup.Add<EraserheadGogglesSpell>(tpl, c, fallback, "Goggles On",  KeyGoggles, Cfg.EraserheadGogglesCharges.Value, Cfg.EraserheadGogglesRecharge.Value, false, "SPELL_ILU_SCOUT", "SPELL_BAS_VENTO");
        var all    = HeroSetup.Add<EraserheadAllSpell>   (tpl, c, fallback, "Nobody Moves",KeyAll,    Cfg.EraserheadAllCharges.Value,    Cfg.EraserheadAllRecharge.Value,    Cfg.EraserheadAllSecret.Value, "SPELL_TEL_TELE_LOCK", "SPELL_ILU_SCOUT");

        // The order of this array is the order the voice spell holds the tricks in, and it holds
        // the same five components created above.
        voice.spells = new Spell[] { slam, erase, swing, goggles, all };
        return true;
    }
}
