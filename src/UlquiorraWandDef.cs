using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// ============ Ulquiorra Wand (Bleach) ============
// Cero Oscuras: dark-light build-up then a thick black+green forward beam.
// Bala: six quick green shots, each at the current aim.
// Shared Sight: the team sees the caster's trail, nearby monsters and where the caster is.
// Regeneration: heals the caster over a few seconds.
// Lanza del Relampago: a spear of green lightning thrown at the aimed target; detonates for AoE.

/// <summary>
/// Ulquiorra's Wand (Bleach): the Cero Oscuras charge-up beam, the rapid-fire Bala,
/// the Shared Sight team reveal, Regeneration self-heal,
/// and the Lanza del Relampago that explodes on hit.
/// </summary>
sealed class UlquiorraWandDef : CustomWand
{
    /// <summary>
    /// These strings key both the Phrases and the SpellAbout tables and are passed to AddSpell.
    /// Changing one value changes the key in all three places at once.
    /// </summary>
    public const string KeyOscuras = "ULQUIORRA_CERO_OSCURAS";
    public const string KeyBala    = "ULQUIORRA_BALA";
    public const string KeySight   = "ULQUIORRA_SHARED_SIGHT";
    public const string KeyRegen   = "ULQUIORRA_REGENERATION";
    public const string KeyLanza   = "ULQUIORRA_LANZA";

    public override string Id => "UlquiorraWand";
    public override string NameKey => "ULQUIORRA_WAND_NAME";
    public override string DisplayName => Cfg.UlquiorraWandName.Value;
    public override Color Tint => new Color(0.55f, 0.85f, 0.60f);
    public override string Series => "Bleach";

    protected override Type KeepSpellType => null;

    /// <summary>
    /// Collection initializers call Add, so two Key constants with the same string would throw
    /// ArgumentException when this dictionary is built.
    /// </summary>
    public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
    {
        { KeyOscuras, Cfg.UlquiorraOscurasPhrase.Value },
        { KeyBala,    Cfg.UlquiorraBalaPhrase.Value    },
        { KeySight,   Cfg.UlquiorraSightPhrase.Value   },
        { KeyRegen,   Cfg.UlquiorraRegenPhrase.Value   },
        { KeyLanza,   Cfg.UlquiorraLanzaPhrase.Value   },
    };

    public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
    {
        { KeyOscuras, "Dark light gathers, then a black beam wrapped in green tears through everything ahead." },
        { KeyBala,    "Six quick shots of green energy, each one where you're aiming at that moment." },
        { KeySight,   "Your team sees the path you've walked, the monsters near you, and where you are." },
        { KeyRegen,   "Your wounds close up: heal over a few seconds." },
        { KeyLanza,   "A spear of green lightning, thrown where you aim. It explodes like a bomb." },
    };

    protected override GameObject PickBase(Catalog catalog) => OrihimeKit.PickBase(catalog, new[] { "PropWandOfAstral", "PropWandOfDestruction", "PropWandOfBasics" });

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // fb is checked before any spell is added. When it is null the method logs and returns
        // false, having touched nothing on tpl.
        SpellData fb = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
        if (fb == null) { Plugin.Log.LogError("Ulquiorra Wand: couldn't find any of the game's spells to base it on."); return false; }
        // piercing and heavy may each be null and are passed through as they are. heavy is shared
        // by Cero Oscuras and Lanza.
        SpellData piercing = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
        SpellData heavy = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");

        // Every base lookup ends in ?? fb, so each spell gets a non-null SpellData even when its
        // preferred spells are absent.
        var oscuras = OrihimeKit.AddSpell<UlquiorraOscurasSpell>(tpl, c.Data("SPELL_FIR_BALLS", "SPELL_TEL_TELE_BLAST") ?? fb, "Cero Oscuras", KeyOscuras, Cfg.UlquiorraOscurasCharges.Value, Cfg.UlquiorraOscurasRecharge.Value, heavy);
        var bala    = OrihimeKit.AddSpell<UlquiorraBalaSpell>(tpl, c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST") ?? fb, "Bala", KeyBala, Cfg.UlquiorraBalaCharges.Value, Cfg.UlquiorraBalaRecharge.Value, piercing);
        var sight   = OrihimeKit.AddSpell<UlquiorraSightSpell>(tpl, c.Data("SPELL_ARC_ASTRAL_EYES", "SPELL_ILU_SCOUT") ?? fb, "Shared Sight", KeySight, Cfg.UlquiorraSightCharges.Value, Cfg.UlquiorraSightRecharge.Value, null);
        var regen   = OrihimeKit.AddSpell<UlquiorraRegenSpell>(tpl, c.Data("SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA") ?? fb, "Regeneration", KeyRegen, Cfg.UlquiorraRegenCharges.Value, Cfg.UlquiorraRegenRecharge.Value, null);
        var lanza   = OrihimeKit.AddSpell<UlquiorraLanzaSpell>(tpl, c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST") ?? fb, "Lanza del Relampago", KeyLanza, Cfg.UlquiorraLanzaCharges.Value, Cfg.UlquiorraLanzaRecharge.Value, heavy);
        // The secret flag comes from config and is set after creation, on the fifth spell only.
        lanza.isSecret = Cfg.UlquiorraLanzaSecret.Value;

        // This array order is the wand's spell order and matches the order of the Key constants.
        voice.spells = new Spell[] { oscuras, bala, sight, regen, lanza };
        return true;
    }
}
