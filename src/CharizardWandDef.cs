/*
 * Builds the Charizard wand: five keyed voice spells with phrases from config and fixed
 * descriptions. Base choice and spell construction both go through CharizardKitSetup. For each
 * spell, Add receives its own donor names, the shared fallback, a display name, a key, charge and
 * recharge config values, an optional look source and a secret flag. Setup returns false before
 * adding anything if no fallback donor exists. Otherwise it gives the voice spell all five spells
 * in key order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    internal sealed class CharizardWandDef : CustomWand
    {
        /// <summary>
        /// Each constant keys the phrase, the description and the spell built in Setup, so all
        /// three stay matched for one spell.
        /// </summary>
        public const string KeyFlame = "CHARIZARD_FLAMETHROWER";
        public const string KeyClaw = "CHARIZARD_DRAGON_CLAW";
        public const string KeySmoke = "CHARIZARD_SMOKESCREEN";
        public const string KeySun = "CHARIZARD_SUNNY_DAY";
        public const string KeyBlast = "CHARIZARD_BLAST_BURN";

        public override string Id { get { return "CharizardWand"; } }
        public override string NameKey { get { return "CHARIZARD_WAND_NAME"; } }
        /// <summary>
        /// Comes from config on every read, while NameKey stays fixed.
        /// </summary>
        public override string DisplayName { get { return Cfg.CharizardWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.55f, 0.25f, 1f); } }
        public override string Series { get { return "Pokemon"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var phrases = new Dictionary<string, string>();
            phrases.Add(KeyFlame, Cfg.CharizardFlamePhrase.Value);
            phrases.Add(KeyClaw, Cfg.CharizardClawPhrase.Value);
            phrases.Add(KeySmoke, Cfg.CharizardSmokePhrase.Value);
            phrases.Add(KeySun, Cfg.CharizardSunPhrase.Value);
            phrases.Add(KeyBlast, Cfg.CharizardBlastPhrase.Value);
            return phrases;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var about = new Dictionary<string, string>();
            about.Add(KeyFlame, "A cone of fire pours from your wand wherever you look, setting monsters and objects alight.");
            about.Add(KeyClaw, "Three glowing claw slashes rake whatever is in front of you.");
            about.Add(KeySmoke, "A thick black cloud billows out around you. Monsters lose track of everyone inside it.");
            about.Add(KeySun, "Harsh sunlight floods the area: loot nearby glows, and your fire spells hit harder.");
            about.Add(KeyBlast, "The floor erupts in a ring of fire that races outward from you, burning everything it passes.");
            return about;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            return CharizardKitSetup.Base(catalog, new string[] { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" });
        }

        // Spell-data donors (default, then fallbacks) for each spell.
        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // If none of these four names resolves, Setup returns false before touching tpl.
            var fallback = c.Data("SPELL_FIR_BALLS", "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            if (fallback == null)
            {
                Plugin.Log.LogError("Charizard Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // explodeLook is used only by Blast Burn. Dragon Claw does its own single-name lookup,
            // and the other three pass null.
            var explodeLook = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");

            // The secret flag is passed into Add as the last argument, not set on the spell
            // afterwards. Only Blast Burn passes a config value here, and the other four pass
            // false.
            var flame = CharizardKitSetup.Add<CharizardFlamethrowerSpell>(tpl, c, fallback,
                new[] { "SPELL_FIR_TONGUE", "SPELL_FIR_BALLS" }, "Flamethrower", KeyFlame,
                Cfg.CharizardFlameCharges.Value, Cfg.CharizardFlameRecharge.Value, null, false);
            var claw = CharizardKitSetup.Add<CharizardDragonClawSpell>(tpl, c, fallback,
                new[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" }, "Dragon Claw", KeyClaw,
                Cfg.CharizardClawCharges.Value, Cfg.CharizardClawRecharge.Value,
                c.Data("SPELL_TEL_TELE_BLAST"), false);
            var smoke = CharizardKitSetup.Add<CharizardSmokescreenSpell>(tpl, c, fallback,
                new[] { "SPELL_ILU_POOF", "SPELL_ILU_SCOUT" }, "Smokescreen", KeySmoke,
                Cfg.CharizardSmokeCharges.Value, Cfg.CharizardSmokeRecharge.Value, null, false);
            var sun = CharizardKitSetup.Add<CharizardSunnyDaySpell>(tpl, c, fallback,
                new[] { "SPELL_ARC_LUX_ANA", "SPELL_BAS_TORCH" }, "Sunny Day", KeySun,
                Cfg.CharizardSunCharges.Value, Cfg.CharizardSunRecharge.Value, null, false);
            var blast = CharizardKitSetup.Add<CharizardBlastBurnSpell>(tpl, c, fallback,
                new[] { "SPELL_FIR_MINE", "SPELL_BAS_TEMPEST" }, "Blast Burn", KeyBlast,
                Cfg.CharizardBlastCharges.Value, Cfg.CharizardBlastRecharge.Value, explodeLook,
                Cfg.CharizardBlastSecret.Value);

            // The order matches the key constants and both dictionaries above.
            voice.spells = new YAPYAP.Spell[] { flame, claw, smoke, sun, blast };
            return true;
        }
    }
}
