/*
 * Builds a five-spell wand for the Bleach series and hands the repeated work to SoulReaperSetup.
 * PickBase passes a preferred prefab list to the shared picker. Setup gets fallback SpellData and
 * returns false when there is none. It then adds one spell per key, passing the display name, key,
 * config charges and recharge, a flag, and two spell data names. Finally it replaces the voice
 * spell's list with the five results.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // =========================================================================
    // KENPACHI WAND — Nozarashi slash, spiritual pressure, bells of calm, the
    // eyepatch, Bankai berserker.
    // =========================================================================
    internal sealed class KenpachiWandDef : CustomWand
    {
        public const string KeyNozarashi = "KENPACHI_NOZARASHI";
        public const string KeyPressure  = "KENPACHI_SPIRITUAL_PRESSURE";
        public const string KeyBells     = "KENPACHI_BELLS";
        public const string KeyEyepatch  = "KENPACHI_EYEPATCH_OFF";
        public const string KeyBankai    = "KENPACHI_BANKAI";

        public override string Id => "KenpachiWand";
        public override string NameKey => "KENPACHI_WAND_NAME";
        public override string DisplayName => Cfg.KenpachiWandName.Value;
        public override Color Tint => new Color(0.86f, 0.78f, 0.5f, 1f);
        /// <summary>
        /// Overrides the series this wand is grouped under.
        /// </summary>
        public override string Series => "Bleach";
        protected override Type KeepSpellType => null;                  // built entirely in Setup
        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyNozarashi, Cfg.KenpachiNozarashiPhrase.Value },
            { KeyPressure,  Cfg.KenpachiPressurePhrase.Value },
            { KeyBells,     Cfg.KenpachiBellsPhrase.Value },
            { KeyEyepatch,  Cfg.KenpachiEyepatchPhrase.Value },
            { KeyBankai,    Cfg.KenpachiBankaiPhrase.Value },
        };
        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyNozarashi, "One huge two-handed cleave in front of you that splits objects and flattens monsters." },
            { KeyPressure,  "Your spiritual pressure flares: monsters near you that can see you freeze in fear." },
            { KeyBells,     "The bells in your hair ring: monsters near you come after you instead of your teammates, and you take less damage." },
            { KeyEyepatch,  "Take off the eyepatch: this wand's spells hit harder and you move faster for a while." },
            { KeyBankai,    "A red-glowing berserker form: you smash everything around you over and over, faster and tougher." },
        };

        protected override GameObject PickBase(Catalog catalog)
        {
            // The names are passed in preference order to the shared picker, so changing the order
            // changes which prefab is preferred.
            return SoulReaperSetup.PickBase(catalog, new[] { "PropWandOfDestruction", "PropWandOfTelekinesis", "PropWandOfBasics" });
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // The wand name is passed to the helper. A null result stops Setup before any spell
            // component is added.
            SpellData fb = SoulReaperSetup.Fallback(c, "Kenpachi Wand");
            if (fb == null) return false;

            // For each call, the boolean argument comes after charges and recharge, and the
            // trailing strings are spell data names handed to the helper.
            var nozarashi = SoulReaperSetup.Add<KenpachiNozarashiSpell>(tpl, c, fb, "Nozarashi", KeyNozarashi,
                Cfg.KenpachiNozarashiCharges.Value, Cfg.KenpachiNozarashiRecharge.Value, false,
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            var pressure  = SoulReaperSetup.Add<KenpachiPressureSpell>(tpl, c, fb, "Spiritual Pressure", KeyPressure,
                Cfg.KenpachiPressureCharges.Value, Cfg.KenpachiPressureRecharge.Value, false,
                "SPELL_TEL_TELE_LOCK", "SPELL_BAS_TEMPEST");
            var bells     = SoulReaperSetup.Add<KenpachiBellsSpell>(tpl, c, fb, "Bells", KeyBells,
                Cfg.KenpachiBellsCharges.Value, Cfg.KenpachiBellsRecharge.Value, false,
                "SPELL_ILU_ECHO_ME", "SPELL_BLS_AEGIS");
            var eyepatch  = SoulReaperSetup.Add<KenpachiEyepatchSpell>(tpl, c, fb, "Eyepatch Off", KeyEyepatch,
                Cfg.KenpachiEyepatchCharges.Value, Cfg.KenpachiEyepatchRecharge.Value, false,
                "SPELL_FIR_LEGS", "SPELL_BLS_AEGIS");
            // Only Bankai takes its boolean from config (KenpachiBankaiSecret); the other four
            // pass false.
            var bankai    = SoulReaperSetup.Add<KenpachiBankaiSpell>(tpl, c, fb, "Bankai", KeyBankai,
                Cfg.KenpachiBankaiCharges.Value, Cfg.KenpachiBankaiRecharge.Value, Cfg.KenpachiBankaiSecret.Value,
                "SPELL_FIR_MINE", "SPELL_BAS_TEMPEST");

            // The base wand's voice spells are replaced by these five components in this order.
            voice.spells = new Spell[] { nozarashi, pressure, bells, eyepatch, bankai };
            return true;
        }
    }
}
