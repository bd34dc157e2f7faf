/*
 * Builds a four-spell wand. Three spells follow one pattern: add a component, clone preferred
 * spell data (falling back to the tele data) with a name, key, charges and recharge, strip the
 * visuals, and store the result on the component and in SpellDataStore by type. The fourth, the
 * army spell, also needs a LineRenderer on the template and a clamped duration. It is built inside
 * a try block, so a failure there leaves a three-spell wand instead of none. Setup returns false
 * only when no donor spell data is found at all.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// =====================================================================
// Zetsu Wand  -  Hunter x Hunter's Zetsu: move unseen, reveal everything.
//
//   "Mayfly"            sink into the floor and drift, untouchable
//   "Spore Technique"   spores on everything: see through walls, take damage
//   "Mimicry"           look like a monster until the effect wears off
//   "White Zetsu Army"  figures across the map show everyone monsters, breakables and the exit
// =====================================================================

internal sealed class ZetsuWandDef : CustomWand
{
    public const string KeyMayfly  = "ZETSU_MAYFLY";
    public const string KeySpore   = "ZETSU_SPORE_TECHNIQUE";
    public const string KeyMimicry = "ZETSU_MIMICRY";
    public const string KeyArmy    = "ZETSU_WHITE_ARMY";

    public override string Id          => "ZetsuWand";
    public override string NameKey     => "ZETSU_WAND_NAME";
    public override string DisplayName => Cfg.ZetsuWandName.Value;
    public override Color  Tint        => new(0.55f, 0.78f, 0.45f);

    public override Dictionary<string, string> Phrases() => new()
    {
        { KeyMayfly,  Cfg.ZetsuMayflyPhrase.Value },
        { KeySpore,   Cfg.ZetsuSporePhrase.Value },
        { KeyMimicry, Cfg.ZetsuMimicryPhrase.Value },
        { KeyArmy,    Cfg.ZetsuArmyPhrase.Value },
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        { KeyMayfly,  "Sink into the floor and move unseen and untouchable for a few seconds. Say it again to come back up." },
        { KeySpore,   "Spores latch onto every monster near you: everyone sees them through walls, and they slowly lose health." },
        { KeyMimicry, "Take the shape of a monster: monsters ignore you until you attack or it wears off." },
        { KeyArmy,    "Pale figures pop up all over the map and show everyone every monster, every breakable object and the way out." },
    };

    // Uncapped by design.
    protected override Type? KeepSpellType => null;

    /// <summary>
    /// Tries each preferred prefab in turn and returns the first whose NetworkPuppetWandProp holds
    /// a VoiceSpell. Otherwise it returns the catalog's PushSpell wand, which may be null.
    /// </summary>
    protected override GameObject? PickBase(Catalog catalog)
    {
        // Illusions suits Zetsu for Mimicry; Astral works too.
        string[] prefereds = { "PropWandOfIllusions", "PropWandOfAstral", "PropWandOfBasics" };
        foreach (string name in prefereds)
        {
            var tpl = catalog.PrefabNamed(name);
            if (tpl == null) continue;
            var script = tpl.GetComponent<NetworkPuppetWandProp>();
            if (script != null && script.Spell is VoiceSpell) return tpl;
        }
        return catalog.WandWith<PushSpell>();
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // If this lookup finds nothing, Setup returns before touching the template.
        SpellData? donor = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_ARC_SWAP");
        if (donor == null)
        {
            Plugin.Log.LogError("Zetsu Wand: couldn't find any of the game's spells to base it on.");
            return false;
        }

        // The teleport blast is the most Zetsu-like visual (a burst that then fades).
        SpellData tele = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? donor;

        // Each of the next three blocks clones its preferred data, strips visuals, and stores the
        // same stripped object on the component and under the component's type.
        var mayfly = tpl.AddComponent<ZetsuMayflySpell>();
        SpellData md = SpellDataStore.Clone(c.Data("SPELL_ILU_POOF", "SPELL_BAS_UPDOG") ?? tele,
            "Mayfly", KeyMayfly, Cfg.ZetsuMayflyCharges.Value, Cfg.ZetsuMayflyRecharge.Value);
        SpellData mv = SpellDataStore.StripVisuals(md);
        mayfly.spellData = mv;
        SpellDataStore.Set(typeof(ZetsuMayflySpell), mv);

        var spore = tpl.AddComponent<ZetsuSporeSpell>();
        SpellData sd = SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO") ?? tele,
            "Spore Technique", KeySpore, Cfg.ZetsuSporeCharges.Value, Cfg.ZetsuSporeRecharge.Value);
        SpellData sv = SpellDataStore.StripVisuals(sd);
        spore.spellData = sv;
        SpellDataStore.Set(typeof(ZetsuSporeSpell), sv);

        var mimicry = tpl.AddComponent<ZetsuMimicrySpell>();
        SpellData mid = SpellDataStore.Clone(c.Data("SPELL_ILU_POOF", "SPELL_ARC_SWAP") ?? tele,
            "Mimicry", KeyMimicry, Cfg.ZetsuMimicryCharges.Value, Cfg.ZetsuMimicryRecharge.Value);
        SpellData miv = SpellDataStore.StripVisuals(mid);
        mimicry.spellData = miv;
        SpellDataStore.Set(typeof(ZetsuMimicrySpell), miv);

        // A list is used because the army spell is added only if its setup below completes without
        // throwing.
        var list = new List<Spell> { mayfly, spore, mimicry };

        // White Zetsu Army uses the wand's own (empty) line renderer.
        try
        {
            // This check runs before the next line, so the warning appears only when an existing
            // renderer will be reused.
            if (tpl.GetComponent<LineRenderer>() != null)
                Plugin.Log.LogWarning("Zetsu Wand: the base wand already has a line renderer; White Zetsu Army will share it.");
            // Reuses the template's renderer if it has one, or adds a new one. In either case the
            // renderer starts disabled with no points.
            LineRenderer lr = tpl.GetComponent<LineRenderer>() ?? tpl.AddComponent<LineRenderer>();
            lr.enabled = false;
            lr.positionCount = 0;

            var army = tpl.AddComponent<ZetsuArmySpell>();
            army.lineRenderer = lr;
            // Clamped to the range 5 to 600. For example, a config value of 2 becomes 5, and 900
            // becomes 600.
            army.lineDuration = Mathf.Clamp(Cfg.ZetsuArmyDuration.Value, 5f, 600f);

            // Uses GameParts.GuidanceDonor's data when that donor exists and its data isn't null,
            // then the catalog's lux spell, then tele. Since tele is non-null, the chain always
            // yields data.
            SpellData? donorData = (GameParts.GuidanceDonor != null ? GameParts.GuidanceDonor.SpellData : null)
                ?? c.Data("SPELL_ARC_LUX_ANA") ?? tele;
            SpellData ad = SpellDataStore.Clone(donorData, "White Zetsu Army", KeyArmy,
                Cfg.ZetsuArmyCharges.Value, Cfg.ZetsuArmyRecharge.Value);
            SpellData av = SpellDataStore.StripVisuals(ad);
            army.spellData = av;
            SpellDataStore.Set(typeof(ZetsuArmySpell), av);
            list.Add(army);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Zetsu Wand: White Zetsu Army couldn't be set up: " + e);
        }

        // The array holds three or four spells, depending on whether the army setup finished.
        voice.spells = list.ToArray();
        return true;
    }
}
