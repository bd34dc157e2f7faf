using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// SaiWandDef — the Sai Wand: four ink spells.
///   1. Super Beasts - ink lions charge at monsters and splash on what they hit.
///   2. Ink Snakes - snakes wrap around the monster you aim at and hold it.
///   3. Ink Mice - mice scatter, show the monsters they touch through walls
///      and leave a trail to the exit.
///   4. Ink Bird - paint a giant ink bird to ride through the air.
/// </summary>
internal sealed class SaiWandDef : CustomWand
{
    //  === identity
    public const string KeyLions = "SAI_SUPER_BEASTS";
    public const string KeySnakes = "SAI_INK_SNAKES";
    public const string KeyMice = "SAI_INK_MICE";
    public const string KeyBird = "SAI_INK_BIRD";

    public override string Id => "SaiWand";
    public override string NameKey => "SAI_WAND_NAME";
    public override string DisplayName => Cfg.SaiWandName.Value;
    public override Color Tint => new Color(0.22f, 0.22f, 0.28f, 1f);
    protected override Type KeepSpellType => null;

    public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
    {
        { KeyLions, Cfg.SaiLionsPhrase.Value },
        { KeySnakes, Cfg.SaiSnakesPhrase.Value },
        { KeyMice, Cfg.SaiMicePhrase.Value },
        { KeyBird, Cfg.SaiBirdPhrase.Value },
    };

    public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
    {
        { KeyLions, "Ink lions leap off your scroll, charge at monsters and splash on whatever they hit." },
        { KeySnakes, "Ink snakes slither to the monster you aim at and wrap around it, holding it in place." },
        { KeyMice, "Ink mice scatter everywhere: monsters they touch show through walls, and a trail leads to the exit." },
        { KeyBird, "Paint a giant ink bird and ride it through the air." },
    };

    //  === base it on the first of these wands that has a voice spell,
    //  else on the wand with the push spell
    protected override GameObject PickBase(Catalog catalog)
    {
        string[] order = { "PropWandOfIllusions", "PropWandOfMinorArcanes", "PropWandOfBasics" };
        // Candidates that are missing, or whose spell is not a voice spell, are skipped. The first
        // match wins.
        for (int i = 0; i < order.Length; i++)
        {
            GameObject p = catalog.PrefabNamed(order[i]);
            if (p == null) continue;
            NetworkPuppetWandProp w = p.GetComponent<NetworkPuppetWandProp>();
            if (w != null && w.Spell is VoiceSpell) return p;
        }
        // Reached only when no candidate qualifies.
        return catalog.WandWith<PushSpell>(null);
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        SpellData src = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
        if (src == null) { Plugin.Log.LogError("Sai Wand: couldn't find any of the game's spells to base it on."); return false; }

        // impact sound borrowed for the beasts
        SpellData loud = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

        // === SUPER BEASTS
        SaiLionsSpell lions = tpl.AddComponent<SaiLionsSpell>();
        SpellData lionsData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_ILU_ECHO_ME", "SPELL_TEL_TELE_BLAST") ?? src, "Super Beasts Imitating Drawing", KeyLions,
            Cfg.SaiLionsCharges.Value, Cfg.SaiLionsRecharge.Value, 1f));
        // The impact sound is copied only when the donor spell was found and has an event set.
        // Otherwise the lions keep whatever the clone has.
        if (loud != null && !loud.impactEvent.IsNull) lionsData.impactEvent = loud.impactEvent;
        lions.spellData = lionsData;
        // The data is stored under the spell's type as well as on the component, so each spell
        // class has exactly one entry.
        SpellDataStore.Set(typeof(SaiLionsSpell), lionsData);

        // === INK SNAKES
        SaiSnakesSpell snakes = tpl.AddComponent<SaiSnakesSpell>();
        SpellData snakesData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ARC_GRAB_ANA") ?? src, "Ink Snakes", KeySnakes,
            Cfg.SaiSnakesCharges.Value, Cfg.SaiSnakesRecharge.Value, 1f));
        snakes.spellData = snakesData;
        SpellDataStore.Set(typeof(SaiSnakesSpell), snakesData);

        List<Spell> spells = new List<Spell>();
        spells.AddRange(new Spell[] { lions, snakes });

        // === INK MICE - draws its trail with a line renderer on the wand;
        // if setting it up fails the wand goes on without it
        try
        {
            LineRenderer route1 = tpl.GetComponent<LineRenderer>() ?? tpl.AddComponent<LineRenderer>();
            // The trail starts hidden with no points, so nothing is drawn until the spell draws
            // its route.
            route1.enabled = false; route1.positionCount = 0;
            SaiMiceSpell mice = tpl.AddComponent<SaiMiceSpell>();
            mice.lineRenderer = route1;
            // Out-of-range config values are clamped, for example 2 becomes 5 and 1000 becomes
            // 600.
            mice.lineDuration = Mathf.Clamp(Cfg.SaiMiceRouteSeconds.Value, 5f, 600f);
            // Ink Mice prefers the guidance donor's data, then the scout or light spell, and
            // finally src. Since src was checked for null above, Clone always gets some data.
            SpellData miceSrc = GameParts.GuidanceDonor != null ? GameParts.GuidanceDonor.SpellData : null;
            if (miceSrc == null) miceSrc = c.Data("SPELL_ILU_SCOUT", "SPELL_ARC_LUX_ANA") ?? src;
            SpellData miceData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                miceSrc, "Ink Mice", KeyMice,
                Cfg.SaiMiceCharges.Value, Cfg.SaiMiceRecharge.Value, 1f));
            mice.spellData = miceData;
            SpellDataStore.Set(typeof(SaiMiceSpell), miceData);
            spells.Add(mice);
        }
        catch (Exception ex) { Plugin.Log.LogError("Sai Wand: Ink Mice couldn't be set up: " + ex); }

        // === INK BIRD
        SaiBirdSpell bird = tpl.AddComponent<SaiBirdSpell>();
        SpellData birdData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG") ?? src, "Ink Bird", KeyBird,
            Cfg.SaiBirdCharges.Value, Cfg.SaiBirdRecharge.Value, 1f));
        bird.spellData = birdData;
        SpellDataStore.Set(typeof(SaiBirdSpell), birdData);
        spells.Add(bird);

        voice.spells = spells.ToArray();
        return true;
    }
}
