/*
 * Defines the Aizen wand: five spell keys mapped to phrases from Cfg and to descriptions, a base
 * model list, and the spell setup. Setup delegates both the fallback lookup and the spell creation
 * to SoulReaperSetup, which is given the wand's name for the lookup. When no fallback comes back,
 * Setup returns false at once and logs nothing of its own. Each spell is then added with its
 * configured charges and recharge, a secret flag, and a list of game spell names, and the results
 * are written into voice.spells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal sealed class AizenWandDef : CustomWand
{
    /// <summary>
    /// These keys appear in Phrases, in SpellAbout, and in the matching Add call, which ties those
    /// three together.
    /// </summary>
    public const string KeyKurohitsugi = "AIZEN_KUROHITSUGI";
    public const string KeyRaikoho = "AIZEN_RAIKOHO";
    public const string KeyKyoka = "AIZEN_KYOKA_SUIGETSU";
    public const string KeyDanku = "AIZEN_DANKU";
    public const string KeyHogyoku = "AIZEN_HOGYOKU";

    public override string Id => "AizenWand";
    public override string NameKey => "AIZEN_WAND_NAME";
    public override string DisplayName => Cfg.AizenWandName.Value;
    public override Color Tint => new Color(0.72f, 0.62f, 0.86f, 1f);
    public override string Series => "Bleach";
    protected override Type KeepSpellType => null;

    public override Dictionary<string, string> Phrases()
    {
        return new Dictionary<string, string>
        {
            { KeyKurohitsugi, Cfg.AizenKurohitsugiPhrase.Value },
            { KeyRaikoho, Cfg.AizenRaikohoPhrase.Value },
            { KeyKyoka, Cfg.AizenKyokaPhrase.Value },
            { KeyDanku, Cfg.AizenDankuPhrase.Value },
            { KeyHogyoku, Cfg.AizenHogyokuPhrase.Value },
        };
    }

    public override Dictionary<string, string> SpellAbout()
    {
        return new Dictionary<string, string>
        {
            { KeyKurohitsugi, "A black coffin closes around the monster you aim at, then spears pierce it from every side." },
            { KeyRaikoho, "A crackling lightning cannon blasts through everything in a line and explodes at the end." },
            { KeyKyoka, "Monsters chase an illusion of you that runs off, while the real you turns invisible." },
            { KeyDanku, "A clear wall goes up in front of you, blocking monsters (and everyone) for a while." },
            { KeyHogyoku, "You transcend: pale wings, full health, and flight for a while." },
        };
    }

    protected override GameObject PickBase(Catalog catalog)
    {
        // All candidate base models are handed to SoulReaperSetup.PickBase as one list.
        return SoulReaperSetup.PickBase(catalog, new string[] { "PropWandOfIllusions", "PropWandOfMinorArcanes", "PropWandOfBasics" });
    }

    protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
    {
        // The wand name passed here is the only hint Fallback receives about which wand is asking.
        var fallback = SoulReaperSetup.Fallback(c, "Aizen Wand");
        if (fallback == null) return false;

        // The argument order differs from the other wand kits: the secret flag comes before the
        // list of game spell names.
        var kurohitsugi = SoulReaperSetup.Add<AizenKurohitsugiSpell>(tpl, c, fallback, "Kurohitsugi", KeyKurohitsugi, Cfg.AizenKurohitsugiCharges.Value, Cfg.AizenKurohitsugiRecharge.Value, false,
            new string[] { "SPELL_TEL_TELE_LOCK", "SPELL_TEL_TELE_BLAST" });
        var raikoho = SoulReaperSetup.Add<AizenRaikohoSpell>(tpl, c, fallback, "Raikoho", KeyRaikoho, Cfg.AizenRaikohoCharges.Value, Cfg.AizenRaikohoRecharge.Value, false,
            new string[] { "SPELL_ARC_LUX_ANA", "SPELL_FIR_BALLS" });
        var kyoka = SoulReaperSetup.Add<AizenKyokaSpell>(tpl, c, fallback, "Kyoka Suigetsu", KeyKyoka, Cfg.AizenKyokaCharges.Value, Cfg.AizenKyokaRecharge.Value, false,
            new string[] { "SPELL_ILL_DECOY", "SPELL_ILU_POOF" });
        var danku = SoulReaperSetup.Add<AizenDankuSpell>(tpl, c, fallback, "Danku", KeyDanku, Cfg.AizenDankuCharges.Value, Cfg.AizenDankuRecharge.Value, false,
            new string[] { "SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA" });
        // Hogyoku alone reads its secret flag from Cfg; the other four pass false.
        var hogyoku = SoulReaperSetup.Add<AizenHogyokuSpell>(tpl, c, fallback, "Hogyoku", KeyHogyoku, Cfg.AizenHogyokuCharges.Value, Cfg.AizenHogyokuRecharge.Value, Cfg.AizenHogyokuSecret.Value,
            new string[] { "SPELL_BLS_MERCI", "SPELL_BAS_UPDOG" });

        // The spells go in the same order as the Add calls, and this array replaces any earlier
        // voice.spells.
        voice.spells = new Spell[] { kurohitsugi, raikoho, kyoka, danku, hogyoku };
        return true;
    }
}
