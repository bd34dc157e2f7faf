/*
 * Defines a five-spell wand whose spoken phrases, help texts and spell components are all tied
 * together by the five Key constants. Phrases and SpellAbout map each key to its phrase from Cfg
 * and to a fixed description. Setup adds one spell component per key to the template through
 * SanjiKit.Add, seeding all five from a single shared source SpellData. If no source is found,
 * Setup returns false before adding anything; otherwise it fills voice.spells in the order Air,
 * Chaos, Leg, Compass, Annihilation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Akaza Wand. Five spells built on the game's own spells:
    /// Air Type pushes whatever you're aiming at; Leg Stance sweeps the
    /// monsters around you.</summary>
    internal sealed class AkazaWandDef : CustomWand
    {
        /// <summary>
        /// Each key appears in three places: in Phrases, in SpellAbout and as the key argument in
        /// Setup, so all three must stay in step when one changes.
        /// </summary>
        public const string KeyAir = "AKAZA_AIR_TYPE";
        public const string KeyChaos = "AKAZA_CHAOTIC_TYPE";
        public const string KeyLeg = "AKAZA_LEG_STANCE";
        public const string KeyCompass = "AKAZA_COMPASS_NEEDLE";
        public const string KeyAnnihilation = "AKAZA_ANNIHILATION_TYPE";

        public override string Id => "AkazaWand";
        public override string NameKey => "AKAZA_WAND_NAME";
        /// <summary>
        /// This is expression-bodied, so the name is read from config on every access instead of
        /// being cached.
        /// </summary>
        public override string DisplayName => Cfg.AkazaWandName.Value;
        public override Color Tint => new Color(0.85f, 0.62f, 0.78f); // plum/powder
        public override string Series => "DemonSlayer";

        protected override Type KeepSpellType => null;

        /// <summary>
        /// A new dictionary is built on every call, so phrase changes in config take effect on the
        /// next call.
        /// </summary>
        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyAir, Cfg.AkazaAirPhrase.Value },
            { KeyChaos, Cfg.AkazaChaosPhrase.Value },
            { KeyLeg, Cfg.AkazaLegPhrase.Value },
            { KeyCompass, Cfg.AkazaCompassPhrase.Value },
            { KeyAnnihilation, Cfg.AkazaAnnihilationPhrase.Value }
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyAir, "A punch that fires a shockwave of compressed air at what you aim at." },
            { KeyChaos, "A flurry of punches in every direction, in waves, hitting everything around you." },
            { KeyLeg, "A low sweeping kick that knocks the monsters around you off their feet." },
            { KeyCompass, "A snowflake compass under your feet points at every monster near you." },
            { KeyAnnihilation, "An all-out barrage of blows on every monster around you, ending in one huge shockwave." }
        };

        protected override GameObject PickBase(Catalog catalog)
            => SanjiKit.PickBase(catalog, "PropWandOfBasics", "PropWandOfTelekinesis", "PropWandOfElements");

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // This is null only when the catalog yields none of the three named spells; the one
            // result seeds all five spells below.
            SpellData src = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_BLS_AEGIS");
            if (src == null)
            {
                Plugin.Log.LogError("Akaza Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // The trailing two names differ from spell to spell while src stays shared; the bool
            // argument is false here and for the next three spells.
            AkazaAirSpell air = SanjiKit.Add<AkazaAirSpell>(tpl, c, src, "Air Type", KeyAir,
                Cfg.AkazaAirCharges.Value, Cfg.AkazaAirRecharge.Value, false,
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            AkazaChaosSpell chaos = SanjiKit.Add<AkazaChaosSpell>(tpl, c, src, "Chaotic Type", KeyChaos,
                Cfg.AkazaChaosCharges.Value, Cfg.AkazaChaosRecharge.Value, false,
                "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST");
            AkazaLegSpell leg = SanjiKit.Add<AkazaLegSpell>(tpl, c, src, "Leg Stance", KeyLeg,
                Cfg.AkazaLegCharges.Value, Cfg.AkazaLegRecharge.Value, false,
                "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST");
            AkazaCompassSpell compass = SanjiKit.Add<AkazaCompassSpell>(tpl, c, src, "Compass Needle", KeyCompass,
                Cfg.AkazaCompassCharges.Value, Cfg.AkazaCompassRecharge.Value, false,
                "SPELL_ILU_SCOUT", "SPELL_BLS_AEGIS");
            // This is the only spell that puts a config value in the bool slot where the other
            // four pass false.
            AkazaAnnihilationSpell annihilation = SanjiKit.Add<AkazaAnnihilationSpell>(tpl, c, src,
                "Annihilation Type", KeyAnnihilation, Cfg.AkazaAnnihilationCharges.Value,
                Cfg.AkazaAnnihilationRecharge.Value, Cfg.AkazaAnnihilationSecret.Value,
                "SPELL_BAS_TEMPEST", "SPELL_FIR_MINE");
            // The voice spell's list is replaced outright with these five components, in this
            // order.
            voice.spells = new Spell[] { air, chaos, leg, compass, annihilation };
            return true;
        }
    }
}
