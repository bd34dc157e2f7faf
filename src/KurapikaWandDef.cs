/*
 * Describes a five-spell chain wand that uses FriezaKitSetup for both its template prefab and its
 * spells. Setup gets a fallback spell data record first and returns false if it is missing. Each
 * spell is then added with two candidate source spell names, a display name, its key and config
 * charges and recharge. The voice spell's list is set last, in the order judgment, jail, holy,
 * dowsing, emperor.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Kurapika wand: five chain spells built through the shared FriezaKitSetup helpers.
    /// </summary>
    internal sealed class KurapikaWandDef : CustomWand
    {
        public override string Id { get { return "KurapikaWand"; } }
        public override string NameKey { get { return "KURAPIKA_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.KurapikaWandName.Value; } }
        public override Color Tint { get { return new Color(0.8f, 0.85f, 0.95f, 1f); } }
        /// <summary>
        /// The series is a fixed literal, unlike the display name, which is read from config.
        /// </summary>
        public override string Series { get { return "Other"; } }
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// The five keys link each phrase, description and spell data record. A duplicate would
        /// make Dictionary.Add throw, so they must stay distinct.
        /// </summary>
        public const string KeyJudgment = "KURAPIKA_JUDGMENT_CHAIN";
        public const string KeyJail = "KURAPIKA_CHAIN_JAIL";
        public const string KeyHoly = "KURAPIKA_HOLY_CHAIN";
        public const string KeyDowsing = "KURAPIKA_DOWSING_CHAIN";
        public const string KeyEmperor = "KURAPIKA_EMPEROR_TIME";

        public override Dictionary<string, string> Phrases()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyJudgment, Cfg.KurapikaJudgmentPhrase.Value);
            d.Add(KeyJail, Cfg.KurapikaJailPhrase.Value);
            d.Add(KeyHoly, Cfg.KurapikaHolyPhrase.Value);
            d.Add(KeyDowsing, Cfg.KurapikaDowsingPhrase.Value);
            d.Add(KeyEmperor, Cfg.KurapikaEmperorPhrase.Value);
            return d;
        }
        public override Dictionary<string, string> SpellAbout()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyJudgment, "A chain shoots out and its spike strikes the monster you aim at.");
            // The durations in these texts (8 and 15 seconds) are description only and are not set
            // anywhere in this file.
            d.Add(KeyJail, "Chains wrap the monster you aim at and hold it for 8 seconds.");
            d.Add(KeyHoly, "A glowing chain heals the teammate you look at (or you).");
            d.Add(KeyDowsing, "A pendulum hangs from your hand and swings toward the nearest loot, or the exit.");
            d.Add(KeyEmperor, "For 15 seconds chains lash out on their own at monsters near you, and you heal.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog) { return FriezaKitSetup.PickBase(catalog); }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // A null fallback stops Setup with false before any spell component exists on the
            // template.
            var baseD = FriezaKitSetup.Fallback(c, "Kurapika Wand");
            if (baseD == null) return false;
            // Several spells share candidate source names, for example the grab spell for
            // judgment, jail and emperor. Each call still makes its own component and data.
            var j = FriezaKitSetup.Add<KurapikaJudgmentSpell>(tpl, c, baseD, new[] { "SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST" }, "Judgment Chain", KeyJudgment, Cfg.KurapikaJudgmentCharges.Value, Cfg.KurapikaJudgmentRecharge.Value);
            var jail = FriezaKitSetup.Add<KurapikaJailSpell>(tpl, c, baseD, new[] { "SPELL_TEL_TELE_LOCK", "SPELL_ARC_GRAB_ANA" }, "Chain Jail", KeyJail, Cfg.KurapikaJailCharges.Value, Cfg.KurapikaJailRecharge.Value);
            var holy = FriezaKitSetup.Add<KurapikaHolySpell>(tpl, c, baseD, new[] { "SPELL_BLS_MERCI", "SPELL_BLS_AEGIS" }, "Holy Chain", KeyHoly, Cfg.KurapikaHolyCharges.Value, Cfg.KurapikaHolyRecharge.Value);
            var dow = FriezaKitSetup.Add<KurapikaDowsingSpell>(tpl, c, baseD, new[] { "SPELL_ILU_SCOUT", "SPELL_BAS_UPDOG" }, "Dowsing Chain", KeyDowsing, Cfg.KurapikaDowsingCharges.Value, Cfg.KurapikaDowsingRecharge.Value);
            // Only Emperor Time passes the secret flag from config, as the trailing argument.
            var em = FriezaKitSetup.Add<KurapikaEmperorSpell>(tpl, c, baseD, new[] { "SPELL_BLS_AEGIS", "SPELL_ARC_GRAB_ANA" }, "Emperor Time", KeyEmperor, Cfg.KurapikaEmperorCharges.Value, Cfg.KurapikaEmperorRecharge.Value, Cfg.KurapikaEmperorSecret.Value);
            // Setup returns true only after the list is set, and its order decides the order of
            // the spells in the voice spell.
            voice.spells = new Spell[] { j, jail, holy, dow, em };
            return true;
        }
    }
}
