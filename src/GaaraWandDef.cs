/*
 * Defines a four-trick voice wand whose keys link each trick's configured phrase, its description
 * and its spell component. PickBase takes the first of two wand prefabs whose puppet prop holds a
 * VoiceSpell. Setup builds each trick inline: it adds the component, clones a donor's data or the
 * fallback, strips visuals and may swap in a shared impact sound. It then gives the data to the
 * component, registers it by spell type and lists all four on the voice spell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// Gaara's sand release — encase with Sand Coffin, never take a hit with Shield of Sand, ride a Sand Cloud, or bury the lobby in a Sand Tsunami.
internal sealed class GaaraWandDef : CustomWand
{
    /// <summary>
    /// Unlike the other wands in this document, this one does not override Series.
    /// </summary>
    public override string Id => "GaaraWand";
    public override string NameKey => "GAARA_WAND_NAME";
    public override string DisplayName => Cfg.GaaraWandName.Value;
    public override Color Tint => new(0.9f, 0.75f, 0.45f, 1f);

    /// <summary>
    /// Four keys, each used in Phrases, SpellAbout and Setup.
    /// </summary>
    public const string KeyCoffin = "GAARA_SAND_COFFIN";
    public const string KeyShield = "GAARA_SHIELD_OF_SAND";
    public const string KeyCloud  = "GAARA_SAND_CLOUD";
    public const string KeyTsunami = "GAARA_SAND_TSUNAMI";

    protected override Type KeepSpellType => null;     // merge onto a clean slate — no garbage from the base wand

    public override Dictionary<string, string> Phrases() => new()
    {
        { KeyCoffin, Cfg.SandCoffinPhrase.Value  },
        { KeyShield, Cfg.SandShieldPhrase.Value  },
        { KeyCloud,  Cfg.SandCloudPhrase.Value   },
        { KeyTsunami,Cfg.SandTsunamiPhrase.Value },
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        { KeyCoffin, "Sand wraps the monster or object you aim at, holds it and crushes it." },
        { KeyShield, "Sand blocks every monster that comes near you and throws it back. Nothing can hurt you meanwhile." },
        { KeyCloud,  "Ride a floating cloud of sand and fly where you steer it." },
        { KeyTsunami, "A huge wave of sand rolls forward and buries everything in its path." },
    };

    protected override GameObject PickBase(Catalog catalog)
    {
        // Returns the first of the two prefabs that exists and carries a VoiceSpell on its
        // NetworkPuppetWandProp. If neither qualifies, the catalog lookup below is used.
        foreach (var m in new[] { "PropWandOfBasics", "PropWandOfElements" })
        { var go = catalog.PrefabNamed(m); if (go == null) continue; var pup = go.GetComponent<NetworkPuppetWandProp>(); if (pup != null && pup.Spell is VoiceSpell) return go; }
        return catalog.WandWith<PushSpell>(null);
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // Used whenever a trick's own donors are not found. A null result logs an error and stops
        // Setup before any component is added.
        var fallback = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE");
        if (fallback == null) { Plugin.Log.LogError("Gaara Wand: couldn't find any of the game's spells to base it on."); return false; }
        // The thump lookup is optional: a null result is not a failure, and each use below checks
        // for it first.
        var thump = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

        var coffin = tpl.AddComponent<GaaraSandCoffinSpell>();
        // If neither lock donor is found, ?? falls back to the shared fallback. The clone receives
        // title, key, charges, recharge and 1f, and is then passed through StripVisuals.
        var cData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ICE_LOCK_FROST") ?? fallback, "Sand Coffin", KeyCoffin, Cfg.SandCoffinCharges.Value, Cfg.SandCoffinRecharge.Value, 1f));
        // This replaces the clone's impact event whenever thump has a non-null one, even if the
        // clone already had its own. Garchomp's Add only fills an empty one.
        if (thump != null && !thump.impactEvent.IsNull) cData.impactEvent = thump.impactEvent;   // a thud as it hardens
        // Both steps are needed: the component gets its data directly, and SpellDataStore.Set
        // records the same data under the spell's type.
        coffin.spellData = cData; SpellDataStore.Set(typeof(GaaraSandCoffinSpell), cData);

        var shield = tpl.AddComponent<GaaraSandShieldSpell>();
        var sData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_BAS_TEMPEST") ?? fallback, "Shield of Sand", KeyShield, Cfg.SandShieldCharges.Value, Cfg.SandShieldRecharge.Value, 1f));
        if (thump != null && !thump.impactEvent.IsNull) sData.impactEvent = thump.impactEvent;     // and a thud as a monster bounces off it
        shield.spellData = sData; SpellDataStore.Set(typeof(GaaraSandShieldSpell), sData);

        var cloud = tpl.AddComponent<GaaraSandCloudSpell>();
        // Sand Cloud is the one trick here that gets no thump impact.
        var cldData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG") ?? fallback, "Sand Cloud", KeyCloud, Cfg.SandCloudCharges.Value, Cfg.SandCloudRecharge.Value, 1f));
        cloud.spellData = cldData; SpellDataStore.Set(typeof(GaaraSandCloudSpell), cldData);

        var tsu = tpl.AddComponent<GaaraSandTsunamiSpell>();
        var tsuData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO") ?? fallback, "Sand Tsunami", KeyTsunami, Cfg.SandTsunamiCharges.Value, Cfg.SandTsunamiRecharge.Value, 1f));
        if (thump != null && !thump.impactEvent.IsNull) tsuData.impactEvent = thump.impactEvent;   // a thud as it forms
        tsu.spellData = tsuData; SpellDataStore.Set(typeof(GaaraSandTsunamiSpell), tsuData);

        // The four components go onto the voice spell in this order.
        voice.spells = new Spell[] { coffin, shield, cloud, tsu };
        return true;
    }
}
