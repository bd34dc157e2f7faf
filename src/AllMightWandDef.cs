/*
 * Defines a five-spell wand whose setup is delegated to HeroSetup for the base prop, the shared
 * fallback SpellData and each spell component. Phrases and SpellAbout map the five Key constants
 * to config phrases and fixed descriptions, and Setup passes the same keys to HeroSetup.Add. Setup
 * returns false as soon as no fallback is found. Otherwise it adds the five spells and installs
 * them on voice.spells in the order Texas, Carolina, Here, Smile, United.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>All Might Wand. Punches of air (Texas Smash, Carolina Smash),
    /// a dash to the teammate who needs it most ("Now I Am Here"), a team
    /// heal (Smile Bright), and a big leap with a crash (United States of
    /// Smash).</summary>
    internal sealed class AllMightWandDef : CustomWand
    {
        /// <summary>
        /// Each key is shared by Phrases, SpellAbout and the matching Add call, so the three must
        /// stay in step.
        /// </summary>
        public const string KeyTexas = "ALLMIGHT_TEXAS_SMASH";
        public const string KeyCarolina = "ALLMIGHT_CAROLINA_SMASH";
        public const string KeyHere = "ALLMIGHT_NOW_I_AM_HERE";
        public const string KeySmile = "ALLMIGHT_SMILE_BRIGHT";
        public const string KeyUnited = "ALLMIGHT_UNITED_STATES_OF_SMASH";

        public override string Id => "AllMightWand";
        public override string NameKey => "ALLMIGHT_WAND_NAME";
        public override string DisplayName => Cfg.AllMightWandName.Value;
        public override Color Tint => new Color(1f, 0.88f, 0.5f); // stadium gold, bright
        public override string Series => "MyHeroAcademia";

        protected override Type KeepSpellType => null;

        /// <summary>
        /// A new dictionary is built on each call, reading current config values.
        /// </summary>
        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyTexas, Cfg.AllMightTexasPhrase.Value },
            { KeyCarolina, Cfg.AllMightCarolinaPhrase.Value },
            { KeyHere, Cfg.AllMightHerePhrase.Value },
            { KeySmile, Cfg.AllMightSmilePhrase.Value },
            { KeyUnited, Cfg.AllMightUnitedPhrase.Value }
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyTexas, "A punch whose wind blasts down the corridor." },
            { KeyCarolina, "An X-shaped chop in front of you." },
            { KeyHere, "Dash to the teammate who needs you most and shield them." },
            { KeySmile, "Your team heals and can't be knocked back for a while." },
            { KeyUnited, "Leap forward and crash down in a giant blast." }
        };

        protected override GameObject PickBase(Catalog catalog)
            => HeroSetup.PickBase(catalog, "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements");

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // The wand label is passed along with the catalog; a null result makes Setup return
            // false with no spell components added.
            SpellData src = HeroSetup.Fallback(c, "AllMight Wand");
            if (src == null) return false;
            // Both punches pass SPELL_TEL_TELE_BLAST, then SPELL_BAS_VENTO, after the bool
            // argument, which is false for the first four spells.
            AllMightTexasSpell texas = HeroSetup.Add<AllMightTexasSpell>(tpl, c, src, "Texas Smash",
                KeyTexas, Cfg.AllMightTexasCharges.Value, Cfg.AllMightTexasRecharge.Value, false,
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            AllMightCarolinaSpell carolina = HeroSetup.Add<AllMightCarolinaSpell>(tpl, c, src, "Carolina Smash",
                KeyCarolina, Cfg.AllMightCarolinaCharges.Value, Cfg.AllMightCarolinaRecharge.Value, false,
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            AllMightHereSpell here = HeroSetup.Add<AllMightHereSpell>(tpl, c, src, "Now I Am Here",
                KeyHere, Cfg.AllMightHereCharges.Value, Cfg.AllMightHereRecharge.Value, false,
                "SPELL_ARC_BLINK", "SPELL_BLS_AEGIS");
            AllMightSmileSpell smile = HeroSetup.Add<AllMightSmileSpell>(tpl, c, src, "Smile Bright",
                KeySmile, Cfg.AllMightSmileCharges.Value, Cfg.AllMightSmileRecharge.Value, false,
                "SPELL_BLS_MERCI", "SPELL_BLS_AEGIS");
            // This is the only call that passes a config flag instead of false.
            AllMightUnitedSpell united = HeroSetup.Add<AllMightUnitedSpell>(tpl, c, src, "United States Of Smash",
                KeyUnited, Cfg.AllMightUnitedCharges.Value, Cfg.AllMightUnitedRecharge.Value,
                Cfg.AllMightUnitedSecret.Value, "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
            // This list replaces the voice spell's spells, in the order the keys are declared.
            voice.spells = new Spell[] { texas, carolina, here, smile, united };
            return true;
        }
    }
}
