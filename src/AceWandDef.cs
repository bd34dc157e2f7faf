/*
 * Defines the Ace wand: five spell keys mapped to phrases from Cfg and to short descriptions, a
 * list of base models, and the spell setup. Setup resolves a required fallback spell data and an
 * optional second data called blast, both looked up by game spell names. It then adds the five
 * spells through OnePieceKit.Add, each with its own name list, configured charges and recharge,
 * the blast data or null, and a secret flag. Without a fallback it logs an error and returns false
 * before adding anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal sealed class AceWandDef : CustomWand
{
    /// <summary>
    /// These keys link each phrase in Phrases to its description in SpellAbout and are passed to
    /// the matching spell in Setup.
    /// </summary>
    public const string KeyFist = "ACE_FIRE_FIST";
    public const string KeyFlies = "ACE_FIRE_FLIES";
    public const string KeyPillar = "ACE_FIRE_PILLAR";
    public const string KeyBody = "ACE_FLAME_BODY";
    public const string KeyEntei = "ACE_GREAT_FLAME_COMMANDMENT";

    public override string Id => "AceWand";
    public override string NameKey => "ACE_WAND_NAME";
    public override string DisplayName => Cfg.AceWandName.Value;
    public override Color Tint => new Color(1f, 0.5f, 0.2f, 1f);
    public override string Series => "OnePiece";
    protected override Type KeepSpellType => null;

    public override Dictionary<string, string> Phrases()
    {
        return new Dictionary<string, string>
        {
            { KeyFist, Cfg.AceFistPhrase.Value },
            { KeyFlies, Cfg.AceFliesPhrase.Value },
            { KeyPillar, Cfg.AcePillarPhrase.Value },
            { KeyBody, Cfg.AceBodyPhrase.Value },
            { KeyEntei, Cfg.AceEnteiPhrase.Value },
        };
    }

    public override Dictionary<string, string> SpellAbout()
    {
        return new Dictionary<string, string>
        {
            { KeyFist, "A huge fist of flame roars out and bursts on what it hits, setting monsters alight." },
            { KeyFlies, "Glowing fire flies take off and seek out the nearest monsters, bursting on each one." },
            { KeyPillar, "A wall of fire rises across your path; monsters that touch it are burned and thrown back." },
            { KeyBody, "Your body turns to flame for a moment and attacks pass right through you." },
            { KeyEntei, "A small sun of fire grows over your head, then you hurl it to explode where you aim." },
        };
    }

    protected override GameObject PickBase(Catalog catalog)
    {
        // OnePieceKit.Base gets every candidate base model as one list.
        return OnePieceKit.Base(catalog, new string[] { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" });
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // Fallback candidates begin with the fire spells; if c.Data returns null for this list,
        // Setup returns false.
        var fallback = c.Data(new string[] { "SPELL_FIR_BALLS", "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });
        if (fallback == null)
        {
            Plugin.Log.LogError("Ace Wand: couldn't find any of the game's spells to base it on.");
            return false;
        }
        // blast is not required: whatever c.Data returns, null included, is passed as-is to the
        // spells that take it.
        var blast = c.Data(new string[] { "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST" });

        // Fire Fist, Fire Flies and Entei receive blast, while the other two spells receive null
        // in that position.
        var fist = OnePieceKit.Add<AceFistSpell>(tpl, c, fallback, new string[] { "SPELL_FIR_BALLS", "SPELL_FIR_TONGUE" },
            "Fire Fist", KeyFist, Cfg.AceFistCharges.Value, Cfg.AceFistRecharge.Value, blast, false);
        var flies = OnePieceKit.Add<AceFliesSpell>(tpl, c, fallback, new string[] { "SPELL_FIR_BALLS", "SPELL_ARC_LUX_ANA" },
            "Fire Flies", KeyFlies, Cfg.AceFliesCharges.Value, Cfg.AceFliesRecharge.Value, blast, false);
        var pillar = OnePieceKit.Add<AcePillarSpell>(tpl, c, fallback, new string[] { "SPELL_FIR_TONGUE", "SPELL_FIR_MINE" },
            "Fire Pillar", KeyPillar, Cfg.AcePillarCharges.Value, Cfg.AcePillarRecharge.Value, null, false);
        var body = OnePieceKit.Add<AceBodySpell>(tpl, c, fallback, new string[] { "SPELL_BLS_AEGIS", "SPELL_FIR_BALLS" },
            "Flame Body", KeyBody, Cfg.AceBodyCharges.Value, Cfg.AceBodyRecharge.Value, null, false);
        // Only Entei takes its secret flag from Cfg; the other four pass false.
        var entei = OnePieceKit.Add<AceEnteiSpell>(tpl, c, fallback, new string[] { "SPELL_FIR_MINE", "SPELL_BAS_TEMPEST" },
            "Great Flame Commandment", KeyEntei, Cfg.AceEnteiCharges.Value, Cfg.AceEnteiRecharge.Value, blast, Cfg.AceEnteiSecret.Value);

        // The spell array follows the order of the Add calls and replaces voice.spells outright.
        voice.spells = new Spell[] { fist, flies, pillar, body, entei };
        return true;
    }
}
