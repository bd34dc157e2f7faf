/*
 * Declares a five-spell wand in the MyHeroAcademia series through the CustomWand hooks, leaving
 * the prefab choice and the spell building to HeroSetup. Setup first asks HeroSetup for a fallback
 * SpellData and returns false when there is none. Each spell is then made by HeroSetup.Add from
 * the template, the catalog, the fallback, a display name, a key, the configured charges and
 * recharge, a flag and a list of catalog spell names. The voice spell's array is finally replaced
 * with the five results in the order they were made.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// five spells, built through the shared HeroSetup helpers instead of the hand-written setup the
    /// other wands use
    /// </summary>
    internal sealed class KirishimaWandDef : CustomWand
    {
        /// <summary>
        /// Each key appears in Phrases, SpellAbout and Setup. All five must differ, since a
        /// repeated key would make the dictionary initializers throw.
        /// </summary>
        public const string KeyGauntlet = "KIRISHIMA_RED_GAUNTLET";
        public const string KeyCharge = "KIRISHIMA_RIOT_CHARGE";
        public const string KeyHarden = "KIRISHIMA_HARDEN";
        public const string KeyGuard = "KIRISHIMA_TAKE_THE_HIT";
        public const string KeyUnbreakable = "KIRISHIMA_UNBREAKABLE";

        public override string Id
        {
            get { return "KirishimaWand"; }
        }

        public override string NameKey
        {
            get { return "KIRISHIMA_WAND_NAME"; }
        }

        public override string DisplayName
        {
            get { return Cfg.KirishimaWandName.Value; }
        }

        public override Color Tint
        {
            get { return new Color(0.95f, 0.50f, 0.45f, 1f); }
        }

        public override string Series
        {
            get { return "MyHeroAcademia"; }
        }

        protected override Type KeepSpellType
        {
            get { return null; }
        }

        /// <summary>
        /// Five entries, built fresh from config on each call.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyGauntlet, Cfg.KirishimaGauntletPhrase.Value },
                { KeyCharge, Cfg.KirishimaChargePhrase.Value },
                { KeyHarden, Cfg.KirishimaHardenPhrase.Value },
                { KeyGuard, Cfg.KirishimaGuardPhrase.Value },
                { KeyUnbreakable, Cfg.KirishimaUnbreakablePhrase.Value }
            };
        }

        /// <summary>
        /// Keyed like Phrases, but the texts are fixed strings rather than config values.
        /// </summary>
        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyGauntlet, "A rock-hard punch combo in front of you." },
                { KeyCharge, "Charge forward and knock down everything in your way." },
                { KeyHarden, "Your skin turns to rock: you barely take damage for a few seconds." },
                { KeyGuard, "Hits on the teammate you look at come to you instead." },
                { KeyUnbreakable, "A jagged rock form: you cannot be hurt and you hit harder." }
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // The Telekinesis, Basics and Elements prefabs are passed as candidates, in that
            // order.
            return HeroSetup.PickBase(catalog, new string[] { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" });
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // A null result ends Setup with false before any spell component is created.
            SpellData fallback = HeroSetup.Fallback(c, "Kirishima Wand");
            if (fallback == null)
            {
                return false;
            }

            // The boolean argument is false here and for the next three spells; only Unbreakable
            // passes a config value, KirishimaUnbreakableSecret.
            KirishimaGauntletSpell gauntlet = HeroSetup.Add<KirishimaGauntletSpell>(tpl, c,
                fallback, "Red Gauntlet", KeyGauntlet, Cfg.KirishimaGauntletCharges.Value,
                Cfg.KirishimaGauntletRecharge.Value, false, new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });
            KirishimaChargeSpell charge = HeroSetup.Add<KirishimaChargeSpell>(tpl, c,
                fallback, "Riot Charge", KeyCharge, Cfg.KirishimaChargeCharges.Value,
                Cfg.KirishimaChargeRecharge.Value, false, new string[] { "SPELL_ARC_BLINK", "SPELL_TEL_TELE_BLAST" });
            // Harden and Take The Hit pass the same two catalog names, AEGIS then MERCI, so both
            // can end up shaped from the same source spell.
            KirishimaHardenSpell harden = HeroSetup.Add<KirishimaHardenSpell>(tpl, c,
                fallback, "Harden", KeyHarden, Cfg.KirishimaHardenCharges.Value,
                Cfg.KirishimaHardenRecharge.Value, false, new string[] { "SPELL_BLS_AEGIS", "SPELL_BLS_MERCI" });
            KirishimaGuardSpell guard = HeroSetup.Add<KirishimaGuardSpell>(tpl, c,
                fallback, "Take The Hit", KeyGuard, Cfg.KirishimaGuardCharges.Value,
                Cfg.KirishimaGuardRecharge.Value, false, new string[] { "SPELL_BLS_AEGIS", "SPELL_BLS_MERCI" });
            KirishimaUnbreakableSpell unbreakable = HeroSetup.Add<KirishimaUnbreakableSpell>(
                tpl, c, fallback, "Unbreakable", KeyUnbreakable,
                Cfg.KirishimaUnbreakableCharges.Value, Cfg.KirishimaUnbreakableRecharge.Value,
                Cfg.KirishimaUnbreakableSecret.Value, new string[] { "SPELL_BLS_AEGIS", "SPELL_BAS_TEMPEST" });

            // The array order follows the order of creation above, and it replaces whatever the
            // voice spell held.
            voice.spells = new Spell[] { gauntlet, charge, harden, guard, unbreakable };
            return true;
        }
    }
}
