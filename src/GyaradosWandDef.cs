/*
 * Defines a voice-cast wand with five Pokemon water spells, each tied to a GYARADOS_* key that
 * Phrases maps to a spoken phrase from the config and SpellAbout maps to a description. PickBase
 * chooses the template prefab through CharizardKitSetup.Base from three named wand props. Setup
 * then attaches the five spell components to that template through CharizardKitSetup.Add and
 * installs them, in one fixed order, as the VoiceSpell's spell list. The name, phrases, charges,
 * recharge times and the Twister secret flag are read from Cfg each time these members run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    ///  The Gyarados Wand: five Pokemon water moves. Charges live in the config file, no battery.
    ///
    ///   Hydro Pump:  a straight jet of water that shoves back everything it hits.
    ///   Dragon Dance: a few seconds of a faster you, and a harder hitting water cast.
    ///   Intimidate:   a roar that makes monsters around you cower for a few seconds.
    ///   Waterfall:    a column of water under you that carries you up.
    ///   Twister:      one tornado, wanders toward monsters, sucking them in and spinning them.
    /// </summary>
    internal sealed class GyaradosWandDef : CustomWand
    {
        public override string Id => "GyaradosWand";
        public override string NameKey => "GYARADOS_WAND_NAME";
        public override string DisplayName => Cfg.GyaradosWandName.Value;
        public override Color Tint => new Color(0.30f, 0.55f, 0.95f);
        public override string Series => "Pokemon";

        public const string KeyPump = "GYARADOS_HYDRO_PUMP";
        public const string KeyDance = "GYARADOS_DRAGON_DANCE";
        public const string KeyIntimidate = "GYARADOS_INTIMIDATE";
        public const string KeyWaterfall = "GYARADOS_WATERFALL";
        public const string KeyTwister = "GYARADOS_TWISTER";

        /// <summary>
        /// Returns null for the keep type; Setup assigns a fresh array to voice.spells rather than
        /// appending to an existing one.
        /// </summary>
        protected override Type KeepSpellType => null;

        /// <summary>
        /// Each key here is also passed to its spell in Setup and used in SpellAbout, so the three
        /// places must stay in step when a spell is added or renamed.
        /// </summary>
        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyPump, Cfg.GyaradosPumpPhrase.Value },
            { KeyDance, Cfg.GyaradosDancePhrase.Value },
            { KeyIntimidate, Cfg.GyaradosIntimidatePhrase.Value },
            { KeyWaterfall, Cfg.GyaradosWaterfallPhrase.Value },
            { KeyTwister, Cfg.GyaradosTwisterPhrase.Value }
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyPump, "A crushing jet of water blasts from your wand, shoving back everything it hits." },
            { KeyDance, "A wild dance of red and blue ribbons: you move faster and your water hits harder for a while." },
            { KeyIntimidate, "You let out a terrible roar. Monsters around you cower and back away for a few seconds." },
            { KeyWaterfall, "A column of water bursts up under you and carries you up onto ledges and over gaps." },
            { KeyTwister, "A tornado of water touches down and wanders toward monsters, sucking them in and spinning them." }
        };

        protected override GameObject PickBase(Catalog catalog)
            => CharizardKitSetup.Base(catalog, "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis");

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Passed to every Add call along with that spell's own pair of source names. A null
            // result means none of the four listed spells exists, and Setup stops with false
            // before adding any component to the template.
            var baseData = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (baseData == null)
            {
                Plugin.Log.LogError("Gyarados Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // Only the Twister call uses burstBase, and it may be null when neither listed spell
            // exists.
            var burstBase = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            // Each Add call takes the template, the catalog, baseData, two source spell names, the
            // display name, the key, and the charge and recharge values from Cfg.
            var spPump = CharizardKitSetup.Add<GyaradosHydroPumpSpell>(tpl, c, baseData,
                new[] { "SPELL_GRS_PISS_YUK", "SPELL_BAS_VENTO" }, "Hydro Pump", KeyPump,
                Cfg.GyaradosPumpCharges.Value, Cfg.GyaradosPumpRecharge.Value, null, false);
            var spDance = CharizardKitSetup.Add<GyaradosDragonDanceSpell>(tpl, c, baseData,
                new[] { "SPELL_FIR_LEGS", "SPELL_BLS_AEGIS" }, "Dragon Dance", KeyDance,
                Cfg.GyaradosDanceCharges.Value, Cfg.GyaradosDanceRecharge.Value, null, false);
            var spIntimidate = CharizardKitSetup.Add<GyaradosIntimidateSpell>(tpl, c, baseData,
                new[] { "SPELL_ILU_ECHO_ME", "SPELL_BAS_TEMPEST" }, "Intimidate", KeyIntimidate,
                Cfg.GyaradosIntimidateCharges.Value, Cfg.GyaradosIntimidateRecharge.Value, null, false);
            var spWaterfall = CharizardKitSetup.Add<GyaradosWaterfallSpell>(tpl, c, baseData,
                new[] { "SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG" }, "Waterfall", KeyWaterfall,
                Cfg.GyaradosWaterfallCharges.Value, Cfg.GyaradosWaterfallRecharge.Value, null, false);
            // Twister is the only call that passes burstBase and a config value in the last two
            // arguments; the other four pass null and false there.
            var spTwister = CharizardKitSetup.Add<GyaradosTwisterSpell>(tpl, c, baseData,
                new[] { "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO" }, "Twister", KeyTwister,
                Cfg.GyaradosTwisterCharges.Value, Cfg.GyaradosTwisterRecharge.Value,
                burstBase, Cfg.GyaradosTwisterSecret.Value);
            // This array fixes the order of the five spells in the voice spell's list; returning
            // true reports that the wand was built.
            voice.spells = new Spell[] { spPump, spDance, spIntimidate, spWaterfall, spTwister };
            return true;
        }
    }
}
