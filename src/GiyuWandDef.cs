/*
 * Describes the Giyu wand as a CustomWand: fixed ids, a display name and phrases from config, a
 * blue tint and fixed help texts, each keyed by the five Key constants. Setup works on a template
 * object, the voice spell and a catalog. It takes a blueprint SpellData from the catalog, attaches
 * five spell components through DemonSlayerKit.Add, and installs them as the voice spell's list.
 * When no blueprint comes back, it logs an error and returns false before anything is attached.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Giyu's five water forms.
    internal sealed class GiyuWandDef : CustomWand
    {
        /// <summary>
        /// These five keys index both Phrases and SpellAbout, and Setup passes them to the spells.
        /// They must stay distinct, because a repeated key in a collection initializer makes Add
        /// throw ArgumentException.
        /// </summary>
        public const string KeyDance = "GIYU_FLOWING_DANCE";
        public const string KeyBasin = "GIYU_WATERFALL_BASIN";
        public const string KeyWhirlpool = "GIYU_WHIRLPOOL";
        public const string KeyStep = "GIYU_WATER_STEP";
        public const string KeyCalm = "GIYU_DEAD_CALM";

        public override string Id => "GiyuWand";
        public override string NameKey => "GIYU_WAND_NAME";
        /// <summary>
        /// Read from config on every access, so a changed setting shows up the next time the name
        /// is asked for.
        /// </summary>
        public override string DisplayName => Cfg.GiyuWandName.Value;
        public override Color Tint => new Color(0.65f, 0.78f, 1f, 1f);
        public override string Series => "DemonSlayer";

        protected override Type KeepSpellType => null;

        /// <summary>
        /// A new dictionary is built on each call from the current config values. Two keys may map
        /// to the same phrase text, since only keys must be unique.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyDance, Cfg.GiyuDancePhrase.Value }, { KeyBasin, Cfg.GiyuBasinPhrase.Value },
                { KeyWhirlpool, Cfg.GiyuWhirlpoolPhrase.Value }, { KeyStep, Cfg.GiyuStepPhrase.Value },
                { KeyCalm, Cfg.GiyuCalmPhrase.Value }
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyDance, "For a few seconds you slash again and again in front of you as you move." },
                { KeyBasin, "A crashing column of water comes down where you aim, stunning what's under it." },
                { KeyWhirlpool, "A whirlpool drags monsters and loose objects in and spins the ones in the middle." },
                { KeyStep, "Glide over the floor on running water: much faster and tireless." },
                { KeyCalm, "Perfect stillness: nothing can hurt you, and monsters that come close are cut down." }
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            return DemonSlayerSetup.Base(catalog, "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis");
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            SpellData blueprint = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE");
            if (blueprint == null)
            {
                Plugin.Log.LogError("Giyu Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }

            GiyuDanceSpell dance = DemonSlayerKit.Add<GiyuDanceSpell>(tpl, c, blueprint, "Flowing Dance",
                KeyDance, Cfg.GiyuDanceCharges.Value, Cfg.GiyuDanceRecharge.Value, false, "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST");
            GiyuBasinSpell basin = DemonSlayerKit.Add<GiyuBasinSpell>(tpl, c, blueprint, "Waterfall Basin",
                KeyBasin, Cfg.GiyuBasinCharges.Value, Cfg.GiyuBasinRecharge.Value, false, "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            GiyuWhirlpoolSpell whirl = DemonSlayerKit.Add<GiyuWhirlpoolSpell>(tpl, c, blueprint, "Whirlpool",
                KeyWhirlpool, Cfg.GiyuWhirlpoolCharges.Value, Cfg.GiyuWhirlpoolRecharge.Value, false, "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO");
            GiyuStepSpell step = DemonSlayerKit.Add<GiyuStepSpell>(tpl, c, blueprint, "Water Step",
                KeyStep, Cfg.GiyuStepCharges.Value, Cfg.GiyuStepRecharge.Value, false, "SPELL_BAS_UPDOG", "SPELL_ARC_BLINK");
            // Dead Calm is the only one of the five whose flag argument comes from config
            // (Cfg.GiyuCalmSecret). The other four pass false.
            GiyuCalmSpell calm = DemonSlayerKit.Add<GiyuCalmSpell>(tpl, c, blueprint, "Dead Calm",
                KeyCalm, Cfg.GiyuCalmCharges.Value, Cfg.GiyuCalmRecharge.Value, Cfg.GiyuCalmSecret.Value, "SPELL_BLS_AEGIS", "SPELL_BAS_VENTO");

            voice.spells = new Spell[] { dance, basin, whirl, step, calm };
            return true;
        }
    }
}
