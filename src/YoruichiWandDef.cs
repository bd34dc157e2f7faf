/*
 * Builds a custom wand with five voice spells using the shared SoulReaperSetup helpers. Phrases
 * and SpellAbout map the five spell keys to configured phrases and fixed descriptions. PickBase
 * passes three base prefab names to SoulReaperSetup.PickBase. Setup gets a fallback spell data
 * from SoulReaperSetup.Fallback and adds each spell through SoulReaperSetup.Add with its title,
 * key, configured charges and recharge, secret flag and donor names. It then lists the components
 * on the voice spell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>The Yoruichi Wand's five Bleach spells: Shunko, Raiju Senko, Cat Form, Carry, and Raiju Senkei.</summary>
    internal sealed class YoruichiWandDef : CustomWand
    {
        /// <summary>
        /// Keys used by Phrases, SpellAbout and Setup. They must stay distinct, because
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        public const string KeyShunko = "YORUICHI_SHUNKO";
        public const string KeyRaiju = "YORUICHI_RAIJU_SENKO";
        public const string KeyCat = "YORUICHI_CAT_FORM";
        public const string KeyCarry = "YORUICHI_CARRY";
        public const string KeySenkei = "YORUICHI_RAIJU_SENKEI";

        public override string Id { get { return "YoruichiWand"; } }
        public override string NameKey { get { return "YORUICHI_WAND_NAME"; } }
        /// <summary>
        /// The config entry is read on every get, so the shown name follows the current setting.
        /// </summary>
        public override string DisplayName { get { return Cfg.YoruichiWandName.Value; } }
        /// <summary>
        /// The RGBA components are in the 0 to 1 range, and a new Color is built on every get.
        /// </summary>
        public override Color Tint { get { return new Color(0.78f, 0.66f, 0.9f, 1f); } }
        public override string Series { get { return "Bleach"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyShunko, Cfg.YoruichiShunkoPhrase.Value);
            d.Add(KeyRaiju, Cfg.YoruichiRaijuPhrase.Value);
            d.Add(KeyCat, Cfg.YoruichiCatPhrase.Value);
            d.Add(KeyCarry, Cfg.YoruichiCarryPhrase.Value);
            d.Add(KeySenkei, Cfg.YoruichiSenkeiPhrase.Value);
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyShunko, "Lightning wraps your body for a while: monsters and objects touching you are shocked and stunned.");
            d.Add(KeyRaiju, "Dash forward as a lightning beast, tearing through everything in your path.");
            d.Add(KeyCat, "Become a small black cat: fast, silent, and ignored by monsters. Say it again to change back.");
            d.Add(KeyCarry, "Grab the teammate you look at and flash-step with them to where you aim.");
            d.Add(KeySenkei, "A lightning-beast form: blinding speed, lightning striking everything near, thunderclaps rolling out.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            return SoulReaperSetup.PickBase(catalog, "PropWandOfElements", "PropWandOfMinorArcanes", "PropWandOfBasics");
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // When this is null, Setup returns false without adding any component. It logs nothing
            // itself, unlike the other wands here, and passes the wand name to
            // SoulReaperSetup.Fallback.
            SpellData fallback = SoulReaperSetup.Fallback(c, "Yoruichi Wand");
            if (fallback == null) return false;
            YoruichiShunkoSpell shunko = SoulReaperSetup.Add<YoruichiShunkoSpell>(tpl, c, fallback, "Shunko", KeyShunko,
                Cfg.YoruichiShunkoCharges.Value, Cfg.YoruichiShunkoRecharge.Value, false, "SPELL_ARC_LUX_ANA", "SPELL_BLS_AEGIS");
            YoruichiRaijuSpell raiju = SoulReaperSetup.Add<YoruichiRaijuSpell>(tpl, c, fallback, "Raiju Senko", KeyRaiju,
                Cfg.YoruichiRaijuCharges.Value, Cfg.YoruichiRaijuRecharge.Value, false, "SPELL_ARC_BLINK", "SPELL_TEL_TELE_BLAST");
            // Each Add call gets two donor names besides the shared fallback. Cat Form, for
            // example, tries SPELL_ILU_SHRINK and SPELL_ILU_POOF.
            YoruichiCatSpell cat = SoulReaperSetup.Add<YoruichiCatSpell>(tpl, c, fallback, "Cat Form", KeyCat,
                Cfg.YoruichiCatCharges.Value, Cfg.YoruichiCatRecharge.Value, false, "SPELL_ILU_SHRINK", "SPELL_ILU_POOF");
            YoruichiCarrySpell carry = SoulReaperSetup.Add<YoruichiCarrySpell>(tpl, c, fallback, "Carry", KeyCarry,
                Cfg.YoruichiCarryCharges.Value, Cfg.YoruichiCarryRecharge.Value, false, "SPELL_ARC_BLINK", "SPELL_ARC_SWAP");
            // Raiju Senkei is the only spell whose secret flag comes from config. The other four
            // pass false.
            YoruichiSenkeiSpell senkei = SoulReaperSetup.Add<YoruichiSenkeiSpell>(tpl, c, fallback, "Raiju Senkei", KeySenkei,
                Cfg.YoruichiSenkeiCharges.Value, Cfg.YoruichiSenkeiRecharge.Value, Cfg.YoruichiSenkeiSecret.Value,
                "SPELL_ARC_LUX_ANA", "SPELL_BAS_TEMPEST");

            // The voice spell lists exactly these five components, in the order they were added.
            voice.spells = new Spell[] { shunko, raiju, cat, carry, senkei };
            return true;
        }
    }
}
