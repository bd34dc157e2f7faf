/*
 * Defines a four-spell healing wand, building each spell by hand rather than through a helper.
 * PickBase looks for a suitable base prefab among three names, else falls back to a wand with a
 * push spell. Setup needs one fallback spell's data. Each spell is added as a component to the
 * template, given data cloned from a listed game spell with its own name, key, charges and
 * recharge, wrapped by StripVisuals, and registered by type in SpellDataStore. It then installs
 * the four on the voice spell. Ground Pound alone takes an impact sound from a separate donor.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// SakuraWandDef — the Sakura Wand: four healer's spells.
///   1. Ground Pound - punch the ground and throw back everything around you.
///   2. Mystical Palm - heal the player you're looking at (or yourself).
///   3. Slug Heal - everyone near you is kept safe and healed to full.
///   4. Strength of a Hundred Seal - fast regeneration, double speed and
///      endless stamina.
/// </summary>
internal sealed class SakuraWandDef : CustomWand
{
    //  === identity
    public const string KeyGroundPound = "SAKURA_GROUND_POUND";
    public const string KeyMysticalPalm = "SAKURA_MYSTICAL_PALM";
    public const string KeySlugHeal = "SAKURA_SLUG_HEAL";
    public const string KeyHundredSeal = "SAKURA_HUNDRED_SEAL";

    public override string Id => "SakuraWand";
    public override string NameKey => "SAKURA_WAND_NAME";
    public override string DisplayName => Cfg.SakuraWandName.Value;
    public override Color Tint => new Color(1f, 0.5f, 0.72f, 1f);
    protected override Type KeepSpellType => null;

    public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
    {
        { KeyGroundPound, Cfg.GroundPoundPhrase.Value },
        { KeyMysticalPalm, Cfg.MysticalPalmPhrase.Value },
        { KeySlugHeal, Cfg.SlugHealPhrase.Value },
        { KeyHundredSeal, Cfg.HundredSealPhrase.Value },
    };

    public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
    {
        { KeyGroundPound, "Punch the ground: the shockwave cracks the floor and throws back everything around you." },
        { KeyMysticalPalm, "Hold still and heal the player you're looking at (or yourself) with glowing hands." },
        { KeySlugHeal, "Everyone near you is wrapped in a slug that keeps them safe and heals them to full." },
        { KeyHundredSeal, "Dark marks spread over you: fast regeneration, double speed and endless stamina." },
    };

    //  === base it on the first of these wands that has a voice spell,
    //  else on the wand with the push spell
    protected override GameObject PickBase(Catalog catalog)
    {
        // Checked in this order; the blessed wand is preferred.
        string[] order = { "PropWandOfBlessed", "PropWandOfMinorArcanes", "PropWandOfBasics" };
        for (int i = 0; i < order.Length; i++)
        {
            GameObject p = catalog.PrefabNamed(order[i]);
            if (p == null) continue;
            NetworkPuppetWandProp w = p.GetComponent<NetworkPuppetWandProp>();
            // A prefab that lacks NetworkPuppetWandProp, or whose spell is not a VoiceSpell, is
            // skipped like a missing one. For example, if the blessed wand is missing and the
            // minor arcanes wand has a VoiceSpell, that one is returned and basics is never
            // checked.
            if (w != null && w.Spell is VoiceSpell) return p;
        }
        // Reached only when none of the three names qualifies.
        return catalog.WandWith<PushSpell>(null);
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // Null means none of the four ids gave data; the method logs and returns false before
        // adding any component.
        SpellData src = c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
        if (src == null) { Plugin.Log.LogError("Sakura Wand: couldn't find any of the game's spells to base it on."); return false; }

        // Donor for Ground Pound's impact sound only; it may be null, which the later check
        // tolerates.
        SpellData loud = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
        // base for Slug Heal
        SpellData healGlow = c.Data("SPELL_BLS_BUB_ANA", "SPELL_BLS_MERCI") ?? src;

        // === GROUND POUND
        SakuraGroundPoundSpell pound = tpl.AddComponent<SakuraGroundPoundSpell>();
        // If neither listed id gives data, src is used instead. The last argument to Clone is 1f
        // for every spell in this method.
        SpellData poundData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_TEMPEST") ?? src, "Ground Pound", KeyGroundPound,
            Cfg.GroundPoundCharges.Value, Cfg.GroundPoundRecharge.Value, 1f));
        // Overwrites the cloned impact event only when a donor exists and its event is set;
        // otherwise the cloned one stays.
        if (loud != null && !loud.impactEvent.IsNull) poundData.impactEvent = loud.impactEvent;
        // The same data object is stored on the component and registered under the spell's type,
        // so both refer to one instance.
        pound.spellData = poundData;
        SpellDataStore.Set(typeof(SakuraGroundPoundSpell), poundData);

        // === MYSTICAL PALM
        SakuraMysticalPalmSpell palm = tpl.AddComponent<SakuraMysticalPalmSpell>();
        SpellData palmData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA") ?? src, "Mystical Palm", KeyMysticalPalm,
            Cfg.MysticalPalmCharges.Value, Cfg.MysticalPalmRecharge.Value, 1f));
        palm.spellData = palmData;
        SpellDataStore.Set(typeof(SakuraMysticalPalmSpell), palmData);

        // === SLUG HEAL
        SakuraSlugHealSpell slug = tpl.AddComponent<SakuraSlugHealSpell>();
        // Uses healGlow, resolved earlier from two blessed spell ids, and falls back to src when
        // neither gives data.
        SpellData slugData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            healGlow, "Slug Heal", KeySlugHeal,
            Cfg.SlugHealCharges.Value, Cfg.SlugHealRecharge.Value, 1f));
        slug.spellData = slugData;
        SpellDataStore.Set(typeof(SakuraSlugHealSpell), slugData);

        // === HUNDRED SEAL
        SakuraHundredSealSpell seal = tpl.AddComponent<SakuraHundredSealSpell>();
        // The aegis id comes first, then a fire spell, then src.
        SpellData sealData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_BLS_AEGIS", "SPELL_FIR_LEGS") ?? src, "Strength of a Hundred Seal", KeyHundredSeal,
            Cfg.HundredSealCharges.Value, Cfg.HundredSealRecharge.Value, 1f));
        seal.spellData = sealData;
        SpellDataStore.Set(typeof(SakuraHundredSealSpell), sealData);

        // Replaces the voice spell's list in this order: pound, palm, slug, seal.
        voice.spells = new Spell[] { pound, palm, slug, seal };
        return true;
    }
}
