/*
 * Defines the Absol wand: five spell keys, each mapped to a spoken phrase read from Cfg and to a
 * one-line description, plus the candidate base models and the spell setup. Setup first asks the
 * catalog for fallback spell data from a list of game spell names. If none comes back, it logs an
 * error and returns false without adding any spell. Otherwise it adds the five spells through
 * ToshiroKit.AddSpell, each with its configured charges and recharge, and writes them into
 * voice.spells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal sealed class AbsolWandDef : CustomWand
{
    /// <summary>
    /// The same five keys index both Phrases and SpellAbout, and each one is passed to its spell in
    /// Setup.
    /// </summary>
    public const string KeySlash = "ABSOL_NIGHT_SLASH";
    public const string KeySucker = "ABSOL_SUCKER_PUNCH";
    public const string KeyMeanLook = "ABSOL_MEAN_LOOK";
    public const string KeySense = "ABSOL_DISASTER_SENSE";
    public const string KeyPerish = "ABSOL_PERISH_SONG";

    public override string Id => "AbsolWand";
    public override string NameKey => "ABSOL_WAND_NAME";
    public override string DisplayName => Cfg.AbsolWandName.Value;
    public override Color Tint => new Color(0.62f, 0.6f, 0.78f, 1f);
    public override string Series => "Pokemon";
    protected override Type KeepSpellType => null;

    public override Dictionary<string, string> Phrases()
    {
        return new Dictionary<string, string>
        {
            { KeySlash, Cfg.AbsolSlashPhrase.Value },
            { KeySucker, Cfg.AbsolSuckerPhrase.Value },
            { KeyMeanLook, Cfg.AbsolMeanLookPhrase.Value },
            { KeySense, Cfg.AbsolSensePhrase.Value },
            { KeyPerish, Cfg.AbsolPerishPhrase.Value },
        };
    }

    public override Dictionary<string, string> SpellAbout()
    {
        return new Dictionary<string, string>
        {
            { KeySlash, "A dark crescent sweeps across in front of you, cutting everything in it. Sometimes it's a critical hit." },
            { KeySucker, "A shadow strikes the monster under your crosshair, far harder if it's going after someone." },
            { KeyMeanLook, "A red eye fixes on a monster: it can't leave a circle around where it stood for a while." },
            { KeySense, "Arrows around you point at every monster nearby, redder the closer they are." },
            { KeyPerish, "Every monster that hears this dark song collapses when its time runs out." },
        };
    }

    protected override GameObject PickBase(Catalog catalog)
    {
        // All candidate base models go to ToshiroKit.WandBase as one list.
        return ToshiroKit.WandBase(catalog, new string[] { "PropWandOfIllusions", "PropWandOfTelekinesis", "PropWandOfBasics" });
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // Candidate game spell names for the shared fallback data, which every AddSpell call below
        // receives.
        var fallback = c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_BLS_AEGIS", "SPELL_FIR_MINE" });
        // A null result stops setup before anything is added to the template or the voice
        // component.
        if (fallback == null)
        {
            Plugin.Log.LogError("Absol Wand: couldn't find any of the game's spells to base it on.");
            return false;
        }
        // Each spell gets the template, catalog, fallback, a display name, its key, charges and
        // recharge from Cfg, and its own list of game spell names.
        var slash = ToshiroKit.AddSpell<AbsolSlashSpell>(tpl, c, fallback, "Night Slash", KeySlash, Cfg.AbsolSlashCharges.Value, Cfg.AbsolSlashRecharge.Value,
            new string[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" });
        var sucker = ToshiroKit.AddSpell<AbsolSuckerSpell>(tpl, c, fallback, "Sucker Punch", KeySucker, Cfg.AbsolSuckerCharges.Value, Cfg.AbsolSuckerRecharge.Value,
            new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });
        var meanLook = ToshiroKit.AddSpell<AbsolMeanLookSpell>(tpl, c, fallback, "Mean Look", KeyMeanLook, Cfg.AbsolMeanLookCharges.Value, Cfg.AbsolMeanLookRecharge.Value,
            new string[] { "SPELL_TEL_TELE_LOCK", "SPELL_ICE_LOCK_FROST" });
        var sense = ToshiroKit.AddSpell<AbsolSenseSpell>(tpl, c, fallback, "Disaster Sense", KeySense, Cfg.AbsolSenseCharges.Value, Cfg.AbsolSenseRecharge.Value,
            new string[] { "SPELL_ARC_ASTRAL_EYES", "SPELL_WIP_DETECT", "SPELL_ILU_SCOUT" });
        var perish = ToshiroKit.AddSpell<AbsolPerishSpell>(tpl, c, fallback, "Perish Song", KeyPerish, Cfg.AbsolPerishCharges.Value, Cfg.AbsolPerishRecharge.Value,
            new string[] { "SPELL_ILU_ECHO_ME", "SPELL_BLS_AEGIS" });
        // Only Perish Song has a secret flag, and it is read from Cfg.AbsolPerishSecret.
        perish.isSecret = Cfg.AbsolPerishSecret.Value;

        // The array keeps the order in which the spells were added, and it replaces whatever
        // voice.spells held before.
        voice.spells = new Spell[] { slash, sucker, meanLook, sense, perish };
        return true;
    }
}
