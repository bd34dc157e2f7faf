/*
 * Builds the Chad wand: five voice spells, each with a phrase from config, a fixed description,
 * and charge and recharge values from config. PickBase passes a ranked list of base wand prefab
 * names to OrihimeKit.PickBase. Setup attaches each spell to the template through
 * OrihimeKit.AddSpell, using a preferred donor spell's data or a shared fallback. If no fallback
 * donor is found, Setup returns false before adding anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    internal sealed class ChadWandDef : CustomWand
    {
        /// <summary>
        /// Each constant keys a spell's phrase, its description and the spell built in Setup, which
        /// keeps the three matched. The five values differ, which Dictionary.Add needs because it
        /// throws on a repeated key.
        /// </summary>
        public const string KeyDirecto = "CHAD_EL_DIRECTO";
        public const string KeyPuno = "CHAD_PUNO_CAIDO";
        public const string KeyBrazo = "CHAD_BRAZO_DERECHA";
        public const string KeyToss = "CHAD_TOSS";
        public const string KeyMuerte = "CHAD_LA_MUERTE";

        public override string Id { get { return "ChadWand"; } }
        public override string NameKey { get { return "CHAD_WAND_NAME"; } }
        /// <summary>
        /// Read from config on every access, while Id and NameKey are fixed strings.
        /// </summary>
        public override string DisplayName { get { return Cfg.ChadWandName.Value; } }
        public override Color Tint { get { return new Color(0.75f, 0.45f, 0.4f, 1f); } }
        public override string Series { get { return "Bleach"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var d = new Dictionary<string, string>();
            // A new dictionary is built on each call from the current config values, so a phrase
            // changed in config shows up on the next call.
            d.Add(KeyDirecto, Cfg.ChadDirectoPhrase.Value);
            d.Add(KeyPuno, Cfg.ChadPunoPhrase.Value);
            d.Add(KeyBrazo, Cfg.ChadBrazoPhrase.Value);
            d.Add(KeyToss, Cfg.ChadTossPhrase.Value);
            d.Add(KeyMuerte, Cfg.ChadMuertePhrase.Value);
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyDirecto, "Punch the air: a blast of energy flies out and bursts on what it hits.");
            d.Add(KeyPuno, "Smash the floor: the shockwave stuns every monster around you.");
            d.Add(KeyBrazo, "An armored arm guards you: attacks from the front can't touch you.");
            d.Add(KeyToss, "Grab the teammate in front of you and throw them far where you aim. They land softly.");
            d.Add(KeyMuerte, "One huge punch that wrecks everything in front of you and leaves a skull-marked crater.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            return OrihimeKit.PickBase(catalog, new string[] { "PropWandOfDestruction", "PropWandOfTelekinesis",
                "PropWandOfBasics" });
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // If none of these four donors resolves, Setup returns false before any component is
            // added, and tpl is left unchanged.
            var fallback = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (fallback == null)
            {
                Plugin.Log.LogError("Chad Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }

            // These lookups are reused as the last AddSpell argument. El Directo and Brazo Derecha
            // get punchLook, Puno Caido and La Muerte get boomLook, and Toss gets null.
            YAPYAP.SpellData punchLook = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            YAPYAP.SpellData boomLook = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");

            var directo = OrihimeKit.AddSpell<ChadDirectoSpell>(tpl, c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? fallback,
                "El Directo", KeyDirecto, Cfg.ChadDirectoCharges.Value, Cfg.ChadDirectoRecharge.Value, punchLook);
            var puno = OrihimeKit.AddSpell<ChadPunoSpell>(tpl, c.Data("SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST") ?? fallback,
                "Puno Caido", KeyPuno, Cfg.ChadPunoCharges.Value, Cfg.ChadPunoRecharge.Value, boomLook);
            var brazo = OrihimeKit.AddSpell<ChadBrazoSpell>(tpl, c.Data("SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA") ?? fallback,
                "Brazo Derecha", KeyBrazo, Cfg.ChadBrazoCharges.Value, Cfg.ChadBrazoRecharge.Value, punchLook);
            var toss = OrihimeKit.AddSpell<ChadTossSpell>(tpl, c.Data("SPELL_TEL_TELE_FLOAT", "SPELL_BAS_UPDOG") ?? fallback,
                "Toss", KeyToss, Cfg.ChadTossCharges.Value, Cfg.ChadTossRecharge.Value, null);
            var muerte = OrihimeKit.AddSpell<ChadMuerteSpell>(tpl, c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST") ?? fallback,
                "La Muerte", KeyMuerte, Cfg.ChadMuerteCharges.Value, Cfg.ChadMuerteRecharge.Value, boomLook);
            // La Muerte is the only spell here with a secret flag, and it is set after the spell
            // is created.
            muerte.isSecret = Cfg.ChadMuerteSecret.Value;

            // The spells are listed in the same order as the key constants.
            voice.spells = new YAPYAP.Spell[] { directo, puno, brazo, toss, muerte };
            return true;
        }
    }
}
