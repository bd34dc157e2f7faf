/*
 * Defines a five-trick voice wand whose keys link each trick's configured phrase, its description
 * and its spell component. PickBase takes the first of three wand prefabs carrying a VoiceSpell. A
 * private Add helper clones a donor spell's data, or the fallback, strips visuals, fills a missing
 * impact sound from a shared thump donor and registers the result by type. Setup resolves the
 * fallback and thump once, builds the five tricks, sets the Fissure's secret flag and lists them
 * on the voice spell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// Garchomp (Pokémon) — earthquake, rock slide, dig, sandstorm, and fissure.
internal sealed class GarchompWandDef : CustomWand
{
    public override string Id => "GarchompWand";
    public override string NameKey => "GARCHOMP_WAND_NAME";
    /// <summary>
    /// Read from config on each access.
    /// </summary>
    public override string DisplayName => Cfg.GarchompWandName.Value;
    public override Color Tint => new(0.48f, 0.56f, 0.9f, 1f);
    public override string Series => "Pokemon";

    /// <summary>
    /// Each key must match across Phrases, SpellAbout and Setup.
    /// </summary>
    public const string KeyQuake  = "GARCHOMP_EARTHQUAKE";
    public const string KeySlide  = "GARCHOMP_ROCK_SLIDE";
    public const string KeyDig    = "GARCHOMP_DIG";
    public const string KeySand   = "GARCHOMP_SANDSTORM";
    public const string KeyFissure = "GARCHOMP_FISSURE";

    protected override Type KeepSpellType => null;     // merge onto a clean slate

    public override Dictionary<string, string> Phrases() => new()
    {
        { KeyQuake, Cfg.GarchompQuakePhrase.Value  },
        { KeySlide, Cfg.GarchompSlidePhrase.Value  },
        { KeyDig,   Cfg.GarchompDigPhrase.Value    },
        { KeySand,  Cfg.GarchompSandPhrase.Value   },
        { KeyFissure, Cfg.GarchompFissurePhrase.Value },
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        { KeyQuake, "The ground shakes around you, hurting and stunning everything near. Never you." },
        { KeySlide, "Boulders crash down ahead of you." },
        { KeyDig,   "Burrow underground: you move unseen and can't be hurt, then pop up and hit everything around you. Say it again to pop up early." },
        { KeySand,  "A sandstorm blows where you stand: monsters inside stumble blind, and your team inside is hidden from them." },
        { KeyFissure, "The floor splits open under the monster you aim at and swallows it." },
    };

    protected override GameObject PickBase(Catalog catalog)
    {
        // Checks the names in order and returns the first prefab that exists and whose
        // NetworkPuppetWandProp holds a VoiceSpell. The catalog lookup below runs only if none
        // does.
        foreach (var m in new[] { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" })
        { var go = catalog.PrefabNamed(m); if (go == null) continue; var pup = go.GetComponent<NetworkPuppetWandProp>(); if (pup != null && pup.Spell is VoiceSpell) return go; }
        return catalog.WandWith<PushSpell>(null);
    }

    /// Clone a donor spell without its visuals, retitle it, give it the thump impact if it has none, and register it.
    private static T Add<T>(GameObject tpl, Catalog c, SpellData fallback, SpellData thump, string title, string key, int charges, float recharge, params string[] donors) where T : Spell
    {
        var spell = tpl.AddComponent<T>();
        // The donor names go to c.Data as one array. When none is found, the shared fallback is
        // cloned instead, and the copy gets title, key, charges, recharge and 1f before its
        // visuals are stripped.
        SpellData d = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(donors) ?? fallback, title, key, charges, recharge, 1f));
        // Only fills an empty impact event, so a clone that already has one keeps it. If thump is
        // null, or its own event is null, the clone is left unchanged.
        if (thump != null && !thump.impactEvent.IsNull && d.impactEvent.IsNull) d.impactEvent = thump.impactEvent;
        spell.spellData = d;
        // Registers the data under the spell type as well as on the component.
        SpellDataStore.Set(typeof(T), d);
        return spell;
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // Resolved once and reused by every Add call. A null result logs an error and returns
        // false before any component is added.
        var f = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
        if (f == null) { Plugin.Log.LogError("Garchomp Wand: couldn't find any of the game's spells to base it on."); return false; }
        // The thump lookup may be null; Add checks for that, so its absence does not stop Setup.
        var thump = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

        // The trailing strings fill Add's params array of donor names, tried through c.Data before
        // the fallback.
        var quake = Add<GarchompQuakeSpell>(tpl, c, f, thump, "Earthquake", KeyQuake, Cfg.GarchompQuakeCharges.Value, Cfg.GarchompQuakeRecharge.Value,
                                            "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
        var slide = Add<GarchompSlideSpell>(tpl, c, f, thump, "Rock Slide", KeySlide, Cfg.GarchompSlideCharges.Value, Cfg.GarchompSlideRecharge.Value,
                                            "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
        var dig   = Add<GarchompDigSpell>  (tpl, c, f, thump, "Dig",        KeyDig,   Cfg.GarchompDigCharges.Value,   Cfg.GarchompDigRecharge.Value,
                                            "SPELL_ILU_POOF", "SPELL_ARC_BLINK");
        var sand  = Add<GarchompSandSpell> (tpl, c, f, thump, "Sandstorm",  KeySand,  Cfg.GarchompSandCharges.Value,  Cfg.GarchompSandRecharge.Value,
                                            "SPELL_ILU_SCOUT", "SPELL_BAS_TEMPEST");
        var fissure= Add<GarchompFissureSpell>(tpl, c, f, thump, "Fissure",KeyFissure, Cfg.GarchompFissureCharges.Value, Cfg.GarchompFissureRecharge.Value,
                                               "SPELL_TEL_TELE_LOCK", "SPELL_TEL_TELE_BLAST");
        // Add has no secret parameter, so the Fissure's flag is set on the returned spell
        // afterwards.
        fissure.isSecret = Cfg.GarchompFissureSecret.Value;

        // The voice spell holds the tricks in this order, using the components Add created.
        voice.spells = new Spell[] { quake, slide, dig, sand, fissure };
        return true;
    }
}
