/*
 * Defines a five-spell wand. Constant keys link the configured phrases and help texts to the
 * spells. Base prefab choice is left wholly to JinwooKit.PickBase. Setup resolves one fallback
 * spell's data, creates each spell through JinwooKit.Add on the template, and installs them on the
 * voice spell. Only Serious Punch takes its flag from config.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Saitama Wand — One Punch Man (Saitama). Four spells plus the
/// secret one, Serious Punch (Cfg.SaitamaSeriousSecret).</summary>
internal sealed class SaitamaWandDef : CustomWand
{
    //  === identity
    public const string KeyPunch = "SAITAMA_NORMAL_PUNCH";
    public const string KeyBarrage = "SAITAMA_CONSECUTIVE_PUNCHES";
    public const string KeyHops = "SAITAMA_SERIOUS_SIDEHOPS";
    public const string KeyBargain = "SAITAMA_BARGAIN_SENSE";
    public const string KeySerious = "SAITAMA_SERIOUS_PUNCH";

    public override string Id => "SaitamaWand";
    public override string NameKey => "SAITAMA_WAND_NAME";
    public override string DisplayName => Cfg.SaitamaWandName.Value;
    public override Color Tint => new Color(1f, 0.92f, 0.65f, 1f);
    public override string Series => "Other";
    protected override Type KeepSpellType => null;

    /// <summary>
    /// Built fresh from config on every call, so changed phrases show on the next read.
    /// </summary>
    public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
    {
        { KeyPunch, Cfg.SaitamaPunchPhrase.Value }, { KeyBarrage, Cfg.SaitamaBarragePhrase.Value },
        { KeyHops, Cfg.SaitamaHopsPhrase.Value }, { KeyBargain, Cfg.SaitamaBargainPhrase.Value },
        { KeySerious, Cfg.SaitamaSeriousPhrase.Value },
    };

    /// <summary>
    /// Keyed the same as Phrases; each text is a fixed string, not a config value.
    /// </summary>
    public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
    {
        { KeyPunch, "Just a punch. It sends what's in front of you flying." },
        { KeyBarrage, "Hundreds of punches in two seconds on everything in front of you." },
        { KeyHops, "Hop side to side so fast nothing can hit you." },
        { KeyBargain, "A marker shows the most valuable loot still lying on the floor." },
        { KeySerious, "One serious punch. Everything in front of you is gone." },
    };

    /// <summary>
    /// Unlike the other wands here, no prefab names are passed; only the catalog is forwarded.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog) => JinwooKit.PickBase(catalog);

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // Four ids are tried, ending with SPELL_BLS_AEGIS. A null result logs an error and returns
        // false before any spell is created.
        SpellData src = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
        if (src == null) { Plugin.Log.LogError("Saitama Wand: couldn't find any of the game's spells to base it on."); return false; }

        // Each Add gets the template, catalog, fallback data, display name, key, config charges
        // and recharge, a flag, and two game spell ids.
        SaitamaPunchSpell punch = JinwooKit.Add<SaitamaPunchSpell>(tpl, c, src, "Normal Punch", KeyPunch,
            Cfg.SaitamaPunchCharges.Value, Cfg.SaitamaPunchRecharge.Value, false,
            "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
        SaitamaBarrageSpell barrage = JinwooKit.Add<SaitamaBarrageSpell>(tpl, c, src, "Consecutive Normal Punches", KeyBarrage,
            Cfg.SaitamaBarrageCharges.Value, Cfg.SaitamaBarrageRecharge.Value, false,
            "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST");
        SaitamaHopsSpell hops = JinwooKit.Add<SaitamaHopsSpell>(tpl, c, src, "Serious Side Hops", KeyHops,
            Cfg.SaitamaHopsCharges.Value, Cfg.SaitamaHopsRecharge.Value, false,
            "SPELL_ARC_BLINK", "SPELL_BLS_AEGIS");
        SaitamaBargainSpell bargain = JinwooKit.Add<SaitamaBargainSpell>(tpl, c, src, "Bargain Sense", KeyBargain,
            Cfg.SaitamaBargainCharges.Value, Cfg.SaitamaBargainRecharge.Value, false,
            "SPELL_ILU_SCOUT", "SPELL_TEL_TELE_LOCK");
        // SaitamaSeriousSecret is passed as the flag; every other call passes false.
        SaitamaSeriousSpell serious = JinwooKit.Add<SaitamaSeriousSpell>(tpl, c, src, "Serious Punch", KeySerious,
            Cfg.SaitamaSeriousCharges.Value, Cfg.SaitamaSeriousRecharge.Value, Cfg.SaitamaSeriousSecret.Value,
            "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");

        // Replaces the voice spell's list in this order, always with all five spells, whatever the
        // secret setting holds.
        voice.spells = new Spell[] { punch, barrage, hops, bargain, serious };
        return true;
    }
}
