/*
 * Defines a five-spell ghost wand. PickBase leaves the choice of prop prefab to
 * CharizardKitSetup.Base. Setup builds every spell through CharizardKitSetup.Add, passing the
 * shared fallback, preferred source names, display name, key, configured charges and recharge, an
 * optional impact SpellData, and a final flag. The resulting components are then installed on the
 * voice spell in a fixed order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ---------------------------------------------------------------------
    // GENGAR WAND - Shadow Ball, Hypnosis, Shadow Sneak, Curse and the
    // secret Destiny Bond.
    // ---------------------------------------------------------------------
    internal sealed class GengarWandDef : CustomWand
    {
        /// <summary>
        /// Each key links a spell's config phrase, its description and its setup call. The values
        /// must stay distinct, because Dictionary.Add throws on a duplicate.
        /// </summary>
        public const string KeyBall = "GENGAR_SHADOW_BALL";
        public const string KeyHypnosis = "GENGAR_HYPNOSIS";
        public const string KeySneak = "GENGAR_SHADOW_SNEAK";
        public const string KeyCurse = "GENGAR_CURSE";
        public const string KeyBond = "GENGAR_DESTINY_BOND";

        public override string Id { get { return "GengarWand"; } }
        public override string NameKey { get { return "GENGAR_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.GengarWandName.Value; } }
        public override Color Tint { get { return new Color(0.55f, 0.38f, 0.75f, 1f); } }
        public override string Series { get { return "Pokemon"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var phrases = new Dictionary<string, string>();
            phrases.Add(KeyBall, Cfg.GengarBallPhrase.Value);
            phrases.Add(KeyHypnosis, Cfg.GengarHypnosisPhrase.Value);
            phrases.Add(KeySneak, Cfg.GengarSneakPhrase.Value);
            phrases.Add(KeyCurse, Cfg.GengarCursePhrase.Value);
            phrases.Add(KeyBond, Cfg.GengarBondPhrase.Value);
            return phrases;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var about = new Dictionary<string, string>();
            about.Add(KeyBall, "A dark orb drifts out and passes straight through monsters, hurting every one it touches.");
            about.Add(KeyHypnosis, "Rings of violet light lull the monster you look at to sleep until something hits it.");
            about.Add(KeySneak, "You sink into your shadow, slide under the floor and walls, and rise a few meters away.");
            about.Add(KeyCurse, "Pay some of your own health to curse a monster: it takes damage every second for a while.");
            about.Add(KeyBond, "For a few seconds your fate is bound: a monster that downs you is dragged down with you.");
            return about;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // The prop prefab choice is delegated to CharizardKitSetup.Base, which is given the
            // telekinesis, basics and elements names in that order.
            return CharizardKitSetup.Base(catalog, new[] { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" });
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // When fallback is null, Setup returns false before CharizardKitSetup.Add is called,
            // so no spell component is added.
            SpellData fallback = c.Data(new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS" });
            if (fallback == null)
            {
                Plugin.Log.LogError("Gengar Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // impact may be null. It is passed only to Shadow Ball and Destiny Bond; the other
            // three pass null in its place.
            SpellData impact = c.Data(new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });

            GengarShadowBallSpell ball = CharizardKitSetup.Add<GengarShadowBallSpell>(tpl, c, fallback,
                new[] { "SPELL_ARC_LUX_ANA", "SPELL_TEL_TELE_BLAST" }, "Shadow Ball", KeyBall,
                Cfg.GengarBallCharges.Value, Cfg.GengarBallRecharge.Value, impact, false);
            // Hypnosis is the one spell given three preferred source names.
            GengarHypnosisSpell hypnosis = CharizardKitSetup.Add<GengarHypnosisSpell>(tpl, c, fallback,
                new[] { "SPELL_WIP_MIND_CONTROL", "SPELL_ICE_LOCK_FROST", "SPELL_TEL_TELE_LOCK" }, "Hypnosis", KeyHypnosis,
                Cfg.GengarHypnosisCharges.Value, Cfg.GengarHypnosisRecharge.Value, null, false);
            // Shadow Sneak names the blink data first, then the poof spell.
            GengarShadowSneakSpell sneak = CharizardKitSetup.Add<GengarShadowSneakSpell>(tpl, c, fallback,
                new[] { "SPELL_ARC_BLINK", "SPELL_ILU_POOF" }, "Shadow Sneak", KeySneak,
                Cfg.GengarSneakCharges.Value, Cfg.GengarSneakRecharge.Value, null, false);
            GengarCurseSpell curse = CharizardKitSetup.Add<GengarCurseSpell>(tpl, c, fallback,
                new[] { "SPELL_ILU_ECHO_ME", "SPELL_TEL_TELE_LOCK" }, "Curse", KeyCurse,
                Cfg.GengarCurseCharges.Value, Cfg.GengarCurseRecharge.Value, null, false);
            // Destiny Bond is the only call whose last argument comes from config, through
            // GengarBondSecret; the other four pass false.
            GengarDestinyBondSpell bond = CharizardKitSetup.Add<GengarDestinyBondSpell>(tpl, c, fallback,
                new[] { "SPELL_BLS_AEGIS", "SPELL_ILU_ECHO_ME" }, "Destiny Bond", KeyBond,
                Cfg.GengarBondCharges.Value, Cfg.GengarBondRecharge.Value, impact, Cfg.GengarBondSecret.Value);

            // This array replaces the voice spell's list and fixes the order: Shadow Ball first,
            // Destiny Bond last.
            voice.spells = new Spell[] { ball, hypnosis, sneak, curse, bond };
            return true;
        }
    }
}
