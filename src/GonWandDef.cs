/*
 * Defines the Gon wand: ids, a name from config, a green tint, phrases from config and fixed help
 * texts for five techniques keyed by the Key constants. It reuses FriezaKitSetup for the base
 * prefab, the fallback blueprint and each spell. Every FriezaKitSetup.Add call gets two catalog
 * spell ids, a label, a key, config charges and recharge, and two flags. Setup installs the five
 * components as the voice spell's list only after all five calls have run.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Gon's techniques.
    internal sealed class GonWandDef : CustomWand
    {
        /// <summary>
        /// These keys are shared by Phrases, SpellAbout and Setup. Each must appear only once per
        /// dictionary, or the initializer's Add throws.
        /// </summary>
        public const string KeyRock = "GON_ROCK";
        public const string KeyPaper = "GON_PAPER";
        public const string KeyScissors = "GON_SCISSORS";
        public const string KeyZetsu = "GON_ZETSU";
        public const string KeyAdult = "GON_ADULT_FORM";

        public override string Id => "GonWand";
        public override string NameKey => "GON_WAND_NAME";
        /// <summary>
        /// Looked up in config on each read.
        /// </summary>
        public override string DisplayName => Cfg.GonWandName.Value;
        public override Color Tint => new Color(0.7f, 0.95f, 0.65f, 1f);
        public override string Series => "Other";

        protected override Type KeepSpellType => null;

        /// <summary>
        /// A new dictionary is built on each call, so phrase edits in config appear on the next
        /// call.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyRock, Cfg.GonRockPhrase.Value }, { KeyPaper, Cfg.GonPaperPhrase.Value },
                { KeyScissors, Cfg.GonScissorsPhrase.Value }, { KeyZetsu, Cfg.GonZetsuPhrase.Value },
                { KeyAdult, Cfg.GonAdultPhrase.Value }
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyRock, "Gather aura into your fist, then punch: a huge blow to what's in front of you." },
                { KeyPaper, "Throw a ball of aura that explodes where it hits." },
                { KeyScissors, "Sweep a blade of aura in front of you; monsters it cuts stagger." },
                { KeyZetsu, "Hide your presence: monsters lose track of you for 15 seconds." },
                { KeyAdult, "Grow up for 15 seconds: bigger, faster, and every punch is a crater." }
            };
        }

        protected override GameObject PickBase(Catalog catalog) { return FriezaKitSetup.PickBase(catalog); }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // A null blueprint ends Setup with false before any spell is added. Only
            // FriezaKitSetup.Fallback gets the label.
            SpellData blueprint = FriezaKitSetup.Fallback(c, "Gon Wand");
            if (blueprint == null) return false;
            // Each call lists its own two catalog ids. Rock and Scissors use the same pair in
            // opposite order.
            GonRockSpell rock = FriezaKitSetup.Add<GonRockSpell>(tpl, c, blueprint, new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" },
                "Rock", KeyRock, Cfg.GonRockCharges.Value, Cfg.GonRockRecharge.Value, false, false);
            GonPaperSpell paper = FriezaKitSetup.Add<GonPaperSpell>(tpl, c, blueprint, new[] { "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST" },
                "Paper", KeyPaper, Cfg.GonPaperCharges.Value, Cfg.GonPaperRecharge.Value, false, false);
            GonScissorsSpell scissors = FriezaKitSetup.Add<GonScissorsSpell>(tpl, c, blueprint, new[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" },
                "Scissors", KeyScissors, Cfg.GonScissorsCharges.Value, Cfg.GonScissorsRecharge.Value, false, false);
            GonZetsuSpell zetsu = FriezaKitSetup.Add<GonZetsuSpell>(tpl, c, blueprint, new[] { "SPELL_ILU_SCOUT", "SPELL_ARC_BLINK" },
                "Zetsu", KeyZetsu, Cfg.GonZetsuCharges.Value, Cfg.GonZetsuRecharge.Value, false, false);
            // Adult Form alone reads its first flag from config (Cfg.GonAdultSecret). The second
            // flag is false in every call in this file.
            GonAdultSpell adult = FriezaKitSetup.Add<GonAdultSpell>(tpl, c, blueprint, new[] { "SPELL_BLS_AEGIS", "SPELL_BAS_TEMPEST" },
                "Adult Form", KeyAdult, Cfg.GonAdultCharges.Value, Cfg.GonAdultRecharge.Value, Cfg.GonAdultSecret.Value, false);

            // A new array replaces voice.spells, and its order matches the order the components
            // were added.
            voice.spells = new Spell[] { rock, paper, scissors, zetsu, adult };
            return true;
        }
    }
}
