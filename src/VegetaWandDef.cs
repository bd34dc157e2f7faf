/*
 * Defines a custom wand with five voice spells. The getters and the two dictionary builders supply
 * its identity, tint, spoken phrases and descriptions, and the dictionaries share the same five
 * spell keys. PickBase names the game wand prefabs the wand may be built on. Setup adds the five
 * spell components to the template object, gives each one spell data taken from the game's spells,
 * and lists them on the voice spell. If no base spell data can be found, Setup returns false and
 * the wand is not built.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    ///   The Vegeta Wand: five ki spells - Galick Gun, Big Bang Attack, Scouter, Saiyan Pride and Final Flash.
    /// </summary>
    internal sealed class VegetaWandDef : CustomWand
    {
        /// <summary>
        /// Spell keys used by Phrases, SpellAbout and Setup. They must stay distinct, because
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        public const string KeyGalick = "VEGETA_GALICK_GUN";
        public const string KeyBigBang = "VEGETA_BIG_BANG";
        public const string KeyScouter = "VEGETA_SCOUTER";
        public const string KeyPride = "VEGETA_SAIYAN_PRIDE";
        public const string KeyFlash = "VEGETA_FINAL_FLASH";

        public override string Id { get { return "VegetaWand"; } }
        public override string NameKey { get { return "VEGETA_WAND_NAME"; } }
        /// <summary>
        /// The config entry is read on every get, so the shown name follows the current setting.
        /// </summary>
        public override string DisplayName { get { return Cfg.VegetaWandName.Value; } }
        public override Color Tint { get { return new Color(0.62f, 0.62f, 1f, 1f); } }
        public override string Series { get { return "DragonBall"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyGalick, Cfg.VegetaGalickPhrase.Value);
            d.Add(KeyBigBang, Cfg.VegetaBigBangPhrase.Value);
            d.Add(KeyScouter, Cfg.VegetaScouterPhrase.Value);
            d.Add(KeyPride, Cfg.VegetaPridePhrase.Value);
            d.Add(KeyFlash, Cfg.VegetaFinalFlashPhrase.Value);
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyGalick, "A purple beam blasts through everything in a line.");
            d.Add(KeyBigBang, "A ball of energy that explodes hugely where it lands.");
            d.Add(KeyScouter, "Read every monster near you: where it is and how much health it has left.");
            d.Add(KeyPride, "For a while this wand hits half again as hard.");
            d.Add(KeyFlash, "A massive golden beam that wrecks everything in its path.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            return GokuKit.PickBase(catalog, "PropWandOfElements", "PropWandOfTelekinesis", "PropWandOfBasics");
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Base spell data for all five spells. If this lookup returns null, Setup logs an
            // error and returns false before adding any component.
            SpellData blast = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (blast == null) { Plugin.Log.LogError("Vegeta Wand: couldn't find any of the game's spells to base it on."); return false; }
            // An optional source handed to three of the spells. It may be null, and Scouter and
            // Saiyan Pride are passed null in its place.
            SpellData thump = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            VegetaGalickSpell galick = GokuKit.Add<VegetaGalickSpell>(tpl, c, blast, "Galick Gun", KeyGalick,
                Cfg.VegetaGalickCharges.Value, Cfg.VegetaGalickRecharge.Value, false, thump, "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            VegetaBigBangSpell bang = GokuKit.Add<VegetaBigBangSpell>(tpl, c, blast, "Big Bang Attack", KeyBigBang,
                Cfg.VegetaBigBangCharges.Value, Cfg.VegetaBigBangRecharge.Value, false, thump, "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
            VegetaScouterSpell scouter = GokuKit.Add<VegetaScouterSpell>(tpl, c, blast, "Scouter", KeyScouter,
                Cfg.VegetaScouterCharges.Value, Cfg.VegetaScouterRecharge.Value, false, null, "SPELL_ILU_SCOUT", "SPELL_BAS_TEMPEST");
            VegetaPrideSpell pride = GokuKit.Add<VegetaPrideSpell>(tpl, c, blast, "Saiyan Pride", KeyPride,
                Cfg.VegetaPrideCharges.Value, Cfg.VegetaPrideRecharge.Value, false, null, "SPELL_BAS_UPDOG", "SPELL_BAS_TEMPEST");
            // Final Flash is the only spell that takes its secret flag from config. The other four
            // pass false.
            VegetaFinalFlashSpell flash = GokuKit.Add<VegetaFinalFlashSpell>(tpl, c, blast, "Final Flash", KeyFlash,
                Cfg.VegetaFinalFlashCharges.Value, Cfg.VegetaFinalFlashRecharge.Value, Cfg.VegetaFinalFlashSecret.Value,
                thump, "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            // Only components placed in this array are listed on the voice spell. All five were
            // added to tpl above.
            voice.spells = new Spell[] { galick, bang, scouter, pride, flash };
            return true;
        }
    }
}
