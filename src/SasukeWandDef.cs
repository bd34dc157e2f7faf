/*
 * Builds a wand of up to five spells. The Rinnegan is the only optional spell: it copies the
 * game's swap spell component and is skipped, with a warning, when that donor is unavailable.
 * PickBase prefers Illusions, then Telekinesis, then Basics, provided the prefab carries a
 * VoiceSpell. Each spell's data is cloned from a game spell, stripped of visuals, and registered
 * in SpellDataStore under its component type. The voice spell's list is then assembled from
 * whatever was built.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand;

/// <summary>
/// The Sasuke Uchiha Wand: Chidori, the Rinnegan, Genjutsu, Amaterasu and the secret Curse Mark.
/// </summary>
internal sealed class SasukeWandDef : CustomWand
{
    public const string KeyChidori = "SASUKE_CHIDORI";
    public const string KeyRinnegan = "SASUKE_RINNEGAN";
    public const string KeyGenjutsu = "SASUKE_GENJUTSU";
    public const string KeyAmaterasu = "SASUKE_AMATERASU";
    public const string KeyCurse = "SASUKE_CURSE_MARK";

    public override string Id => "SasukeWand";
    public override string NameKey => "SASUKE_WAND_NAME";
    public override string DisplayName => Cfg.SasukeWandName.Value;
    public override Color Tint => new(0.36f, 0.32f, 0.8f, 1f);

    protected override Type KeepSpellType => null!; // keep nothing

    /// <summary>The phrase per spell.</summary>
    public override Dictionary<string, string> Phrases() => new()
    {
        [KeyChidori] = Cfg.ChidoriPhrase.Value,
        [KeyRinnegan] = Cfg.RinneganPhrase.Value,
        [KeyGenjutsu] = Cfg.GenjutsuPhrase.Value,
        [KeyAmaterasu] = Cfg.AmaterasuPhrase.Value,
        [KeyCurse] = Cfg.CurseMarkPhrase.Value,
    };

    protected override GameObject PickBase(Catalog catalog)
    {
        // Illusions first, then Telekinesis, then Basics.
        foreach (var name in new[] { "PropWandOfIllusions", "PropWandOfTelekinesis", "PropWandOfBasics" })
        {
            var tpl = catalog.PrefabNamed(name);
            // A prefab without NetworkPuppetWandProp or without a VoiceSpell is skipped. The
            // PushSpell wand is the fallback after all three names fail.
            if (tpl != null && tpl.GetComponent<NetworkPuppetWandProp>()?.Spell is VoiceSpell) return tpl;
        }
        return catalog.WandWith<PushSpell>()!;
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // If none of the three donors is found, Setup returns false and the wand is not made.
        var donor = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
        if (donor == null) { Plugin.Log.LogError("Sasuke Wand: couldn't find any of the game's spells to base it on."); return false; }
        // This is the blast data, or else the donor. Later clones fall back to it, so their source
        // is never null.
        var shocks = c.Data("SPELL_TEL_TELE_BLAST") ?? donor;
        // The aegis may be null. It is only read in the Curse Mark step, behind a null check.
        var aegis = c.Data("SPELL_BLS_AEGIS");

        // A: the lightning stab.
        var stab = tpl.AddComponent<SasukeChidoriSpell>();
        // The blast lookup repeats the one inside shocks, so this resolves to the same data as
        // shocks.
        var stabData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_TEL_TELE_BLAST") ?? shocks, "Chidori",
            KeyChidori, Cfg.SasukeChidoriCharges.Value, Cfg.SasukeChidoriRecharge.Value, 0.5f));
        stab.spellData = stabData;
        SpellDataStore.Set(typeof(SasukeChidoriSpell), stabData);

        // B: the Rinnegan, built on the game's swap spell; left out if that isn't there.
        var rinnegan = new List<Spell>();
        if (GameParts.SwapDonor != null && GameParts.SwapDonor.SpellData != null)
        {
            var r = tpl.AddComponent<SasukeRinneganSpell>();
            // Copies the fields SwapSpell declares from the swap donor into the new component. The
            // component therefore starts with the swap's settings, and the next two lines clear
            // its particle and VFX references.
            Registry.CopyDeclaredSerializedFields(typeof(SwapSpell), GameParts.SwapDonor, r);
            r.swapParticles = new ParticleSystem[0];   // the swap effect is gone
            r.swapStartVFX = null; r.swapEndVFX = null;
            var rData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                GameParts.SwapDonor.SpellData!, "Rinnegan", KeyRinnegan,
                Cfg.RinneganCharges.Value, Cfg.RinneganRecharge.Value, 1f));
            // The casting animation type is reset to its default value, replacing the value cloned
            // from the swap data.
            rData.castingAnimationType = default;
            r.spellData = rData;
            SpellDataStore.Set(typeof(SasukeRinneganSpell), rData);
            rinnegan.Add(r);
        }
        else Plugin.Log.LogWarning("Sasuke Wand: Rinnegan left out (the game's swap spell wasn't found).");

        // C: Genjutsu.
        var genjutsu = tpl.AddComponent<SasukeGenjutsuSpell>();
        var genjutsuData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_ARC_LUX_ANA", "SPELL_TEL_TELE_LOCK") ?? shocks, "Genjutsu",
            KeyGenjutsu, Cfg.GenjutsuCharges.Value, Cfg.GenjutsuRecharge.Value, 1f));
        genjutsu.spellData = genjutsuData;
        SpellDataStore.Set(typeof(SasukeGenjutsuSpell), genjutsuData);

        // D: Amaterasu.
        var amaterasu = tpl.AddComponent<SasukeAmaterasuSpell>();
        var amaterasuData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_FIR_BALLS", "SPELL_FIR_TONGUE") ?? shocks, "Amaterasu",
            KeyAmaterasu, Cfg.AmaterasuCharges.Value, Cfg.AmaterasuRecharge.Value, 1f));
        amaterasu.spellData = amaterasuData;
        SpellDataStore.Set(typeof(SasukeAmaterasuSpell), amaterasuData);

        // E: the curse mark takes the ward's cast cue as its custom cue.
        var curse = tpl.AddComponent<SasukeCurseMarkSpell>();
        var curseData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
            c.Data("SPELL_TEL_TELE_LOCK", "SPELL_BLS_AEGIS") ?? shocks, "Curse Mark",
            KeyCurse, Cfg.CurseCharges.Value, Cfg.CurseRecharge.Value, 1f));
        // The custom cue is set only when the aegis spell exists and has a cast cue. Otherwise the
        // clone keeps its own.
        if (aegis != null && !aegis.castEvent.IsNull) curseData.customEvent = aegis.castEvent;
        curse.spellData = curseData;
        // Whether the spell is secret comes from config and can be changed without touching this
        // code.
        curse.isSecret = Cfg.CurseSecret.Value;
        SpellDataStore.Set(typeof(SasukeCurseMarkSpell), curseData);

        // The final order is Chidori, Rinnegan when built, Genjutsu, Amaterasu, Curse Mark. That
        // gives five spells, or four without the swap donor.
        var spells = new List<Spell> { stab };
        spells.AddRange(rinnegan);
        spells.Add(genjutsu);
        spells.Add(amaterasu);
        spells.Add(curse);
        voice.spells = spells.ToArray();
        return true;
    }
}
