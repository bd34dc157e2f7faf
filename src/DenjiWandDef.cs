/*
 * Defines the Denji Wand, a CustomWand in the Other series with five voice-cast spells. Base
 * choice is left to EdwardKit.PickBase. Each spell is created by EdwardKit.Add from the template,
 * catalog, fallback recipe, display name, key, configured charges and recharge, a secret flag and
 * trailing preferred source spell names, and Add returns the added component. Setup collects the
 * five components into the voice spell list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal sealed class DenjiWandDef : CustomWand
    {
        /// <summary>
        /// Each key must match across Phrases, SpellAbout and the EdwardKit.Add calls in Setup.
        /// </summary>
        public const string KeySaw = "DENJI_CHAINSAW", KeyRev = "DENJI_REV",
                            KeyGrapple = "DENJI_CHAIN_GRAPPLE", KeyDrink = "DENJI_BLOOD_DRINK",
                            KeyForm = "DENJI_SAW_DEVIL";

        public override string Id { get { return "DenjiWand"; } }
        public override string NameKey { get { return "DENJI_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.DenjiWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.78f, 0.60f, 1f); } }
        public override string Series { get { return "Other"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeySaw,    Cfg.DenjiSawPhrase.Value },
                { KeyRev,    Cfg.DenjiRevPhrase.Value },
                { KeyGrapple, Cfg.DenjiGrapplePhrase.Value },
                { KeyDrink,  Cfg.DenjiDrinkPhrase.Value },
                { KeyForm,   Cfg.DenjiFormPhrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeySaw,     "Chainsaws burst out of your arms and chew through everything in front of you." },
                { KeyRev,     "Rev every saw at once: monsters around you are blasted away and stunned." },
                { KeyGrapple, "A chain hooks what you aim at and reels you in to it." },
                { KeyDrink,   "A swig of blood heals you." },
                { KeyForm,    "Full chainsaw form: shred everything near you, move faster and take less damage." },
            };
        }

        protected override UnityEngine.GameObject PickBase(Catalog catalog)
        {
            // Preferred base prefabs, in order: Basics, Telekinesis, Elements.
            return EdwardKit.PickBase(catalog, "PropWandOfBasics", "PropWandOfTelekinesis", "PropWandOfElements");
        }

        protected override bool Setup(UnityEngine.GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Fallback passed to every Add call, with Aegis as the third choice here. A null
            // result logs an error and returns false.
            SpellData recipe = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_BLS_AEGIS");
            if (recipe == null) { Plugin.Log.LogError("Denji Wand: couldn't find any of the game's spells to base it on."); return false; }

            // The trailing strings are this spell's preferred game sources, passed after the
            // secret flag.
            DenjiSawSpell sawComp = EdwardKit.Add<DenjiSawSpell>(tpl, c, recipe, "Chainsaw", KeySaw, Cfg.DenjiSawCharges.Value, Cfg.DenjiSawRecharge.Value, false, "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            DenjiRevSpell revComp = EdwardKit.Add<DenjiRevSpell>(tpl, c, recipe, "Rev It Up", KeyRev, Cfg.DenjiRevCharges.Value, Cfg.DenjiRevRecharge.Value, false, "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO");
            DenjiGrappleSpell grappleComp = EdwardKit.Add<DenjiGrappleSpell>(tpl, c, recipe, "Chain Grapple", KeyGrapple, Cfg.DenjiGrappleCharges.Value, Cfg.DenjiGrappleRecharge.Value, false, "SPELL_ARC_GRAB_ANA", "SPELL_ARC_BLINK");
            DenjiDrinkSpell drinkComp = EdwardKit.Add<DenjiDrinkSpell>(tpl, c, recipe, "Blood Drink", KeyDrink, Cfg.DenjiDrinkCharges.Value, Cfg.DenjiDrinkRecharge.Value, false, "SPELL_BLS_MERCI", "SPELL_BLS_AEGIS");
            // Saw Devil is the only spell whose secret flag comes from config; the other four pass
            // false.
            DenjiFormSpell formComp = EdwardKit.Add<DenjiFormSpell>(tpl, c, recipe, "Saw Devil", KeyForm, Cfg.DenjiFormCharges.Value, Cfg.DenjiFormRecharge.Value, Cfg.DenjiFormSecret.Value, "SPELL_TEL_TELE_BLAST", "SPELL_BAS_TEMPEST");

            // The spell list keeps the order of the Add calls.
            voice.spells = new Spell[] { sawComp, revComp, grappleComp, drinkComp, formComp };
            return true;
        }
    }
}
