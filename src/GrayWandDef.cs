/*
 * Defines the Gray wand: ids, a name from config, a pale blue tint, phrases from config and fixed
 * help texts for five Ice-Make techniques keyed by the Key constants. It relies on JinwooKit for
 * both the base prefab and each spell. JinwooKit.Add attaches each spell to the template with a
 * label, key, config charges and recharge, a flag and two catalog spell ids. Setup first fetches a
 * blueprint from the catalog. When none comes back, it logs an error and returns false with
 * nothing attached; otherwise, it installs the five components as the voice spell's list.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Gray Fullbuster's Ice-Make magic.
    internal sealed class GrayWandDef : CustomWand
    {
        /// <summary>
        /// Each key links a phrase, a help text and a spell component. A repeated key would make
        /// the Phrases or SpellAbout initializer throw.
        /// </summary>
        public const string KeyLance = "GRAY_ICE_MAKE_LANCE";
        public const string KeyFloor = "GRAY_ICE_MAKE_FLOOR";
        public const string KeyShield = "GRAY_ICE_MAKE_SHIELD";
        public const string KeyBridge = "GRAY_ICE_MAKE_BRIDGE";
        public const string KeyDevil = "GRAY_ICE_DEVIL_SLAYER";

        public override string Id => "GrayWand";
        public override string NameKey => "GRAY_WAND_NAME";
        public override string DisplayName => Cfg.GrayWandName.Value;
        /// <summary>
        /// Color channels run from 0 to 1, and alpha 1 is fully opaque.
        /// </summary>
        public override Color Tint => new Color(0.72f, 0.88f, 1f, 1f);
        public override string Series => "Other";

        protected override Type KeepSpellType => null;

        /// <summary>
        /// Built anew on each call from the current config values.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyLance, Cfg.GrayLancePhrase.Value }, { KeyFloor, Cfg.GrayFloorPhrase.Value },
                { KeyShield, Cfg.GrayShieldPhrase.Value }, { KeyBridge, Cfg.GrayBridgePhrase.Value },
                { KeyDevil, Cfg.GrayDevilPhrase.Value }
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyLance, "A volley of ice lances flies where you aim." },
                { KeyFloor, "The floor where you aim turns to slick ice: monsters on it keep slipping and falling." },
                { KeyShield, "A flower of ice in front of you blocks hits from the front." },
                { KeyBridge, "An ice bridge stretches out the way you look: walk across gaps or up to ledges." },
                { KeyDevil, "Black ice marks spread over you: your ice hits twice as hard for a while." }
            };
        }

        /// <summary>
        /// The base prefab comes entirely from JinwooKit.PickBase.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog) { return JinwooKit.PickBase(catalog); }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Four ids are offered with VENTO listed first, unlike the Gojo and Goku wands, which
            // list TELE_BLAST first.
            SpellData blueprint = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (blueprint == null)
            {
                Plugin.Log.LogError("Gray Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            GrayLanceSpell lance = JinwooKit.Add<GrayLanceSpell>(tpl, c, blueprint, "Ice Make: Lance", KeyLance,
                Cfg.GrayLanceCharges.Value, Cfg.GrayLanceRecharge.Value, false, "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            GrayFloorSpell floor = JinwooKit.Add<GrayFloorSpell>(tpl, c, blueprint, "Ice Make: Floor", KeyFloor,
                Cfg.GrayFloorCharges.Value, Cfg.GrayFloorRecharge.Value, false, "SPELL_TEL_TELE_LOCK", "SPELL_BAS_TEMPEST");
            GrayShieldSpell shield = JinwooKit.Add<GrayShieldSpell>(tpl, c, blueprint, "Ice Make: Shield", KeyShield,
                Cfg.GrayShieldCharges.Value, Cfg.GrayShieldRecharge.Value, false, "SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA");
            GrayBridgeSpell bridge = JinwooKit.Add<GrayBridgeSpell>(tpl, c, blueprint, "Ice Make: Bridge", KeyBridge,
                Cfg.GrayBridgeCharges.Value, Cfg.GrayBridgeRecharge.Value, false, "SPELL_BAS_UPDOG", "SPELL_TEL_TELE_LOCK");
            // Only Ice Devil Slayer takes its flag from config (Cfg.GrayDevilSecret). The four
            // Ice-Make spells pass false.
            GrayDevilSpell devil = JinwooKit.Add<GrayDevilSpell>(tpl, c, blueprint, "Ice Devil Slayer", KeyDevil,
                Cfg.GrayDevilCharges.Value, Cfg.GrayDevilRecharge.Value, Cfg.GrayDevilSecret.Value, "SPELL_BAS_TEMPEST", "SPELL_BLS_AEGIS");

            // This array becomes the voice spell's whole list, in the order the components were
            // added.
            voice.spells = new Spell[] { lance, floor, shield, bridge, devil };
            return true;
        }
    }
}
