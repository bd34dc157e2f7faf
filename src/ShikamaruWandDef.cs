/*
 * Builds a four-spell shadow wand. PickBase walks a short prefab list and falls back to a wand
 * found by spell type. For each spell, Setup adds a component to the template, then clones and
 * strips a source spell data with the spell's name, key, charges and recharge. It may also borrow
 * impact or custom events from other catalog spells, and it registers the data under the spell's
 * type in SpellDataStore. The voice spell list is set last, once all four components exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/* Shikamaru Nara's shadow weapon.
   Possession runs a shadow to a monster, which then freezes and copies your moves. The rest are
   the other shadow techniques: a neck grip, a sewing pin on up to three monsters, and the mass possession. */

internal sealed class ShikamaruWandDef : CustomWand
{
    /// <summary>
    /// These keys tie each spell's phrase and description to the key given to its cloned spell
    /// data.
    /// </summary>
    public const string KeyPossession = "SHIKAMARU_SHADOW_POSSESSION";
    public const string KeyNeckBind = "SHIKAMARU_SHADOW_NECK_BIND";
    public const string KeySewing = "SHIKAMARU_SHADOW_SEWING";
    public const string KeyMass = "SHIKAMARU_MASS_SHADOW_POSSESSION";

    public override string Id => "ShikamaruWand";
    public override string NameKey => "SHIKAMARU_WAND_NAME";
    public override string DisplayName => Cfg.ShikamaruWandName.Value;
    public override Color Tint => new(0.32f, 0.30f, 0.36f, 1f);
    protected override Type KeepSpellType => null;

    public override Dictionary<string, string> Phrases() => new()
    {
        [KeyPossession] = Cfg.ShikamaruPossessionPhrase.Value,
        [KeyNeckBind] = Cfg.ShikamaruNeckBindPhrase.Value,
        [KeySewing] = Cfg.ShikamaruSewingPhrase.Value,
        [KeyMass] = Cfg.ShikamaruMassPhrase.Value,
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        [KeyPossession] = "Your shadow races across the floor to a monster; once it connects, the monster freezes and copies your every move.",
        [KeyNeckBind] = "Shadow hands crawl up a monster and squeeze, hurting it for as long as they hold.",
        [KeySewing] = "Thin shadow tendrils shoot out and pin up to three nearby monsters in place.",
        [KeyMass] = "Shadows flood a huge circle around you and drag the monsters in it down into the darkness.",
    };

    protected override GameObject PickBase(Catalog catalog)
    {
        // the base prefab has to be one of the game's puppet wands that carries a voice spell
        string[] candidates = ["PropWandOfIllusions", "PropWandOfTelekinesis", "PropWandOfBasics"];
        // Candidates are tried in order, and the first prefab holding a puppet wand prop whose
        // spell is a VoiceSpell wins. For example, if PropWandOfIllusions is absent or its spell
        // is not a VoiceSpell, PropWandOfTelekinesis is checked next.
        foreach (var name in candidates) {
            var prefab = catalog.PrefabNamed(name);
            if (prefab == null) continue;
            var puppet = prefab.GetComponent<NetworkPuppetWandProp>();
            if (puppet != null && puppet.Spell is VoiceSpell) return prefab;
        }
        // Reached only when none of the three candidates qualifies.
        return catalog.WandWith<PushSpell>();
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // feed is only a fallback: each spell below first asks the catalog for its own preferred
        // keys and takes feed through ?? when none is found. A null feed returns false before any
        // component is added.
        var feed = c.Data(["SPELL_TEL_TELE_LOCK", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE"]);
        if (feed == null) {
            Plugin.Log.LogError("Shikamaru Wand: couldn't find any of the game's spells to base it on.");
            return false;
        }
        var handImpact = c.Data(["SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO"]);

        var possession = tpl.AddComponent<ShikamaruPossessionSpell>();
        // Possession is the only spell here that gets no impact event from handImpact; it keeps
        // whatever the cloned data carries.
        var possessionData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data(["SPELL_TEL_TELE_LOCK", "SPELL_ICE_LOCK_FROST"]) ?? feed, "Shadow Possession", KeyPossession,
            Cfg.ShikamaruPossessionCharges.Value, Cfg.ShikamaruPossessionRecharge.Value));
        possession.spellData = possessionData;
        // The data is both assigned to the component's spellData and stored in SpellDataStore
        // under the spell's type.
        SpellDataStore.Set(typeof(ShikamaruPossessionSpell), possessionData);

        var neckBind = tpl.AddComponent<ShikamaruNeckBindSpell>();
        var neckBindData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data(["SPELL_TEL_TELE_LOCK", "SPELL_ARC_GRAB_ANA"]) ?? feed, "Shadow Neck Bind", KeyNeckBind,
            Cfg.ShikamaruNeckBindCharges.Value, Cfg.ShikamaruNeckBindRecharge.Value));
        // The impact event is replaced only when handImpact exists and its event is set. If either
        // check fails, the cloned event stays.
        if (handImpact != null && !handImpact.impactEvent.IsNull) neckBindData.impactEvent = handImpact.impactEvent;
        neckBind.spellData = neckBindData;
        SpellDataStore.Set(typeof(ShikamaruNeckBindSpell), neckBindData);

        var sewing = tpl.AddComponent<ShikamaruSewingSpell>();
        var sewingData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data(["SPELL_ICE_LOCK_FROST", "SPELL_TEL_TELE_LOCK"]) ?? feed, "Shadow Sewing", KeySewing,
            Cfg.ShikamaruSewingCharges.Value, Cfg.ShikamaruSewingRecharge.Value));
        if (handImpact != null && !handImpact.impactEvent.IsNull) sewingData.impactEvent = handImpact.impactEvent;
        sewing.spellData = sewingData;
        SpellDataStore.Set(typeof(ShikamaruSewingSpell), sewingData);

        var mass = tpl.AddComponent<ShikamaruMassSpell>();
        var massData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data(["SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_LOCK"]) ?? feed, "Mass Shadow Possession", KeyMass,
            Cfg.ShikamaruMassCharges.Value, Cfg.ShikamaruMassRecharge.Value));
        // Mass also takes a custom event, copied from the aegis cast event under the same not-null
        // and not-empty check. Because aegis is looked up on its own, Mass can get handImpact's
        // impact event even when no aegis entry exists.
        var aegis = c.Data(["SPELL_BLS_AEGIS"]);
        if (aegis != null && !aegis.castEvent.IsNull) massData.customEvent = aegis.castEvent;
        if (handImpact != null && !handImpact.impactEvent.IsNull) massData.impactEvent = handImpact.impactEvent;
        mass.spellData = massData;
        SpellDataStore.Set(typeof(ShikamaruMassSpell), massData);

        // The array order here is the order of spells on the voice spell.
        voice.spells = [possession, neckBind, sewing, mass];
        return true;
    }
}
