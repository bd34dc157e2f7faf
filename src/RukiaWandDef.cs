/*
 * Defines a five-spell ice wand. The key constants tie each configured phrase and help text to its
 * spell. Setup takes fallback data from SoulReaperSetup.Fallback, creates each spell with
 * SoulReaperSetup.Add on the template, and installs all five on the voice spell. A null fallback
 * ends setup with false before any spell exists. The last key, Hakka, is the only spell whose flag
 * comes from config.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Rukia Wand — Bleach (Rukia Kuchiki). Five spells; the last one
/// is the secret spell (Cfg.RukiaHakkaSecret).</summary>
internal sealed class RukiaWandDef : CustomWand
{
    //  === identity
    public const string KeyTsukishiro = "RUKIA_TSUKISHIRO";
    public const string KeyHakuren = "RUKIA_HAKUREN";
    public const string KeyRikujokoro = "RUKIA_RIKUJOKORO";
    public const string KeyTenteikura = "RUKIA_TENTEIKURA";
    /// <summary>
    /// Only the spell under this key gets a config-driven flag in Setup; the other four get false.
    /// </summary>
    public const string KeyHakka = "RUKIA_HAKKA_NO_TOGAME";

    public override string Id => "RukiaWand";
    public override string NameKey => "RUKIA_WAND_NAME";
    public override string DisplayName => Cfg.RukiaWandName.Value;
    public override Color Tint => new Color(0.82f, 0.9f, 1f, 1f);
    public override string Series => "Bleach";
    protected override Type KeepSpellType => null;

    /// <summary>
    /// Rebuilt from the current config on every call, so phrase edits take effect the next time it
    /// is read.
    /// </summary>
    public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
    {
        { KeyTsukishiro, Cfg.RukiaTsukishiroPhrase.Value }, { KeyHakuren, Cfg.RukiaHakurenPhrase.Value },
        { KeyRikujokoro, Cfg.RukiaRikujokoroPhrase.Value }, { KeyTenteikura, Cfg.RukiaTenteikuraPhrase.Value },
        { KeyHakka, Cfg.RukiaHakkaPhrase.Value },
    };

    /// <summary>
    /// The same five keys as Phrases; these texts are fixed strings, not config values.
    /// </summary>
    public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
    {
        { KeyTsukishiro, "A white circle appears where you aim; a pillar of ice rises from it, freezing every monster inside." },
        { KeyHakuren, "A wave of ice runs down the corridor ahead, hurting and briefly freezing everything it passes." },
        { KeyRikujokoro, "Six rods of light slam into the monster you aim at and pin it in place." },
        { KeyTenteikura, "For 30 seconds every player sees a marker over every other player, through walls." },
        { KeyHakka, "The air around you freezes solid. You and everything near stop; then everything but you shatters." },
    };

    /// <summary>
    /// Prefab names go to SoulReaperSetup.PickBase in this order, with the frost wand first and the
    /// basics wand last.
    /// </summary>
    protected override GameObject PickBase(Catalog catalog) =>
        SoulReaperSetup.PickBase(catalog, "PropWandOfFrost", "PropWandOfElements", "PropWandOfBasics");

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // Only the catalog and the wand's name are passed. A null result returns false without
        // logging in this method, so any message would have to come from Fallback.
        SpellData src = SoulReaperSetup.Fallback(c, "Rukia Wand");
        if (src == null) return false;

        // Every Add takes the same fallback data, config charges and recharge, a flag, and two
        // game spell ids. Tsukishiro and Hakuren both list the frost lock spell first.
        RukiaTsukishiroSpell tsukishiro = SoulReaperSetup.Add<RukiaTsukishiroSpell>(tpl, c, src, "Tsukishiro", KeyTsukishiro,
            Cfg.RukiaTsukishiroCharges.Value, Cfg.RukiaTsukishiroRecharge.Value, false,
            "SPELL_ICE_LOCK_FROST", "SPELL_TEL_TELE_LOCK");
        RukiaHakurenSpell hakuren = SoulReaperSetup.Add<RukiaHakurenSpell>(tpl, c, src, "Hakuren", KeyHakuren,
            Cfg.RukiaHakurenCharges.Value, Cfg.RukiaHakurenRecharge.Value, false,
            "SPELL_ICE_LOCK_FROST", "SPELL_BAS_VENTO");
        RukiaRikujokoroSpell rikujokoro = SoulReaperSetup.Add<RukiaRikujokoroSpell>(tpl, c, src, "Rikujokoro", KeyRikujokoro,
            Cfg.RukiaRikujokoroCharges.Value, Cfg.RukiaRikujokoroRecharge.Value, false,
            "SPELL_TEL_TELE_LOCK", "SPELL_ARC_LUX_ANA");
        RukiaTenteikuraSpell tenteikura = SoulReaperSetup.Add<RukiaTenteikuraSpell>(tpl, c, src, "Tenteikura", KeyTenteikura,
            Cfg.RukiaTenteikuraCharges.Value, Cfg.RukiaTenteikuraRecharge.Value, false,
            "SPELL_ARC_ASTRAL_EYES", "SPELL_ILU_SCOUT");
        // RukiaHakkaSecret is the flag here, unlike the fixed false on the other four calls.
        RukiaHakkaSpell hakka = SoulReaperSetup.Add<RukiaHakkaSpell>(tpl, c, src, "Hakka no Togame", KeyHakka,
            Cfg.RukiaHakkaCharges.Value, Cfg.RukiaHakkaRecharge.Value, Cfg.RukiaHakkaSecret.Value,
            "SPELL_ICE_LOCK_FROST", "SPELL_BAS_TEMPEST");

        // The order set here is the order the voice spell holds them in; Hakka is last and is
        // included regardless of its secret setting.
        voice.spells = new Spell[] { tsukishiro, hakuren, rikujokoro, tenteikura, hakka };
        return true;
    }
}
