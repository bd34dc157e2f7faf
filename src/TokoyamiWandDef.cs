/*
 * Defines a five-spell voice wand assembled through HeroSetup. PickBase passes HeroSetup three
 * candidate prefab names. Setup asks HeroSetup for fallback spell data under the wand's label and
 * returns false if none comes back. It then adds each spell component with its label, key,
 * configured charges and recharge, a secret flag and a list of game spell ids. Abyssal Black Hole
 * is the only spell whose secret flag comes from config.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Family 13: Tokoyami — shadow quirk and bird power (My Hero Academia).</summary>
    internal sealed class TokoyamiWandDef : CustomWand
    {
        /// <summary>
        /// Phrases, SpellAbout and Setup all use these keys, so each spell's spoken phrase,
        /// description and data meet under one string.
        /// </summary>
        public const string KeyShadow = "TOKOYAMI_DARK_SHADOW";  // claw strike forward
        public const string KeyGrab = "TOKOYAMI_SHADOW_GRAB";    // pin what you aim at
        public const string KeyAnkh = "TOKOYAMI_BLACK_ANKH";     // personal armor
        public const string KeyAngel = "TOKOYAMI_FALLEN_ANGEL";   // flight
        public const string KeyAbyss = "TOKOYAMI_ABYSSAL_BLACK_HOLE"; // giant rampage

        public override string Id { get { return "TokoyamiWand"; } }
        public override string NameKey { get { return "TOKOYAMI_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.TokoyamiWandName.Value; } }
        public override Color Tint { get { return new Color(0.5f, 0.42f, 0.62f, 1f); } }
        public override string Series { get { return "MyHeroAcademia"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            // Dictionary.Add throws on a repeated key, so two equal keys would make this method
            // throw when it is called.
            var phrases = new Dictionary<string, string>();
            phrases.Add(KeyShadow, Cfg.TokoyamiShadowPhrase.Value);
            phrases.Add(KeyGrab, Cfg.TokoyamiGrabPhrase.Value);
            phrases.Add(KeyAnkh, Cfg.TokoyamiAnkhPhrase.Value);
            phrases.Add(KeyAngel, Cfg.TokoyamiAngelPhrase.Value);
            phrases.Add(KeyAbyss, Cfg.TokoyamiAbyssPhrase.Value);
            return phrases;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var about = new Dictionary<string, string>();
            about.Add(KeyShadow, "A shadow beast lunges ahead and claws what it reaches.");
            about.Add(KeyGrab, "The shadow beast pins the monster you aim at.");
            about.Add(KeyAnkh, "Shadow armor: you take half damage for a while.");
            about.Add(KeyAngel, "Shadow wings let you fly for a while.");
            about.Add(KeyAbyss, "A giant shadow beast rampages around you, striking everything near.");
            return about;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Telekinesis comes first in this list, while the fire and ice wands list Elements
            // first.
            return HeroSetup.PickBase(catalog, new string[] { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" });
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            var fb = HeroSetup.Fallback(c, "Tokoyami Wand"); if (fb == null) return false;
            // fb is the shared fallback passed to all five calls; the final array in each call
            // lists that spell's own game spell ids.
            var shadow = HeroSetup.Add<TokoyamiShadowSpell>(tpl, c, fb, "Dark Shadow", KeyShadow, Cfg.TokoyamiShadowCharges.Value, Cfg.TokoyamiShadowRecharge.Value, false, new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });
            var grab   = HeroSetup.Add<TokoyamiGrabSpell>(tpl, c, fb, "Shadow Grab", KeyGrab, Cfg.TokoyamiGrabCharges.Value, Cfg.TokoyamiGrabRecharge.Value, false, new string[] { "SPELL_TEL_TELE_LOCK", "SPELL_ARC_GRAB_ANA" });
            var ankh   = HeroSetup.Add<TokoyamiAnkhSpell>(tpl, c, fb, "Black Ankh", KeyAnkh, Cfg.TokoyamiAnkhCharges.Value, Cfg.TokoyamiAnkhRecharge.Value, false, new string[] { "SPELL_BLS_AEGIS", "SPELL_BLS_MERCI" });
            var angel  = HeroSetup.Add<TokoyamiAngelSpell>(tpl, c, fb, "Fallen Angel", KeyAngel, Cfg.TokoyamiAngelCharges.Value, Cfg.TokoyamiAngelRecharge.Value, false, new string[] { "SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG" });
            var abyss  = HeroSetup.Add<TokoyamiAbyssSpell>(tpl, c, fb, "Abyssal Black Hole", KeyAbyss, Cfg.TokoyamiAbyssCharges.Value, Cfg.TokoyamiAbyssRecharge.Value, Cfg.TokoyamiAbyssSecret.Value, new string[] { "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST" });
            // Assigning a new array sets both the five spells and their order on the voice spell.
            voice.spells = new Spell[] { shadow, grab, ankh, angel, abyss };
            return true;
        }
    }
}
