/*
 * Builds a four-spell wand. PickBase chooses a game wand prefab to copy. Setup adds four spell
 * components to that template, each with spell data cloned from a game spell, stripped of visuals
 * and given its key and configured charges and recharge. Each piece of data is set on its
 * component and also registered in SpellDataStore under the component's type. If no base spell is
 * found, Setup fails before the template is touched.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Hashirama Senju's four wood spells on one wand.</summary>
internal sealed class HashiramaWandDef : CustomWand
{
    /// <summary>
    /// Each key is used in Phrases, in SpellAbout and in its Clone call in Setup, which ties a
    /// spoken phrase and a description to the matching spell data.
    /// </summary>
    public const string KeyWoodDragon = "HASHIRAMA_WOOD_DRAGON";
    public const string KeyDeepForest = "HASHIRAMA_DEEP_FOREST";
    public const string KeyGateOfGod = "HASHIRAMA_GATE_OF_GOD";
    public const string KeyThousandHands = "HASHIRAMA_THOUSAND_HANDS";

    public override string Id => "HashiramaWand";
    public override string NameKey => "HASHIRAMA_WAND_NAME";
    public override string DisplayName => Cfg.HashiramaWandName.Value;
    public override Color Tint => new Color(0.36f, 0.62f, 0.28f, 1f);
    protected override System.Type KeepSpellType => null;

    public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
    {
        { KeyWoodDragon, Cfg.HashiramaDragonPhrase.Value },
        { KeyDeepForest, Cfg.HashiramaForestPhrase.Value },
        { KeyGateOfGod, Cfg.HashiramaGatePhrase.Value },
        { KeyThousandHands, Cfg.HashiramaHandsPhrase.Value },
    };

    public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
    {
        { KeyWoodDragon, "A wooden dragon coils around the monster you aim at, holds it and drains its health into you." },
        { KeyDeepForest, "Giant trees burst up where you aim, block the way and tangle the monsters among them." },
        { KeyGateOfGod, "A row of red gates slams down in front of you and pins everything under them to the floor." },
        { KeyThousandHands, "A wooden many-armed statue grows up behind you and pounds every monster around with giant palms." },
    };

    protected override GameObject PickBase(Catalog catalog)
    {
        // Tries these prefabs in order and returns the first one that exists and whose
        // NetworkPuppetWandProp holds a VoiceSpell. A missing prefab, a missing prop or any other
        // spell type moves on to the next name. After all three fail, the catalog is asked for a
        // PushSpell wand.
        foreach (var name in new[] { "PropWandOfElements", "PropWandOfTelekinesis", "PropWandOfBasics" })
        {
            var prefab = catalog.PrefabNamed(name);
            if (prefab == null) continue;
            var prop = prefab.GetComponent<NetworkPuppetWandProp>();
            if (prop != null && prop.Spell is VoiceSpell) return prefab;
        }
        return catalog.WandWith<PushSpell>(null);
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // anyBase is the last-resort source for every clone below. When it is null, the method
        // logs and returns false before any AddComponent call, so the template is left unchanged.
        var anyBase = c.Data("SPELL_TEL_TELE_LOCK", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
        if (anyBase == null) { Plugin.Log.LogError("Hashirama Wand: couldn't find any of the game's spells to base it on."); return false; }
        // soundSource may be null, and each use below checks it first.
        var soundSource = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

        // Wood Dragon: based on the telekinetic lock, or the frost lock.
        var dragon = tpl.AddComponent<HashiramaWoodDragonSpell>();
        // When c.Data returns null, the ?? falls back to anyBase, so Clone always gets a non-null
        // spell here.
        var dragonData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ICE_LOCK_FROST") ?? anyBase,
            "Wood Dragon", KeyWoodDragon, Cfg.HashiramaDragonCharges.Value, Cfg.HashiramaDragonRecharge.Value));
        // Unlike the other three spells, the dragon keeps an impact sound it already has; the
        // source's sound only fills an empty slot.
        if (soundSource != null && dragonData.impactEvent.IsNull && !soundSource.impactEvent.IsNull)
            dragonData.impactEvent = soundSource.impactEvent; // a sound for when it seals on
        dragon.spellData = dragonData;
        // The same dragonData is passed both to the component and to the store.
        SpellDataStore.Set(typeof(HashiramaWoodDragonSpell), dragonData);

        // Deep Forest: Tempest first.
        var forest = tpl.AddComponent<HashiramaDeepForestSpell>();
        var forestData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST") ?? anyBase,
            "Deep Forest", KeyDeepForest, Cfg.HashiramaForestCharges.Value, Cfg.HashiramaForestRecharge.Value));
        // Here the source's impact sound overwrites whatever the clone had, as it also does for
        // the gate and the hands.
        if (soundSource != null && !soundSource.impactEvent.IsNull) forestData.impactEvent = soundSource.impactEvent;
        forest.spellData = forestData;
        SpellDataStore.Set(typeof(HashiramaDeepForestSpell), forestData);

        // Gate of God: based on the telekinetic blast.
        var gate = tpl.AddComponent<HashiramaGateOfGodSpell>();
        var gateData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_TEMPEST") ?? anyBase,
            "Sage Art: Gate of God", KeyGateOfGod, Cfg.HashiramaGateCharges.Value, Cfg.HashiramaGateRecharge.Value));
        if (soundSource != null && !soundSource.impactEvent.IsNull) gateData.impactEvent = soundSource.impactEvent;
        gate.spellData = gateData;
        SpellDataStore.Set(typeof(HashiramaGateOfGodSpell), gateData);

        // Thousand Hands: based on the shield, with the shield's cast sound as its custom sound.
        var hands = tpl.AddComponent<HashiramaThousandHandsSpell>();
        var handsData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_LOCK") ?? anyBase,
            "Thousand Hands", KeyThousandHands, Cfg.HashiramaHandsCharges.Value, Cfg.HashiramaHandsRecharge.Value));
        if (soundSource != null && !soundSource.impactEvent.IsNull) handsData.impactEvent = soundSource.impactEvent;
        var shield = c.Data("SPELL_BLS_AEGIS");
        // The shield's cast sound goes into customEvent, not impactEvent. If the shield spell is
        // missing, customEvent stays as cloned.
        if (shield != null && !shield.castEvent.IsNull) handsData.customEvent = shield.castEvent;
        hands.spellData = handsData;
        SpellDataStore.Set(typeof(HashiramaThousandHandsSpell), handsData);

        // Replaces the voice spell's list with the four new components, in the same order as the
        // keys.
        voice.spells = new Spell[] { dragon, forest, gate, hands };
        return true;
    }
}
