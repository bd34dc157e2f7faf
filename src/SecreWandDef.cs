/*
 * Defines a five-spell wand. Phrases and SpellAbout map each spell key to a voice phrase and a
 * description. PickBase returns the first of three wand prefabs that carries a VoiceSpell, or else
 * the PushSpell wand. Setup adds one component per spell, clones its data from a chosen game spell
 * with the donor as fallback, strips visuals, and registers the data in SpellDataStore under the
 * component type. Setup returns false if no donor is found.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand;

/// <summary>
/// The Secre Wand, Black Clover spells: the Seal Shot, Sealing Magic, Seal Wound, Bird Form and the secret Mana
/// Transfer.
/// </summary>
internal sealed class SecreWandDef : CustomWand
{
    public const string KeyShot = "SECRE_SEAL_SHOT";
    public const string KeySeal = "SECRE_SEALING_MAGIC";
    public const string KeyWound = "SECRE_SEAL_WOUND";
    public const string KeyBird = "SECRE_BIRD_FORM";
    public const string KeyMana = "SECRE_MANA_TRANSFER";

    public override string Id => "SecreWand";
    public override string NameKey => "SECRE_WAND_NAME";
    public override string DisplayName => Cfg.SecreWandName.Value;
    public override Color Tint => new(0.82f, 0.78f, 0.95f, 1f);
    /// <summary>
    /// Series is set here and on the Sanji wand but not on the other wands in this document.
    /// </summary>
    public override string? Series => "BlackClover";
    protected override Type KeepSpellType => null!; // keep nothing

    public override Dictionary<string, string> Phrases() => new()
    {
        [KeyShot] = Cfg.SecreShotPhrase.Value,
        [KeySeal] = Cfg.SecreSealPhrase.Value,
        [KeyWound] = Cfg.SecreWoundPhrase.Value,
        [KeyBird] = Cfg.SecreBirdPhrase.Value,
        [KeyMana] = Cfg.SecreManaPhrase.Value,
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        [KeyShot] = "A sealing bolt that hurts what it hits and pins a monster in place for a moment.",
        [KeySeal] = "Rings of seal marks lock the monster you aim at in place for a while.",
        [KeyWound] = "Seal the wounds of the teammate you look at (or your own), healing them at once.",
        [KeyBird] = "Become a small bird and fly where you look for a while.",
        [KeyMana] = "Every teammate's wands get a charge back on each spell.",
    };

    protected override GameObject PickBase(Catalog catalog)
    {
        // Any wand with a verbal spell will do.
        foreach (var name in new[] { "PropWandOfBasics", "PropWandOfTelekinesis", "PropWandOfElements" })
        {
            var tpl = catalog.PrefabNamed(name);
            // A prefab is skipped when it is missing or its NetworkPuppetWandProp has no
            // VoiceSpell.
            if (tpl != null && tpl.GetComponent<NetworkPuppetWandProp>()?.Spell is VoiceSpell) return tpl;
        }
        return catalog.WandWith<PushSpell>()!;
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // Four candidates are tried for the shared donor. All five clones fall back to it.
        var donor = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
        if (donor == null) { Plugin.Log.LogError("Secre Wand: couldn't find any of the game's spells to base it on."); return false; }
        // Unlike the other lookups, the burst has no donor fallback and can be null. The Sealing
        // Magic step checks for that.
        var burst = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

        // A: the Seal Shot.
        var shot = tpl.AddComponent<SecreShotSpell>();
        // Every spell follows the same steps: clone with its name, key, charges and recharge from
        // config, strip visuals, assign the data, then register it by component type.
        var shotData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? donor, "Seal Shot",
            KeyShot, Cfg.SecreShotCharges.Value, Cfg.SecreShotRecharge.Value, 1f));
        shot.spellData = shotData;
        SpellDataStore.Set(typeof(SecreShotSpell), shotData);

        // B: Sealing Magic, with the burst's impact cue.
        var seal = tpl.AddComponent<SecreSealSpell>();
        var sealData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ICE_LOCK_FROST") ?? donor, "Sealing Magic",
            KeySeal, Cfg.SecreSealCharges.Value, Cfg.SecreSealRecharge.Value, 1f));
        // The impact cue is taken from the burst only when the burst exists and its cue is set.
        // Otherwise the lock spell's own cue stays.
        if (burst != null && !burst.impactEvent.IsNull) sealData.impactEvent = burst.impactEvent;
        seal.spellData = sealData;
        SpellDataStore.Set(typeof(SecreSealSpell), sealData);

        // C: heal the player on your camera, and yourself when no one is there.
        var wound = tpl.AddComponent<SecreWoundSpell>();
        // Tries Merci, then Aegis, then the donor.
        var woundData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_BLS_MERCI", "SPELL_BLS_AEGIS") ?? donor, "Seal Wound",
            KeyWound, Cfg.SecreWoundCharges.Value, Cfg.SecreWoundRecharge.Value, 1f));
        wound.spellData = woundData;
        SpellDataStore.Set(typeof(SecreWoundSpell), woundData);

        // D: the bird form.
        var bird = tpl.AddComponent<SecreBirdSpell>();
        // Tries Updog, then the float spell, then the donor.
        var birdData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG") ?? donor, "Bird Form",
            KeyBird, Cfg.SecreBirdCharges.Value, Cfg.SecreBirdRecharge.Value, 1f));
        bird.spellData = birdData;
        SpellDataStore.Set(typeof(SecreBirdSpell), birdData);

        // E: the Mana Transfer.
        var mana = tpl.AddComponent<SecreManaSpell>();
        // Tries three blessed spells before the donor.
        var manaData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA", "SPELL_BLS_AEGIS") ?? donor, "Mana Transfer",
            KeyMana, Cfg.SecreManaCharges.Value, Cfg.SecreManaRecharge.Value, 1f));
        mana.spellData = manaData;
        // Only Mana Transfer's secret flag is set, and it is read from config.
        mana.isSecret = Cfg.SecreManaSecret.Value;
        SpellDataStore.Set(typeof(SecreManaSpell), manaData);

        // The voice spell always ends with these five, in this order.
        voice.spells = new Spell[] { shot, seal, wound, bird, mana };
        return true;
    }
}
