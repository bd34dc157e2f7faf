/*
 * Defines a five-spell wand tagged with the DemonSlayer series, shaped like PowerWandDef: PickBase
 * asks DemonSlayerSetup for a template wand, and Setup attaches five spell components through
 * DemonSlayerKit.Add and installs them as the voice spell's list. The key constants link each
 * spell's config phrase, its description and its component. If none of the three base spell codes
 * resolves, Setup logs an error and returns false before voice.spells is touched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    /// <summary>
    /// Five fire spells, built through DemonSlayerSetup and DemonSlayerKit rather than the EdwardKit helpers the Power
    /// wand uses.
    /// </summary>
    internal sealed class RengokuWandDef : CustomWand
    {
        /// <summary>
        /// The five keys must differ, since Phrases and SpellAbout insert them with Dictionary.Add,
        /// which throws on duplicates; each one is also passed to DemonSlayerKit.Add in Setup.
        /// </summary>
        public const string KeyUnknowing = "RENGOKU_UNKNOWING_FIRE";
        public const string KeyTiger = "RENGOKU_FLAME_TIGER";
        public const string KeyGuard = "RENGOKU_FLAME_GUARD";
        public const string KeyHeart = "RENGOKU_SET_YOUR_HEART_ABLAZE";
        public const string KeyPurgatory = "RENGOKU_RENGOKU";

        public override string Id { get { return "RengokuWand"; } }
        public override string NameKey { get { return "RENGOKU_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.RengokuWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.8f, 0.5f, 1f); } }
        public override string Series { get { return "DemonSlayer"; } }
        /// <summary>
        /// Setup builds the whole spell array itself, so none of the base wand's spells appears in
        /// it.
        /// </summary>
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyUnknowing, Cfg.RengokuUnknowingPhrase.Value);
            p.Add(KeyTiger, Cfg.RengokuTigerPhrase.Value);
            p.Add(KeyGuard, Cfg.RengokuGuardPhrase.Value);
            p.Add(KeyHeart, Cfg.RengokuHeartPhrase.Value);
            p.Add(KeyPurgatory, Cfg.RengokuPurgatoryPhrase.Value);
            return p;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var a = new Dictionary<string, string>();
            a.Add(KeyUnknowing, "Dash forward in a flash, cutting everything along the way in a streak of fire.");
            a.Add(KeyTiger, "A tiger of flame leaps from your blade and pounces where you aim, pinning monsters.");
            a.Add(KeyGuard, "A spinning wheel of fire in front of you blocks every attack and burns monsters.");
            a.Add(KeyHeart, "Every player near you heals and hits harder for a while.");
            a.Add(KeyPurgatory, "A blazing serpent of fire surges down the corridor, leaving everything burning.");
            return a;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Elements is tried first here, where the Power wand tries Basics first.
            return DemonSlayerSetup.Base(catalog, new[] { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" });
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // SPELL_FIR_MINE leads this list, and it also appears among the per-spell codes of all
            // five spells below.
            var baseData = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            if (baseData == null) { Plugin.Log.LogError("Rengoku Wand: couldn't find any of the game's spells to base it on."); return false; }

            // Same argument order as EdwardKit.Add: template, catalog, base data, display name,
            // key, config charges and recharge, a flag, then two spell codes for this spell.
            var unknowing = DemonSlayerKit.Add<RengokuUnknowingSpell>(tpl, c, baseData, "Unknowing Fire", KeyUnknowing, Cfg.RengokuUnknowingCharges.Value, Cfg.RengokuUnknowingRecharge.Value, false,
                "SPELL_ARC_BLINK", "SPELL_FIR_MINE");
            var tiger = DemonSlayerKit.Add<RengokuTigerSpell>(tpl, c, baseData, "Flame Tiger", KeyTiger, Cfg.RengokuTigerCharges.Value, Cfg.RengokuTigerRecharge.Value, false,
                "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
            var guard = DemonSlayerKit.Add<RengokuGuardSpell>(tpl, c, baseData, "Flame Guard", KeyGuard, Cfg.RengokuGuardCharges.Value, Cfg.RengokuGuardRecharge.Value, false,
                "SPELL_BLS_AEGIS", "SPELL_FIR_MINE");
            var heart = DemonSlayerKit.Add<RengokuHeartSpell>(tpl, c, baseData, "Set Your Heart Ablaze", KeyHeart, Cfg.RengokuHeartCharges.Value, Cfg.RengokuHeartRecharge.Value, false,
                "SPELL_BLS_MERCI", "SPELL_FIR_MINE");
            // The last spell is the only one whose flag comes from config, from the Purgatory
            // Secret setting; the four before it pass false.
            var purgatory = DemonSlayerKit.Add<RengokuPurgatorySpell>(tpl, c, baseData, "Rengoku", KeyPurgatory, Cfg.RengokuPurgatoryCharges.Value, Cfg.RengokuPurgatoryRecharge.Value, Cfg.RengokuPurgatorySecret.Value,
                "SPELL_FIR_MINE", "SPELL_BAS_TEMPEST");

            // Array order matches the key order used in Phrases and SpellAbout.
            voice.spells = new YAPYAP.Spell[] { unknowing, tiger, guard, heart, purgatory };
            return true;
        }
    }
}
