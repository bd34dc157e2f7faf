/*
 * Defines a five-spell wand: PickBase picks a template wand prefab from three candidates, and
 * Setup adds five spell components to it through EdwardKit.Add and makes them the voice spell's
 * whole list. Each key constant links the parts: it keys the spoken phrase from config in Phrases
 * and the description in SpellAbout, and it is passed to EdwardKit.Add for the matching spell.
 * When no base spell data is found, Setup logs an error and returns false before voice.spells is
 * changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    /// <summary>
    /// Five blood spells built on whichever base wand EdwardKit.PickBase returns. The spell list is fully
    /// replaced in Setup, so none of the base wand's own spells stays on it.
    /// </summary>
    internal sealed class PowerWandDef : CustomWand
    {
        /// <summary>
        /// Each key must be distinct, because Phrases and SpellAbout add all five with
        /// Dictionary.Add, which throws on a repeated key.
        /// </summary>
        public const string KeyHammer = "POWER_BLOOD_HAMMER";
        public const string KeySpear = "POWER_BLOOD_SPEAR";
        public const string KeyShield = "POWER_BLOOD_SHIELD";
        public const string KeyBond = "POWER_BLOOD_BOND";
        public const string KeyDevil = "POWER_BLOOD_DEVIL";

        public override string Id { get { return "PowerWand"; } }
        public override string NameKey { get { return "POWER_WAND_NAME"; } }
        /// <summary>
        /// Read from the config entry on each access rather than stored.
        /// </summary>
        public override string DisplayName { get { return Cfg.PowerWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.62f, 0.64f, 1f); } }
        public override string Series { get { return "Other"; } }
        /// <summary>
        /// Null here, while RonWandDef returns PushSpell, whose existing component its Setup keeps
        /// in the spell list.
        /// </summary>
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyHammer, Cfg.PowerHammerPhrase.Value);
            p.Add(KeySpear, Cfg.PowerSpearPhrase.Value);
            p.Add(KeyShield, Cfg.PowerShieldPhrase.Value);
            p.Add(KeyBond, Cfg.PowerBondPhrase.Value);
            p.Add(KeyDevil, Cfg.PowerDevilPhrase.Value);
            return p;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var a = new Dictionary<string, string>();
            a.Add(KeyHammer, "A giant hammer of blood comes down in front of you, flattening everything there.");
            a.Add(KeySpear, "A fan of blood spears flies out; each sticks into the first thing it hits.");
            a.Add(KeyShield, "A dome of blood stops every hit on you for a few seconds.");
            a.Add(KeyBond, "Threads of blood tie the monster you look at to the floor.");
            a.Add(KeyDevil, "Blood rains down around you: every monster it hits is hurt and bound.");
            return a;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Candidate prefab names in order of preference; the Rengoku and Robin wands pass the
            // same three names in other orders to their own kits.
            return EdwardKit.PickBase(catalog, new[] { "PropWandOfBasics", "PropWandOfElements", "PropWandOfTelekinesis" });
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // The codes are alternatives, and the one result is the shared base data for all five
            // spells; a null result means none was found.
            var baseData = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_BLS_AEGIS");
            if (baseData == null) { Plugin.Log.LogError("Power Wand: couldn't find any of the game's spells to base it on."); return false; }

            // Every call passes the template, the catalog, the shared base data, a display name, a
            // key, charges and recharge from config, a flag, then two game spell codes chosen for
            // that spell. Only Blood Devil fills the flag from its Secret setting; the others pass
            // false.
            var hammer = EdwardKit.Add<PowerHammerSpell>(tpl, c, baseData, "Blood Hammer", KeyHammer, Cfg.PowerHammerCharges.Value, Cfg.PowerHammerRecharge.Value, false,
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            var spear = EdwardKit.Add<PowerSpearSpell>(tpl, c, baseData, "Blood Spear", KeySpear, Cfg.PowerSpearCharges.Value, Cfg.PowerSpearRecharge.Value, false,
                "SPELL_FIR_BALLS", "SPELL_TEL_TELE_BLAST");
            var shield = EdwardKit.Add<PowerShieldSpell>(tpl, c, baseData, "Blood Shield", KeyShield, Cfg.PowerShieldCharges.Value, Cfg.PowerShieldRecharge.Value, false,
                "SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA");
            var bond = EdwardKit.Add<PowerBondSpell>(tpl, c, baseData, "Blood Bond", KeyBond, Cfg.PowerBondCharges.Value, Cfg.PowerBondRecharge.Value, false,
                "SPELL_TEL_TELE_LOCK", "SPELL_ARC_GRAB_ANA");
            var devil = EdwardKit.Add<PowerDevilSpell>(tpl, c, baseData, "Blood Devil", KeyDevil, Cfg.PowerDevilCharges.Value, Cfg.PowerDevilRecharge.Value, Cfg.PowerDevilSecret.Value,
                "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST");

            // Replaces the whole list, in the same order as the keys in Phrases and SpellAbout.
            voice.spells = new YAPYAP.Spell[] { hammer, spear, shield, bond, devil };
            return true;
        }
    }
}
