/*
 * Builds a five-spell wand. PickBase tries three prefab names in order, looking for a puppet wand
 * with a VoiceSpell, and falls back to a wand found by spell type. Setup resolves a fallback data
 * and two impact sources, then creates each spell through the local Add helper with its own
 * preferred source keys. Finally it sets the last spell's secret flag from config and fills the
 * voice spell list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/* Shinji Hirako's reiatsu weapon.
   Sakanade rolls out a pink haze that turns monsters around and dazes them; Shakkaho
   is a red fireball; Cero is a crimson beam from the mask; Hollow Mask is a speed and
   guard buff; Sakashima Yokoshima (optionally secret) makes monsters around you attack each other. */

internal sealed class ShinjiWandDef : CustomWand
{
    /// <summary>
    /// Each key links a spell's phrase, its description and the key given to its cloned data.
    /// </summary>
    public const string KeySakanade = "SHINJI_SAKANADE";
    public const string KeyShakkaho = "SHINJI_SHAKKAHO";
    public const string KeyCero = "SHINJI_CERO";
    public const string KeyMask = "SHINJI_HOLLOW_MASK";
    public const string KeySakashima = "SHINJI_SAKASHIMA";

    public override string Id => "ShinjiWand";
    public override string NameKey => "SHINJI_WAND_NAME";
    public override string DisplayName => Cfg.ShinjiWandName.Value;
    public override Color Tint => new(1f, 0.82f, 0.9f, 1f);
    public override string Series => "Bleach";
    protected override Type KeepSpellType => null;

    public override Dictionary<string, string> Phrases() => new()
    {
        [KeySakanade] = Cfg.ShinjiSakanadePhrase.Value,
        [KeyShakkaho] = Cfg.ShinjiShakkahoPhrase.Value,
        [KeyCero] = Cfg.ShinjiCeroPhrase.Value,
        [KeyMask] = Cfg.ShinjiMaskPhrase.Value,
        [KeySakashima] = Cfg.ShinjiSakashimaPhrase.Value,
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        [KeySakanade] = "A pink haze rolls out in front of you; monsters in it stand turned around and dazed.",
        [KeyShakkaho] = "A red fireball that bursts where it hits.",
        [KeyCero] = "A crimson beam from the mask's mouth that bursts on what it hits.",
        [KeyMask] = "A white mask forms over your face: faster, and every hit on you is softened.",
        [KeySakashima] = "Every monster around you turns on the others, lashing out at the nearest one for a while.",
    };

    protected override GameObject PickBase(Catalog catalog)
    {
        // The first name whose prefab has a puppet wand prop holding a VoiceSpell is returned; for
        // example, a missing PropWandOfElements moves the search on to PropWandOfBasics.
        string[] candidates = ["PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis"];
        foreach (var name in candidates) {
            var prefab = catalog.PrefabNamed(name);
            if (prefab == null) continue;
            var puppet = prefab.GetComponent<NetworkPuppetWandProp>();
            if (puppet != null && puppet.Spell is VoiceSpell) return prefab;
        }
        return catalog.WandWith<PushSpell>();
    }

    /// <summary>
    /// Attaches a T component and gives it a stripped clone of src with the given name, key,
    /// charges and recharge. When impact exists and its event is set, that event is swapped in. The
    /// data is then registered under typeof(T). Passing null for impact keeps the cloned event.
    /// </summary>
    private static T Add<T>(GameObject tpl, SpellData src, string name, string key,
        int charges, float recharge, SpellData impact) where T : Spell
    {
        var spell = tpl.AddComponent<T>();
        var data = SpellDataStore.StripVisuals(SpellDataStore.Clone(src, name, key, charges, recharge));
        if (impact != null && !impact.impactEvent.IsNull) data.impactEvent = impact.impactEvent;
        spell.spellData = data;
        SpellDataStore.Set(typeof(T), data);
        return spell;
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // A null feed returns false before any component is added to the template.
        var feed = c.Data(["SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_BLS_AEGIS"]);
        if (feed == null) {
            Plugin.Log.LogError("Shinji Wand: couldn't find any of the game's spells to base it on.");
            return false;
        }
        // fire and beam may each be null, in which case Add leaves the cloned impact event in
        // place.
        var fire = c.Data(["SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST"]);
        var beam = c.Data(["SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO"]);

        // Each spell asks for its own source keys first and falls back to feed through ??.
        var sakanade = Add<ShinjiSakanadeSpell>(tpl, c.Data(["SPELL_ILU_SCOUT", "SPELL_BAS_TEMPEST"]) ?? feed,
            "Sakanade", KeySakanade, Cfg.ShinjiSakanadeCharges.Value, Cfg.ShinjiSakanadeRecharge.Value, null);
        var shakkaho = Add<ShinjiShakkahoSpell>(tpl, c.Data(["SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST"]) ?? feed,
            "Shakkaho", KeyShakkaho, Cfg.ShinjiShakkahoCharges.Value, Cfg.ShinjiShakkahoRecharge.Value, fire);
        var cero = Add<ShinjiCeroSpell>(tpl, c.Data(["SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE"]) ?? feed,
            "Cero", KeyCero, Cfg.ShinjiCeroCharges.Value, Cfg.ShinjiCeroRecharge.Value, fire);
        var mask = Add<ShinjiMaskSpell>(tpl, c.Data(["SPELL_BLS_AEGIS", "SPELL_BLS_MERCI"]) ?? feed,
            "Hollow Mask", KeyMask, Cfg.ShinjiMaskCharges.Value, Cfg.ShinjiMaskRecharge.Value, null);
        // Sakashima takes its impact event from beam, Shakkaho and Cero both use fire, and
        // Sakanade and Hollow Mask pass null.
        var sakashima = Add<ShinjiSakashimaSpell>(tpl, c.Data(["SPELL_BAS_TEMPEST", "SPELL_ILU_SCOUT"]) ?? feed,
            "Sakashima Yokoshima", KeySakashima, Cfg.ShinjiSakashimaCharges.Value,
            Cfg.ShinjiSakashimaRecharge.Value, beam);
        // Set after Add because the helper takes no secret parameter.
        sakashima.isSecret = Cfg.ShinjiSakashimaSecret.Value;

        // The array order here is the order of spells on the voice spell.
        voice.spells = [sakanade, shakkaho, cero, mask, sakashima];
        return true;
    }
}
