/*
 * Defines a five-spell wand in which each spell is added through CharizardKitSetup.Add. Each call
 * gets a shared fallback SpellData, its own pair of spell names and an optional extra SpellData.
 * Phrases and SpellAbout give each Key constant its phrase from Cfg and a fixed description, using
 * the same keys Setup passes when adding the spells. Setup returns false before adding any
 * component if no fallback is found. Otherwise it looks up two extra SpellData values, adds the
 * five spells and installs them on voice.spells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Alakazam Wand. Five spells built on the game's telekinesis,
    /// astral and shield spells, tinted gold.</summary>
    internal sealed class AlakazamWandDef : CustomWand
    {
        /// <summary>
        /// These keys link Phrases, SpellAbout and the key argument of each Add call in Setup.
        /// </summary>
        public const string KeyPsychic = "ALAKAZAM_PSYCHIC";
        public const string KeyFuture = "ALAKAZAM_FUTURE_SIGHT";
        public const string KeyTeleport = "ALAKAZAM_TELEPORT";
        public const string KeyReflect = "ALAKAZAM_REFLECT";
        public const string KeySwitch = "ALAKAZAM_ALLY_SWITCH";

        public override string Id => "AlakazamWand";
        public override string NameKey => "ALAKAZAM_WAND_NAME";
        public override string DisplayName => Cfg.AlakazamWandName.Value;
        public override Color Tint => new Color(0.95f, 0.8f, 0.35f); // gold
        public override string Series => "Pokemon";

        protected override Type KeepSpellType => null;

        /// <summary>
        /// A new dictionary is built on every call, so current config phrases are read each time.
        /// </summary>
        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyPsychic, Cfg.AlakazamPsychicPhrase.Value },
            { KeyFuture, Cfg.AlakazamFuturePhrase.Value },
            { KeyTeleport, Cfg.AlakazamTeleportPhrase.Value },
            { KeyReflect, Cfg.AlakazamReflectPhrase.Value },
            { KeySwitch, Cfg.AlakazamSwitchPhrase.Value }
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyPsychic, "Lift the monster or object you look at into the air with your mind, then hurl it wherever you look." },
            { KeyFuture, "Mark a spot with a glowing sigil. A few seconds later it explodes." },
            { KeyTeleport, "Blink across the floor to the teammate you're looking toward, or the nearest one." },
            { KeyReflect, "A wall of shimmering glass rises in front of you, blocking monsters and attacks for a while." },
            { KeySwitch, "Swap places with the teammate you're looking toward, however far away or behind walls they are." }
        };

        /// <summary>
        /// The telekinesis prop is tried first here, ahead of the basics and elements props.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
            => CharizardKitSetup.Base(catalog, "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements");

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Four candidate names widen the search; a null result from all of them stops Setup
            // before any component is added.
            SpellData fallback = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (fallback == null)
            {
                Plugin.Log.LogError("Alakazam Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // This is not null-checked, so if neither name is found, blink is null, the same value
            // Teleport, Reflect and Ally Switch receive explicitly.
            SpellData blink = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            // deny is handed only to Future Sight; like blink, it can be null.
            SpellData deny = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
            // Each spell gets its own two-name array, separate from the shared fallback; for
            // Psychic the array is SPELL_TEL_TELE_FLOAT, then SPELL_TEL_TELE_LOCK.
            AlakazamPsychicSpell psychic = CharizardKitSetup.Add<AlakazamPsychicSpell>(tpl, c, fallback,
                new string[] { "SPELL_TEL_TELE_FLOAT", "SPELL_TEL_TELE_LOCK" }, "Psychic", KeyPsychic,
                Cfg.AlakazamPsychicCharges.Value, Cfg.AlakazamPsychicRecharge.Value, blink, false);
            AlakazamFutureSightSpell future = CharizardKitSetup.Add<AlakazamFutureSightSpell>(tpl, c, fallback,
                new string[] { "SPELL_ARC_ASTRAL_EYES", "SPELL_ARC_LUX_ANA" }, "Future Sight", KeyFuture,
                Cfg.AlakazamFutureCharges.Value, Cfg.AlakazamFutureRecharge.Value, deny, false);
            AlakazamTeleportSpell teleport = CharizardKitSetup.Add<AlakazamTeleportSpell>(tpl, c, fallback,
                new string[] { "SPELL_ARC_TELE_PORT_ANA", "SPELL_ARC_BLINK" }, "Teleport", KeyTeleport,
                Cfg.AlakazamTeleportCharges.Value, Cfg.AlakazamTeleportRecharge.Value, null, false);
            AlakazamReflectSpell reflect = CharizardKitSetup.Add<AlakazamReflectSpell>(tpl, c, fallback,
                new string[] { "SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA" }, "Reflect", KeyReflect,
                Cfg.AlakazamReflectCharges.Value, Cfg.AlakazamReflectRecharge.Value, null, false);
            // Only Ally Switch passes a config flag in the final bool slot; the other four pass
            // false.
            AlakazamAllySwitchSpell switchSpell = CharizardKitSetup.Add<AlakazamAllySwitchSpell>(tpl, c, fallback,
                new string[] { "SPELL_ARC_SWAP", "SPELL_ARC_BLINK" }, "Ally Switch", KeySwitch,
                Cfg.AlakazamSwitchCharges.Value, Cfg.AlakazamSwitchRecharge.Value, null, Cfg.AlakazamSwitchSecret.Value);
            // The five components replace the voice spell's list in the same order as the keys.
            voice.spells = new Spell[] { psychic, future, teleport, reflect, switchSpell };
            return true;
        }
    }
}
