/*
 * Builds the Tanjiro wand with five voice-cast spells. Shared key constants tie each spell's
 * configurable phrase and fixed description to its data. Choosing the base prefab is handed to
 * TanjiroShared.VoiceBase with a list of preferred wand names. Setup first requires a fallback
 * donor spell and returns false if none is found. It then creates every spell through
 * NoelleKit.Add, passing the shared fallback, the spell's name, key, charges, recharge, secret
 * flag and preferred donors. The results are stored on the voice spell.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand {
    // ============================  TANJIRO KAMADO  (Demon Slayer: Kimetsu no Yaiba) ============================

    internal sealed class TanjiroWandDef : CustomWand {
        /// <summary>
        /// Each key must match between Phrases, SpellAbout and the NoelleKit.Add calls, since it
        /// links a phrase to one spell.
        /// </summary>
        public const string KeyWaterWheel = "TANJIRO_WATER_WHEEL";
        public const string KeyStrikingTide = "TANJIRO_STRIKING_TIDE";
        public const string KeyConstantFlux = "TANJIRO_CONSTANT_FLUX";
        public const string KeyScentTrack = "TANJIRO_SCENT_TRACK";
        public const string KeyHinokamiKagura = "TANJIRO_HINOKAMI_KAGURA";

        public override string Id { get { return "TanjiroWand"; } }
        public override string NameKey { get { return "TANJIRO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.TanjiroWandName.Value; } }
        public override Color Tint { get { return new Color(0.55f, 0.85f, 0.75f, 1f); } }
        public override string Series { get { return "DemonSlayer"; } }
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// A new dictionary is returned on each call, with the phrase values read from config at
        /// that moment.
        /// </summary>
        public override Dictionary<string, string> Phrases() {
            return new Dictionary<string, string> {
                { KeyWaterWheel, Cfg.TanjiroWaterWheelPhrase.Value },
                { KeyStrikingTide, Cfg.TanjiroStrikingTidePhrase.Value },
                { KeyConstantFlux, Cfg.TanjiroConstantFluxPhrase.Value },
                { KeyScentTrack, Cfg.TanjiroScentTrackPhrase.Value },
                { KeyHinokamiKagura, Cfg.TanjiroHinokamiKaguraPhrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout() {
            return new Dictionary<string, string> {
                { KeyWaterWheel, "A flipping vertical water slash that carries you forward through what's ahead." },
                { KeyStrikingTide, "A chain of flowing slashes in front of you." },
                { KeyConstantFlux, "A water dragon sweeps down the corridor, shoving monsters aside and dazing them." },
                { KeyScentTrack, "Glowing scent trails lead to the nearest monster and the nearest loot." },
                { KeyHinokamiKagura, "A flaming dance of slashes all around you that leaves monsters burning." },
            };
        }

        /// <summary>
        /// The prefab names are passed in preference order, with the telekinesis wand listed first.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog) {
            return TanjiroShared.VoiceBase(catalog, new string[] { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" });
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c) {
            // This data is handed to every NoelleKit.Add call below. If none of the four spells
            // exists, setup stops before any spell is added.
            SpellData fallback = c.Data(new string[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS" });
            if (fallback == null) {
                Plugin.Log.LogError("Tanjiro Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // The arguments are: template, catalog, fallback, display name, key, charges,
            // recharge, secret flag, and the preferred donor spell IDs. Water Wheel's secret flag
            // is always false.
            TanjiroWaterWheelSpell waterWheel = NoelleKit.Add<TanjiroWaterWheelSpell>(tpl, c, fallback, "Water Wheel", KeyWaterWheel,
                    Cfg.TanjiroWaterWheelCharges.Value, Cfg.TanjiroWaterWheelRecharge.Value, false,
                    new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });
            TanjiroStrikingTideSpell strikingTide = NoelleKit.Add<TanjiroStrikingTideSpell>(tpl, c, fallback, "Striking Tide", KeyStrikingTide,
                    Cfg.TanjiroStrikingTideCharges.Value, Cfg.TanjiroStrikingTideRecharge.Value, false,
                    new string[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" });
            TanjiroConstantFluxSpell constantFlux = NoelleKit.Add<TanjiroConstantFluxSpell>(tpl, c, fallback, "Constant Flux", KeyConstantFlux,
                    Cfg.TanjiroConstantFluxCharges.Value, Cfg.TanjiroConstantFluxRecharge.Value, false,
                    new string[] { "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO" });
            // Scent Track asks for the SCOUT and LUX donors instead of the attack donors used by
            // the spells around it.
            TanjiroScentTrackSpell scentTrack = NoelleKit.Add<TanjiroScentTrackSpell>(tpl, c, fallback, "Scent Track", KeyScentTrack,
                    Cfg.TanjiroScentTrackCharges.Value, Cfg.TanjiroScentTrackRecharge.Value, false,
                    new string[] { "SPELL_ILU_SCOUT", "SPELL_ARC_LUX_ANA" });
            // Hinokami Kagura is the only one of the five whose secret flag comes from config; the
            // other four pass false.
            TanjiroHinokamiKaguraSpell hinokamiKagura = NoelleKit.Add<TanjiroHinokamiKaguraSpell>(tpl, c, fallback, "Hinokami Kagura", KeyHinokamiKagura,
                    Cfg.TanjiroHinokamiKaguraCharges.Value, Cfg.TanjiroHinokamiKaguraRecharge.Value, Cfg.TanjiroHinokamiKaguraSecret.Value,
                    new string[] { "SPELL_FIR_MINE", "SPELL_BAS_TEMPEST" });
            // The spells are stored on the voice spell in this order, ending with Hinokami Kagura.
            voice.spells = new Spell[] { waterWheel, strikingTide, constantFlux, scentTrack, hinokamiKagura };
            return true;
        }
    }
}
