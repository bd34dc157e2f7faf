/*
 * Defines the Goku wand: ids, a name from config, an orange tint, phrases from config and fixed
 * help texts keyed by five Key constants. PickBase passes three prefab names to GokuKit.PickBase.
 * Setup fetches a blueprint and a separate shock SpellData from the catalog. It then adds each
 * technique through GokuKit.Add with its label, key, config charges and recharge, a flag, an
 * optional SpellData and two catalog spell ids, and installs the five components as the voice
 * spell's list. With no blueprint, it logs and returns false before adding anything.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Goku's canon powers.
    internal sealed class GokuWandDef : CustomWand
    {
        /// <summary>
        /// These keys must stay distinct, because Phrases and SpellAbout use them in collection
        /// initializers, where a repeated key throws.
        /// </summary>
        public const string KeyKame = "GOKU_KAMEHAMEHA";
        public const string KeyFist = "GOKU_DRAGON_FIST";
        public const string KeyTransmission = "GOKU_INSTANT_TRANSMISSION";
        public const string KeyKaioken = "GOKU_KAIOKEN";
        public const string KeyBomb = "GOKU_SPIRIT_BOMB";

        public override string Id => "GokuWand";
        public override string NameKey => "GOKU_WAND_NAME";
        public override string DisplayName => Cfg.GokuWandName.Value;
        /// <summary>
        /// Channels are floats from 0 to 1, and alpha 1 makes the tint fully opaque; a new Color is
        /// made on each read.
        /// </summary>
        public override Color Tint => new Color(1f, 0.72f, 0.35f, 1f);
        public override string Series => "DragonBall";

        protected override Type KeepSpellType => null;

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyKame, Cfg.GokuKamehamehaPhrase.Value }, { KeyFist, Cfg.GokuFistPhrase.Value },
                { KeyTransmission, Cfg.GokuTransmissionPhrase.Value }, { KeyKaioken, Cfg.GokuKaiokenPhrase.Value },
                { KeyBomb, Cfg.GokuSpiritBombPhrase.Value }
            };
        }

        /// <summary>
        /// Fixed help text, built fresh on each call; only Phrases follows config.
        /// </summary>
        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyKame, "Gather energy in your hands, then pour out a blue beam that follows your aim." },
                { KeyFist, "Dash forward wrapped in a golden coil of light, smashing everything in your path." },
                { KeyTransmission, "Vanish and appear beside the teammate you are looking toward." },
                { KeyKaioken, "A red aura: faster, and this wand hits harder, for a little health." },
                { KeyBomb, "Raise a giant ball of energy over your head, then hurl it where you aim." }
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            return GokuKit.PickBase(catalog, "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis");
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Four spell ids are offered for the blueprint. A null result is the only case that
            // stops Setup.
            SpellData blueprint = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (blueprint == null)
            {
                Plugin.Log.LogError("Goku Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // shock is passed on unchecked, so GokuKit.Add gets null when neither spell exists.
            // Transmission and Kaio-ken always get null.
            SpellData shock = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            GokuKamehamehaSpell beam = GokuKit.Add<GokuKamehamehaSpell>(tpl, c, blueprint, "Kamehameha", KeyKame,
                Cfg.GokuKamehamehaCharges.Value, Cfg.GokuKamehamehaRecharge.Value, false, shock, "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            GokuDragonFistSpell fist = GokuKit.Add<GokuDragonFistSpell>(tpl, c, blueprint, "Dragon Fist", KeyFist,
                Cfg.GokuFistCharges.Value, Cfg.GokuFistRecharge.Value, false, shock, "SPELL_ARC_BLINK", "SPELL_TEL_TELE_BLAST");
            GokuTransmissionSpell transmission = GokuKit.Add<GokuTransmissionSpell>(tpl, c, blueprint, "Instant Transmission", KeyTransmission,
                Cfg.GokuTransmissionCharges.Value, Cfg.GokuTransmissionRecharge.Value, false, null, "SPELL_ARC_BLINK", "SPELL_TEL_TELE_LOCK");
            GokuKaiokenSpell kaioken = GokuKit.Add<GokuKaiokenSpell>(tpl, c, blueprint, "Kaio-ken", KeyKaioken,
                Cfg.GokuKaiokenCharges.Value, Cfg.GokuKaiokenRecharge.Value, false, null, "SPELL_BAS_UPDOG", "SPELL_BAS_TEMPEST");
            // Spirit Bomb is the one call whose flag argument comes from config
            // (Cfg.GokuSpiritBombSecret). The other four pass false.
            GokuSpiritBombSpell bomb = GokuKit.Add<GokuSpiritBombSpell>(tpl, c, blueprint, "Spirit Bomb", KeyBomb,
                Cfg.GokuSpiritBombCharges.Value, Cfg.GokuSpiritBombRecharge.Value, Cfg.GokuSpiritBombSecret.Value, shock, "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");

            // This new array replaces voice.spells outright, listing the five components in the
            // order they were added.
            voice.spells = new Spell[] { beam, fist, transmission, kaioken, bomb };
            return true;
        }
    }
}
