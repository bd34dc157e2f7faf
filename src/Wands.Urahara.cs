/*
 * Defines five character wands, each deriving from CustomWand and supplying a stable id, a
 * localization key, a display name from config, a tint colour and a series tag. Each wand maps its
 * five spell keys both to spoken phrases read from config and to fixed English descriptions. Setup
 * passes the same key constants to the spell-adding helpers, so the two maps and Setup must agree.
 * PickBase chooses a template prefab from a short list of the game's wand prefabs. Setup then
 * finds fallback spell data, attaches five custom spell components to that template with charges
 * and recharge times from config, and stores them in the VoiceSpell's spell array, or returns
 * false before adding anything if no fallback is found.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Urahara Kisuke (Bleach): Kido tricks. Nake Benihime, Shibari Benihime, Gate, Decoy Body, Aratame.</summary>
sealed class UraharaWandDef : CustomWand
{
    /// <summary>
    /// The constant's string value is what keys both Phrases and SpellAbout and is what each Add
    /// call in Setup receives. Renaming a value in one place but not the others leaves that spell
    /// without a phrase or description entry.
    /// </summary>
    public const string KeyNake    = "URAHARA_NAKE_BENIHIME";
    public const string KeyShibari = "URAHARA_SHIBARI_BENIHIME";
    public const string KeyGate    = "URAHARA_GATE";
    public const string KeyDecoy   = "URAHARA_DECOY_BODY";
    public const string KeyAratame = "URAHARA_ARATAME";

    /// <summary>
    /// Identifier for this wand type; unlike DisplayName it does not depend on config.
    /// </summary>
    public override string Id => "UraharaWand";
    public override string NameKey => "URAHARA_WAND_NAME";
    /// <summary>
    /// Read from the config entry on each access, so a changed setting is picked up the next time
    /// the name is asked for.
    /// </summary>
    public override string DisplayName => Cfg.UraharaWandName.Value;
    /// <summary>
    /// RGB components in the 0 to 1 range, with alpha left at Unity's default of 1.
    /// </summary>
    public override Color Tint => new Color(0.74f, 0.86f, 0.70f);
    public override string Series => "Bleach";

    /// <summary>
    /// Every wand in this file returns null here.
    /// </summary>
    protected override Type KeepSpellType => null;

    /// <summary>
    /// Builds a new dictionary on each call from the current config values, so a phrase edited in
    /// config is picked up the next time this is called. Each key must match a key in SpellAbout
    /// and the key given to the matching spell in Setup.
    /// </summary>
    public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
    {
        { KeyNake,    Cfg.UraharaNakePhrase.Value    },
        { KeyShibari, Cfg.UraharaShibariPhrase.Value },
        { KeyGate,    Cfg.UraharaGatePhrase.Value    },
        { KeyDecoy,   Cfg.UraharaDecoyPhrase.Value   },
        { KeyAratame, Cfg.UraharaAratamePhrase.Value },
    };

    /// <summary>
    /// Fixed English text, not read from config; the keys are the same five constants used in
    /// Phrases.
    /// </summary>
    public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
    {
        { KeyNake,    "A crimson crescent flies from your cane and explodes where it hits." },
        { KeyShibari, "Fling a red net over where you aim: monsters under it are tangled and can't move." },
        { KeyGate,    "Place a gate at your feet, then a second one elsewhere: step into one to come out of the other." },
        { KeyDecoy,   "Leave a fake body behind that monsters go after, while you turn invisible. It blows up when its time is up." },
        { KeyAratame, "Re-form everything near you: players heal, monsters are held in place and simple locked doors open." },
    };

    /// <summary>
    /// Candidate prefab names are listed in order of preference and handed to the shared Soul
    /// Reaper helper along with the catalog.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog) =>
        SoulReaperSetup.PickBase(catalog, "PropWandOfMinorArcanes", "PropWandOfTelekinesis", "PropWandOfBasics");

    /// <summary>
    /// Returns false to abandon the wand when no fallback spell data can be found; otherwise it
    /// adds the five spells to the template and wires them into the voice spell.
    /// </summary>
    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // The wand label is passed along with the catalog so the helper can identify which wand it
        // is resolving data for.
        SpellData fallback = SoulReaperSetup.Fallback(c, "Urahara Wand");
        // Stops before any spell component is added, so a failed lookup leaves the template
        // untouched.
        if (fallback == null) return false;

        // After the charges and recharge values comes a bool that is false for the first four
        // spells and the Aratame secret setting for the last, followed by the game spell names
        // this spell's data is drawn from, in order of preference.
        var nake = SoulReaperSetup.Add<UraharaNakeSpell>(tpl, c, fallback, "Nake Benihime", KeyNake, Cfg.UraharaNakeCharges.Value, Cfg.UraharaNakeRecharge.Value, false,
            "SPELL_FIR_BALLS", "SPELL_TEL_TELE_BLAST");
        var shibari = SoulReaperSetup.Add<UraharaShibariSpell>(tpl, c, fallback, "Shibari Benihime", KeyShibari, Cfg.UraharaShibariCharges.Value, Cfg.UraharaShibariRecharge.Value, false,
            "SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_LOCK");
        var gate = SoulReaperSetup.Add<UraharaGateSpell>(tpl, c, fallback, "Gate", KeyGate, Cfg.UraharaGateCharges.Value, Cfg.UraharaGateRecharge.Value, false,
            "SPELL_ARC_TELE_PORT_ANA", "SPELL_ARC_BLINK");
        var decoy = SoulReaperSetup.Add<UraharaDecoySpell>(tpl, c, fallback, "Decoy Body", KeyDecoy, Cfg.UraharaDecoyCharges.Value, Cfg.UraharaDecoyRecharge.Value, false,
            "SPELL_ILL_DECOY", "SPELL_ILU_POOF");
        // Only this last spell's secret flag comes from config, mirroring how the other wands in
        // this file treat their final spell.
        var aratame = SoulReaperSetup.Add<UraharaAratameSpell>(tpl, c, fallback, "Aratame", KeyAratame, Cfg.UraharaAratameCharges.Value, Cfg.UraharaAratameRecharge.Value, Cfg.UraharaAratameSecret.Value,
            "SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA");

        // The array order matches the order of the Phrases and SpellAbout entries, with the
        // config-flagged secret spell placed last.
        voice.spells = new Spell[] { nake, shibari, gate, decoy, aratame };
        return true;
    }
}

// ============ Uraraka Wand (My Hero Academia) ============
// Meteor Shower: floated rubble rains down on the aimed spot.
// Gravity Release: floats the aimed monster up, then slams it down.
// Zero Gravity: makes a teammate/object weightless for a while.
// Float Away: casts weightlessness on yourself, you drift toward your look.
// No Gravity Zone: floats everything but your team, then crashes it down.

/// <summary>Ochaco Uraraka (My Hero Academia): gravity manipulation.</summary>
sealed class UrarakaWandDef : CustomWand
{
    /// <summary>
    /// These keys tie each Uraraka spell to its phrase, its description and its Add call in Setup.
    /// </summary>
    public const string KeyMeteor  = "URARAKA_METEOR_SHOWER";
    public const string KeyRelease = "URARAKA_GRAVITY_RELEASE";
    public const string KeyZeroG   = "URARAKA_ZERO_GRAVITY";
    public const string KeyFloat   = "URARAKA_FLOAT_AWAY";
    public const string KeyField   = "URARAKA_NO_GRAVITY_ZONE";

    public override string Id => "UrarakaWand";
    public override string NameKey => "URARAKA_WAND_NAME";
    public override string DisplayName => Cfg.UrarakaWandName.Value;
    /// <summary>
    /// A pink tint: full red with reduced green and blue.
    /// </summary>
    public override Color Tint => new Color(1.0f, 0.72f, 0.80f);
    public override string Series => "MyHeroAcademia";

    protected override Type KeepSpellType => null;

    public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
    {
        { KeyMeteor,  Cfg.UrarakaMeteorPhrase.Value   },
        { KeyRelease, Cfg.UrarakaReleasePhrase.Value  },
        { KeyZeroG,   Cfg.UrarakaZeroGPhrase.Value    },
        { KeyFloat,   Cfg.UrarakaFloatPhrase.Value    },
        { KeyField,   Cfg.UrarakaFieldPhrase.Value    },
    };

    public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
    {
        { KeyMeteor,  "Floated rubble rains down on the spot you aim at." },
        { KeyRelease, "The monster you aim at floats up helpless, then crashes down." },
        { KeyZeroG,   "Touch a teammate or object to make it weightless for a while." },
        { KeyFloat,   "Make yourself weightless and drift where you look." },
        { KeyField,   "Everything around you but your team floats, then crashes down." },
    };

    /// <summary>
    /// Prefers the telekinesis wand prefab, then the basics wand, then the elements wand, as the
    /// template.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog) =>
        HeroSetup.PickBase(catalog, "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements");

    /// <summary>
    /// Uses HeroSetup helpers with the same argument shape as SoulReaperSetup: label for the
    /// fallback lookup, then per spell the type, template, catalog, fallback, display name, key,
    /// config charges and recharge, secret flag and preferred game spell names.
    /// </summary>
    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        SpellData fallback = HeroSetup.Fallback(c, "Uraraka Wand");
        // Returning here skips every Add call, so nothing is attached to the template.
        if (fallback == null) return false;

        var meteor  = HeroSetup.Add<UrarakaMeteorSpell>(tpl, c, fallback, "Meteor Shower", KeyMeteor, Cfg.UrarakaMeteorCharges.Value, Cfg.UrarakaMeteorRecharge.Value, false, "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
        var release = HeroSetup.Add<UrarakaReleaseSpell>(tpl, c, fallback, "Gravity Release", KeyRelease, Cfg.UrarakaReleaseCharges.Value, Cfg.UrarakaReleaseRecharge.Value, false, "SPELL_TEL_TELE_LOCK", "SPELL_TEL_TELE_BLAST");
        // Zero Gravity and Float Away draw on the same two game spells but in opposite order of
        // preference.
        var zeroG   = HeroSetup.Add<UrarakaZeroGSpell>(tpl, c, fallback, "Zero Gravity", KeyZeroG, Cfg.UrarakaZeroGCharges.Value, Cfg.UrarakaZeroGRecharge.Value, false, "SPELL_TEL_FLOAT_DOG", "SPELL_BAS_UPDOG");
        var floatsp = HeroSetup.Add<UrarakaFloatSpell>(tpl, c, fallback, "Float Away", KeyFloat, Cfg.UrarakaFloatCharges.Value, Cfg.UrarakaFloatRecharge.Value, false, "SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG");
        // The last spell, No Gravity Zone, takes its secret flag from config; the other four pass
        // false.
        var field   = HeroSetup.Add<UrarakaFieldSpell>(tpl, c, fallback, "No Gravity Zone", KeyField, Cfg.UrarakaFieldCharges.Value, Cfg.UrarakaFieldRecharge.Value, Cfg.UrarakaFieldSecret.Value, "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST");

        // The order here matches the key order in Phrases.
        voice.spells = new Spell[] { meteor, release, zeroG, floatsp, field };
        return true;
    }
}

// ============ Usopp Wand ============
// Explosive Star: slingshot pellet with a lit fuse that flies where you aim and explodes.
// Tabasco Star: a hot pellet; the monster it hits can't move or attack while it burns.
// Smoke Star: a big smoke cloud; monsters lose track of everyone inside it.
// Pop Green: a plant trampoline that throws the player high into the air.
// God Shot: a shot across the whole map at the monster closest to the aim, through walls.

/// <summary>Usopp (One Piece): slingshot stars, Smoke Star, Pop Green and God Shot.</summary>
sealed class UsoppWandDef : CustomWand
{
    /// <summary>
    /// Spell keys for the five Usopp spells, used in Phrases, SpellAbout and Setup.
    /// </summary>
    public const string KeyExplosive = "USOPP_EXPLOSIVE_STAR";
    public const string KeyTabasco   = "USOPP_TABASCO_STAR";
    public const string KeySmoke     = "USOPP_SMOKE_STAR";
    /// <summary>
    /// The constant's string value is what the maps and Setup use, and it stays as written
    /// independently of the constant's name.
    /// </summary>
    public const string KeyTrampoline = "USOPP_TRAMPOLIA";
    public const string KeyGodShot   = "USOPP_GOD_SHOT";

    public override string Id => "UsoppWand";
    public override string NameKey => "USOPP_WAND_NAME";
    public override string DisplayName => Cfg.UsoppWandName.Value;
    public override Color Tint => new Color(0.80f, 0.68f, 0.45f);
    public override string Series => "OnePiece";

    protected override Type KeepSpellType => null;

    public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
    {
        { KeyExplosive, Cfg.UsoppExplosivePhrase.Value  },
        { KeyTabasco,   Cfg.UsoppTabascoPhrase.Value    },
        { KeySmoke,     Cfg.UsoppSmokePhrase.Value      },
        { KeyTrampoline, Cfg.UsoppTrampolinePhrase.Value },
        { KeyGodShot,   Cfg.UsoppGodShotPhrase.Value    },
    };

    public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
    {
        { KeyExplosive, "A slingshot pellet with a lit fuse flies where you aim and explodes." },
        { KeyTabasco,   "A fiery hot pellet: the monster it hits flails about, unable to move or attack, while it burns." },
        { KeySmoke,     "A pellet bursts into a big smoke cloud. Monsters lose track of everyone inside it." },
        { KeyTrampoline, "A springy plant pad sprouts where you aim. Step on it to be thrown high into the air." },
        { KeyGodShot,   "One shot across the whole map at the monster closest to your aim, through any wall." },
    };

    /// <summary>
    /// OnePieceKit.Base picks the template from these prefab names, listed in order of preference.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog) =>
        OnePieceKit.Base(catalog, "PropWandOfBasics", "PropWandOfTelekinesis", "PropWandOfElements");

    /// <summary>
    /// Unlike the Soul Reaper and Hero helpers, OnePieceKit.Add takes the preferred game spell
    /// names as an array before the display name. It then takes an extra SpellData argument before
    /// the trailing secret flag, so arguments copied from another wand must be reordered.
    /// </summary>
    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // The fallback is resolved inline here rather than through a helper, with the illusion
        // poof spell as the last candidate.
        SpellData fallback = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_ILU_POOF");
        // Logs an error and aborts before any spell is added.
        if (fallback == null) { Plugin.Log.LogError("Usopp Wand: couldn't find any of the game's spells to base it on."); return false; }

        // This data goes to Explosive Star and God Shot. Tabasco Star gets its own single-name
        // lookup, which can be null if that spell is missing, and Smoke Star and Pop Green get
        // null.
        SpellData heavy = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
        var sling = OnePieceKit.Add<UsoppExplosiveSpell>(tpl, c, fallback, new[] { "SPELL_TEL_TELE_BLAST", "SPELL_FIR_BALLS" },
            "Explosive Star", KeyExplosive, Cfg.UsoppExplosiveCharges.Value, Cfg.UsoppExplosiveRecharge.Value, heavy, false);
        var tabasco = OnePieceKit.Add<UsoppTabascoSpell>(tpl, c, fallback, new[] { "SPELL_FIR_BALLS", "SPELL_TEL_TELE_BLAST" },
            "Tabasco Star", KeyTabasco, Cfg.UsoppTabascoCharges.Value, Cfg.UsoppTabascoRecharge.Value, c.Data("SPELL_TEL_TELE_BLAST"), false);
        var smoke = OnePieceKit.Add<UsoppSmokeSpell>(tpl, c, fallback, new[] { "SPELL_ILU_POOF", "SPELL_ILU_SCOUT" },
            "Smoke Star", KeySmoke, Cfg.UsoppSmokeCharges.Value, Cfg.UsoppSmokeRecharge.Value, null, false);
        var tramp = OnePieceKit.Add<UsoppTrampolineSpell>(tpl, c, fallback, new[] { "SPELL_BAS_UPDOG", "SPELL_BAS_VENTO" },
            "Pop Green", KeyTrampoline, Cfg.UsoppTrampolineCharges.Value, Cfg.UsoppTrampolineRecharge.Value, null, false);
        // God Shot is the last spell and the only one whose secret flag comes from config.
        var godshot = OnePieceKit.Add<UsoppGodShotSpell>(tpl, c, fallback, new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" },
            "God Shot", KeyGodShot, Cfg.UsoppGodShotCharges.Value, Cfg.UsoppGodShotRecharge.Value, heavy, Cfg.UsoppGodShotSecret.Value);

        // The spell order matches the key order in Phrases and SpellAbout.
        voice.spells = new Spell[] { sling, tabasco, smoke, tramp, godshot };
        return true;
    }
}

// ============ Uryu Wand (Bleach) ============
// Licht Regen: rains light arrows on the aimed spot.
// Seele Schneider: a humming light blade-arrow that pins to what it hits, glows, then explodes.
// Hirenkyaku: steps on a light disc for fast walking that drains no stamina.
// Reishi Sense: nearby monsters show through walls.
// Letzt Stil: light wings that fire arrows at the nearest monster again and again.

/// <summary>Uryu Ishida (Bleach): Reishi/Quincy Licht weave.</summary>
sealed class UryuWandDef : CustomWand
{
    /// <summary>
    /// KeyRegen here names Licht Regen, the arrow rain, and is a separate constant from
    /// UlquiorraWandDef.KeyRegen because each lives in its own class.
    /// </summary>
    public const string KeyRegen    = "URYU_LICHT_REGEN";
    public const string KeySeele    = "URYU_SEELE_SCHNEIDER";
    public const string KeyHiren    = "URYU_HIRENKYAKU";
    public const string KeySense    = "URYU_REISHI_SENSE";
    public const string KeyLetzt    = "URYU_LETZT_STIL";

    public override string Id => "UryuWand";
    public override string NameKey => "URYU_WAND_NAME";
    public override string DisplayName => Cfg.UryuWandName.Value;
    public override Color Tint => new Color(0.78f, 0.88f, 1.00f);
    public override string Series => "Bleach";

    protected override Type KeepSpellType => null;

    public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
    {
        { KeyRegen, Cfg.UryuRegenPhrase.Value   },
        { KeySeele, Cfg.UryuSeelePhrase.Value   },
        { KeyHiren, Cfg.UryuHirenPhrase.Value   },
        { KeySense, Cfg.UryuSensePhrase.Value   },
        { KeyLetzt, Cfg.UryuLetztPhrase.Value   },
    };

    public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
    {
        { KeyRegen, "A rain of light arrows falls on the spot you aim at." },
        { KeySeele, "A humming blade-arrow pins to whatever it hits, glows, then explodes." },
        { KeyHiren, "A disc of light under your feet: glide at high speed, stamina never runs out." },
        { KeySense, "Feel the spirit particles around you: every monster nearby shows through walls." },
        { KeyLetzt, "Wings of light: a volley of arrows flies at the nearest monster again and again." },
    };

    /// <summary>
    /// OrihimeKit.PickBase takes its candidate prefab names as an array, with the blessed wand
    /// first.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog) =>
        OrihimeKit.PickBase(catalog, new[] { "PropWandOfBlessed", "PropWandOfBasics", "PropWandOfElements" });

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // The fallback candidates start with the light spell so the Quincy spells fall back to
        // that data when it exists.
        SpellData fb = c.Data("SPELL_ARC_LUX_ANA", "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_BLS_AEGIS");
        if (fb == null) { Plugin.Log.LogError("Uryu Wand: couldn't find any of the game's spells to base it on."); return false; }
        // Extra data passed to Licht Regen and Letzt Stil; heavy goes to Seele Schneider, and the
        // other two spells get null.
        SpellData unbound = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
        SpellData heavy = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");

        // OrihimeKit.AddSpell receives already-resolved spell data, so the fallback is applied
        // here with ?? fb instead of inside the helper. Its last argument is the extra data chosen
        // above.
        var regen  = OrihimeKit.AddSpell<UryuRegenSpell>(tpl, c.Data("SPELL_ARC_LUX_ANA", "SPELL_BAS_VENTO") ?? fb, "Licht Regen", KeyRegen, Cfg.UryuRegenCharges.Value, Cfg.UryuRegenRecharge.Value, unbound);
        var seele  = OrihimeKit.AddSpell<UryuSeeleSpell>(tpl, c.Data("SPELL_ARC_LUX_ANA", "SPELL_TEL_TELE_BLAST") ?? fb, "Seele Schneider", KeySeele, Cfg.UryuSeeleCharges.Value, Cfg.UryuSeeleRecharge.Value, heavy);
        var hiren  = OrihimeKit.AddSpell<UryuHirenSpell>(tpl, c.Data("SPELL_ARC_BLINK", "SPELL_BAS_UPDOG") ?? fb, "Hirenkyaku", KeyHiren, Cfg.UryuHirenCharges.Value, Cfg.UryuHirenRecharge.Value, null);
        var sense  = OrihimeKit.AddSpell<UryuSenseSpell>(tpl, c.Data("SPELL_ARC_ASTRAL_EYES", "SPELL_ILU_SCOUT") ?? fb, "Reishi Sense", KeySense, Cfg.UryuSenseCharges.Value, Cfg.UryuSenseRecharge.Value, null);
        var letzt  = OrihimeKit.AddSpell<UryuLetztSpell>(tpl, c.Data("SPELL_BLS_AEGIS", "SPELL_ARC_LUX_ANA") ?? fb, "Letzt Stil", KeyLetzt, Cfg.UryuLetztCharges.Value, Cfg.UryuLetztRecharge.Value, unbound);
        // AddSpell has no secret parameter, so the flag is set on the returned spell after it is
        // created.
        letzt.isSecret = Cfg.UryuLetztSecret.Value;

        // The array order matches the key order in Phrases.
        voice.spells = new Spell[] { regen, seele, hiren, sense, letzt };
        return true;
    }
}

// ============ Vanessa Wand (Black Clover) ============
// String Cut: fan of razor threads.
// Thread Bind: threads bind the aimed monster.
// Thread Pull: yank a teammate next to you.
// Thread Bridge: a walkway of woven threads.
// Red Thread of Fate: for a while, the next hit that would have downed anyone on the team misses.

/// <summary>Vanessa (Black Clover): thread magic.</summary>
sealed class VanessaWandDef : CustomWand
{
    /// <summary>
    /// Spell keys for the five Vanessa spells, shared by Phrases, SpellAbout and Setup.
    /// </summary>
    public const string KeyCut    = "VANESSA_STRING_CUT";
    public const string KeyBind   = "VANESSA_THREAD_BIND";
    public const string KeyPull   = "VANESSA_THREAD_PULL";
    public const string KeyBridge = "VANESSA_THREAD_BRIDGE";
    public const string KeyFate   = "VANESSA_RED_THREAD_OF_FATE";

    public override string Id => "VanessaWand";
    public override string NameKey => "VANESSA_WAND_NAME";
    public override string DisplayName => Cfg.VanessaWandName.Value;
    public override Color Tint => new Color(1.00f, 0.70f, 0.82f);
    public override string Series => "BlackClover";

    protected override Type KeepSpellType => null;

    public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
    {
        { KeyCut,    Cfg.VanessaCutPhrase.Value    },
        { KeyBind,   Cfg.VanessaBindPhrase.Value   },
        { KeyPull,   Cfg.VanessaPullPhrase.Value   },
        { KeyBridge, Cfg.VanessaBridgePhrase.Value },
        { KeyFate,   Cfg.VanessaFatePhrase.Value   },
    };

    public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
    {
        { KeyCut,    "A fan of razor threads slices everything along each one." },
        { KeyBind,   "Threads wind round the monster you aim at: it can't move or attack for a while." },
        { KeyPull,   "Yank the teammate you aim at across the room to land right beside you." },
        { KeyBridge, "A walkway of woven threads stretches out from your feet: walk across gaps and up to ledges." },
        { KeyFate,   "For a while, the next hit that would have downed anyone on your team misses instead." },
    };

    /// <summary>
    /// Tries each candidate prefab in order and accepts the first one that exists, has a
    /// NetworkPuppetWandProp and whose prop spell is a VoiceSpell. Prefabs that are missing, lack
    /// the component or carry another spell type are skipped.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog)
    {
        foreach (string cand in new[] { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" })
        {
            GameObject tpl = catalog.PrefabNamed(cand);
            if (tpl != null)
            {
                NetworkPuppetWandProp proto = tpl.GetComponent<NetworkPuppetWandProp>();
                if (proto != null && proto.Spell is VoiceSpell) return tpl;
            }
        }
        // Reached only when none of the three candidates qualifies.
        return catalog.WandWith<PushSpell>(null);
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // Three fallback candidates, ending with the blessed aegis spell.
        SpellData fb = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_BLS_AEGIS");
        if (fb == null) { Plugin.Log.LogError("Vanessa Wand: couldn't find any of the game's spells to base it on."); return false; }

        // NoelleKit.Add uses the same argument order as the Soul Reaper and Hero helpers: the
        // secret flag comes before the preferred game spell names.
        var cut    = NoelleKit.Add<VanessaCutSpell>(tpl, c, fb, "String Cut", KeyCut, Cfg.VanessaCutCharges.Value, Cfg.VanessaCutRecharge.Value, false, "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
        var bind   = NoelleKit.Add<VanessaBindSpell>(tpl, c, fb, "Thread Bind", KeyBind, Cfg.VanessaBindCharges.Value, Cfg.VanessaBindRecharge.Value, false, "SPELL_TEL_TELE_LOCK", "SPELL_ICE_LOCK_FROST");
        var pull   = NoelleKit.Add<VanessaPullSpell>(tpl, c, fb, "Thread Pull", KeyPull, Cfg.VanessaPullCharges.Value, Cfg.VanessaPullRecharge.Value, false, "SPELL_ARC_GRAB_ANA", "SPELL_ARC_SWAP");
        var bridge = NoelleKit.Add<VanessaBridgeSpell>(tpl, c, fb, "Thread Bridge", KeyBridge, Cfg.VanessaBridgeCharges.Value, Cfg.VanessaBridgeRecharge.Value, false, "SPELL_BAS_UPDOG", "SPELL_BLS_AEGIS");
        // Red Thread of Fate is the last spell and the only one whose secret flag is read from
        // config.
        var fate   = NoelleKit.Add<VanessaFateSpell>(tpl, c, fb, "Red Thread of Fate", KeyFate, Cfg.VanessaFateCharges.Value, Cfg.VanessaFateRecharge.Value, Cfg.VanessaFateSecret.Value, "SPELL_BLS_AEGIS", "SPELL_BLS_MERCI");

        // The order matches the key order in Phrases and SpellAbout.
        voice.spells = new Spell[] { cut, bind, pull, bridge, fate };
        return true;
    }
}
