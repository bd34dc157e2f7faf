/*
 * Builds a four-spell wand by hand instead of through NoelleKit. For each spell, Setup adds the
 * component to the template and clones donor spell data under the new name, key, charges and
 * recharge. It then strips the clone's visuals and puts the stripped copy both on the component
 * and into SpellDataStore, keyed by the component's type. After stripping, the katana and Rika
 * also take impact or cast events from other spells. PickBase chooses the template. Setup returns
 * false if the general donor lookup finds nothing, and then no component is added.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.Library;

namespace JujutsuWand;

// =====================================================================
// Yuta Wand  -  Jujutsu Kaisen's Yuta.
//
//   "Cursed katana"          fast dash that cuts through everything
//   "Dash"                   run three times as fast, no stamina loss
//   "Reverse cursed"         heal yourself and everyone near you
//   "Come Rika"              a big roaring spirit fights for you for five minutes
// =====================================================================

internal sealed class YutaWandDef : CustomWand
{
    public const string KeyKatana  = "YUTA_CURSED_KATANA";
    public const string KeyDash    = "YUTA_DASH";
    public const string KeyReverse = "YUTA_REVERSE_CURSED";
    public const string KeyRika    = "YUTA_COME_RIKA";

    public override string Id          => "YutaWand";
    public override string NameKey     => "YUTA_WAND_NAME";
    public override string DisplayName => Cfg.YutaWandName.Value;
    public override Color  Tint        => new(0.88f, 0.88f, 0.96f);

    public override Dictionary<string, string> Phrases() => new()
    {
        { KeyKatana,  Cfg.YutaKatanaPhrase.Value },
        { KeyDash,    Cfg.YutaDashPhrase.Value },
        { KeyReverse, Cfg.YutaReversePhrase.Value },
        { KeyRika,    Cfg.YutaRikaPhrase.Value },
    };

    public override Dictionary<string, string> SpellAbout() => new()
    {
        { KeyKatana,  "Dash forward with a cursed blade, cutting through everything in your path." },
        { KeyDash,    "Run three times as fast for a while, without tiring." },
        { KeyReverse, "Positive energy heals you and every player around you." },
        { KeyRika,    "Rika stays at your side for five minutes and tears into anything that comes near." },
    };

    // Uncapped by design.
    protected override Type? KeepSpellType => null;

    /// <summary>
    /// Walks the preferred prefabs in order and returns the first one whose NetworkPuppetWandProp
    /// carries a VoiceSpell. If none qualifies, it falls back to the catalog's PushSpell wand,
    /// which may be null.
    /// </summary>
    protected override GameObject? PickBase(Catalog catalog)
    {
        // The astral wand first; fall back to a basic one.
        string[] prefereds = { "PropWandOfAstral", "PropWandOfBasics" };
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
        // This donor is the last fallback for every clone below. Because a null donor returns
        // early, each `?? donor` below always ends in non-null data.
        SpellData? donor = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_BLS_AEGIS", "SPELL_FIR_MINE");
        if (donor == null)
        {
            Plugin.Log.LogError("Yuta Wand: couldn't find any of the game's spells to base it on.");
            return false;
        }

        // This lookup is used only for its impact event. If it is null, the katana keeps the
        // impact event of its stripped clone.
        SpellData? katanaDonor = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_BALLS");

        var katana = tpl.AddComponent<YutaCursedKatanaSpell>();
        // Each spell clones its preferred spell data, or donor when none of the listed names is
        // found. The trailing 0.5f is an extra argument that only the katana's clone passes.
        SpellData kd = SpellDataStore.Clone(c.Data("SPELL_ARC_BLINK", "SPELL_BAS_VENTO") ?? donor,
            "Cursed Katana", KeyKatana, Cfg.YutaKatanaCharges.Value, Cfg.YutaKatanaRecharge.Value, 0.5f);
        // The borrowed event is set on kv, the result of StripVisuals, so it is on the object that
        // both the component and the store receive.
        SpellData kv = SpellDataStore.StripVisuals(kd);
        // Both checks are needed. katanaDonor can be null, and an event that IsNull is skipped so
        // it doesn't overwrite the existing one.
        if (katanaDonor != null && !katanaDonor.impactEvent.IsNull) kv.impactEvent = katanaDonor.impactEvent;
        katana.spellData = kv;
        // The component and the type-keyed store hold the same SpellData instance.
        SpellDataStore.Set(typeof(YutaCursedKatanaSpell), kv);

        var dash = tpl.AddComponent<YutaDashSpell>();
        SpellData dd = SpellDataStore.Clone(c.Data("SPELL_FIR_LEGS", "SPELL_ARC_BLINK") ?? donor,
            "Dash", KeyDash, Cfg.YutaDashCharges.Value, Cfg.YutaDashRecharge.Value);
        SpellData dv = SpellDataStore.StripVisuals(dd);
        dash.spellData = dv;
        SpellDataStore.Set(typeof(YutaDashSpell), dv);

        var reverse = tpl.AddComponent<YutaReverseCursedSpell>();
        SpellData rd = SpellDataStore.Clone(c.Data("SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA", "SPELL_BLS_AEGIS") ?? donor,
            "Reverse Cursed Technique", KeyReverse, Cfg.YutaReverseCharges.Value, Cfg.YutaReverseRecharge.Value);
        SpellData rv = SpellDataStore.StripVisuals(rd);
        reverse.spellData = rv;
        SpellDataStore.Set(typeof(YutaReverseCursedSpell), rv);

        var rika = tpl.AddComponent<YutaComeRikaSpell>();
        SpellData rd2 = SpellDataStore.Clone(c.Data("SPELL_ARC_LUX_ANA", "SPELL_BLS_BUB_ANA") ?? donor,
            "Come Rika", KeyRika, Cfg.YutaRikaCharges.Value, Cfg.YutaRikaRecharge.Value);
        SpellData rv2 = SpellDataStore.StripVisuals(rd2);
        // Rika borrows two events, each applied only if its source exists and the event isn't
        // IsNull: the roar donor's impact event becomes its impact event, and the aegis spell's
        // cast event becomes its custom event.
        var roarDonor = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_BALLS");
        if (roarDonor != null && !roarDonor.impactEvent.IsNull) rv2.impactEvent = roarDonor.impactEvent;
        var callDonor = c.Data("SPELL_BLS_AEGIS");
        if (callDonor != null && !callDonor.castEvent.IsNull) rv2.customEvent = callDonor.castEvent;
        rika.spellData = rv2;
        // Rika is the only spell in this wand whose isSecret is set here, from config.
        rika.isSecret = Cfg.YutaRikaSecret.Value;
        SpellDataStore.Set(typeof(YutaComeRikaSpell), rv2);

        // Replaces the base wand's spell list with these four spells, in this order.
        voice.spells = new Spell[] { katana, dash, reverse, rika };
        return true;
    }
}
