/*
 * Describes a five-spell mist wand in terms of SanjiKit. PickBase forwards a list of candidate
 * prefab names to SanjiKit.PickBase. Setup checks that a fallback base spell exists, then adds
 * each component with SanjiKit.Add. Each call is given the template, catalog, fallback, display
 * name, key, configured charges and recharge, a secret flag, and two candidate spell names. The
 * five components then replace the VoiceSpell's spell list, in order.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using BC = YAPYAP.SpellChoice.SpellComponent.BaseColor;

namespace JujutsuWand
{
    /// <summary>
    /// Muichiro wand: five mist spells. It leaves prefab choice and per-spell setup to SanjiKit.
    /// </summary>
    internal sealed class MuichiroWandDef : CustomWand
    {
        public override string Id { get { return "MuichiroWand"; } }
        public override string NameKey { get { return "MUICHIRO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.MuichiroWandName.Value; } }
        public override Color Tint { get { return new Color(0.70f, 0.92f, 0.92f, 1f); } }
        public override string Series { get { return "DemonSlayer"; } }
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Each key links a config phrase, a description and the key given to SanjiKit.Add, so each
        /// must match in all three places.
        /// </summary>
        public const string KeySea = "MUICHIRO_SEA_OF_CLOUDS";
        public const string KeyFlow = "MUICHIRO_SHIFTING_FLOW";
        public const string KeyMist = "MUICHIRO_LINGERING_MIST";
        public const string KeyCloak = "MUICHIRO_MIST_CLOAK";
        public const string KeyClouds = "MUICHIRO_OBSCURING_CLOUDS";

        /// <summary>
        /// Builds the phrase map from current config values each time it is called.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string> {
                { KeySea, Cfg.MuichiroSeaPhrase.Value }, { KeyFlow, Cfg.MuichiroFlowPhrase.Value },
                { KeyMist, Cfg.MuichiroMistPhrase.Value }, { KeyCloak, Cfg.MuichiroCloakPhrase.Value },
                { KeyClouds, Cfg.MuichiroCloudsPhrase.Value } };
        }

        /// <summary>
        /// Descriptions are fixed text, keyed the same as the phrases.
        /// </summary>
        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string> {
                { KeySea, "A swirling haze forms where you aim and slashes everything inside it, again and again." },
                { KeyFlow, "A low, wide sweeping cut in front of you that knocks monsters down." },
                { KeyMist, "Mist settles where you aim; monsters inside lose their sight and stand lost." },
                { KeyCloak, "You and the players near you fade into mist; monsters lose track of you all." },
                { KeyClouds, "Thick fog fills the area: you vanish, and cuts strike out of the haze at every monster inside." } };
        }

        protected override GameObject PickBase(Catalog c)
        {
            // Candidate prefab names are passed to SanjiKit in the order given, with Basics first.
            return SanjiKit.PickBase(c, "PropWandOfBasics", "PropWandOfTelekinesis", "PropWandOfElements");
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Unlike the other wands, the fallback here is chosen from only three names, starting
            // with VENTO. If none resolves, the error is logged and Setup returns false.
            SpellData fallback = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_BLS_AEGIS");
            if (fallback == null) { Plugin.Log.LogError("Muichiro Wand: couldn't find any of the game's spells to base it on."); return false; }

            // Sea of Clouds and Obscuring Clouds both list TEMPEST first, so they may share the
            // same source data.
            MuichiroSeaSpell sea = SanjiKit.Add<MuichiroSeaSpell>(tpl, c, fallback, "Sea of Clouds",
                KeySea, Cfg.MuichiroSeaCharges.Value, Cfg.MuichiroSeaRecharge.Value, false,
                "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO");
            MuichiroFlowSpell flow = SanjiKit.Add<MuichiroFlowSpell>(tpl, c, fallback, "Shifting Flow",
                KeyFlow, Cfg.MuichiroFlowCharges.Value, Cfg.MuichiroFlowRecharge.Value, false,
                "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST");
            // Lingering Mist prefers the frost-lock data, then the scout data, then fallback.
            MuichiroMistSpell mist = SanjiKit.Add<MuichiroMistSpell>(tpl, c, fallback, "Lingering Mist",
                KeyMist, Cfg.MuichiroMistCharges.Value, Cfg.MuichiroMistRecharge.Value, false,
                "SPELL_ICE_LOCK_FROST", "SPELL_ILU_SCOUT");
            MuichiroCloakSpell cloak = SanjiKit.Add<MuichiroCloakSpell>(tpl, c, fallback, "Mist Cloak",
                KeyCloak, Cfg.MuichiroCloakCharges.Value, Cfg.MuichiroCloakRecharge.Value, false,
                "SPELL_ILU_SCOUT", "SPELL_BLS_AEGIS");
            // This is the only spell whose secret flag comes from config; the other four pass
            // false.
            MuichiroCloudsSpell clouds = SanjiKit.Add<MuichiroCloudsSpell>(tpl, c, fallback, "Obscuring Clouds",
                KeyClouds, Cfg.MuichiroCloudsCharges.Value, Cfg.MuichiroCloudsRecharge.Value, Cfg.MuichiroCloudsSecret.Value,
                "SPELL_BAS_TEMPEST", "SPELL_ILU_SCOUT");

            // Sets the voice spell's list to these five in this order; any component added above
            // but left out here would not be cast.
            voice.spells = new Spell[] { sea, flow, mist, cloak, clouds };
            return true;
        }
    }
}
