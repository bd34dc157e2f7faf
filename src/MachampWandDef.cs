/*
 * Defines the Machamp wand for the custom wand framework: identity, tint and series, five voice
 * phrases and descriptions keyed by constants, its own base-prefab search, and Setup. PickBase
 * walks a preference list of wand prefabs and falls back to the catalog's PushSpell wand. Setup
 * clones base data into five ToshiroKit spells, marks No Guard secret from config, and installs
 * all five on the voice spell.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using static JujutsuWand.ToshiroKit;

namespace JujutsuWand
{
    // Machamp (Pokemon). Five ToshiroKit spells:
    //   "Dynamic Punch" — heavy punch: dazes, then confuses
    //   "Seismic Toss"  — grab a monster, slam it down with a shockwave
    //   "Bulk Up"       — half damage taken, half knockback
    //   "Strength"      — speed + stamina, shove things out of the way
    //   "No Guard"      — secret: double hit, can't miss, double damage taken
    internal sealed class MachampWandDef : CustomWand
    {
        /// <summary>
        /// These keys are shared by Phrases, SpellAbout and AddSpell. A duplicate key value would
        /// make the Dictionary.Add calls throw.
        /// </summary>
        public const string KeyPunch    = "MACHAMP_DYNAMIC_PUNCH";
        public const string KeyToss     = "MACHAMP_SEISMIC_TOSS";
        public const string KeyBulk     = "MACHAMP_BULK_UP";
        public const string KeyStrength = "MACHAMP_STRENGTH";
        public const string KeyNoGuard  = "MACHAMP_NO_GUARD";

        public override string Id { get { return "MachampWand"; } }
        public override string NameKey { get { return "MACHAMP_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.MachampWandName.Value; } }
        public override Color Tint { get { return new Color(0.72f, 0.78f, 0.88f, 1f); } }
        public override string Series { get { return "Pokemon"; } }

        // overwrite the host spell; we have five custom spells
        protected override System.Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyPunch,    Cfg.MachampPunchPhrase.Value);
            p.Add(KeyToss,     Cfg.MachampTossPhrase.Value);
            p.Add(KeyBulk,     Cfg.MachampBulkPhrase.Value);
            p.Add(KeyStrength, Cfg.MachampStrengthPhrase.Value);
            p.Add(KeyNoGuard,  Cfg.MachampNoGuardPhrase.Value);
            return p;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyPunch,    "A heavy punch of orange light. A monster is dazed, then staggers about confused.");
            p.Add(KeyToss,     "Grab the monster in front of you, haul it into the air and slam it down. The shockwave hits what's near.");
            p.Add(KeyBulk,     "Your muscles swell: you take half damage and half the knockback for a while.");
            p.Add(KeyStrength, "Move faster, never tire, and shove furniture, loot and monsters out of your way.");
            p.Add(KeyNoGuard,  "Your punches hit twice as hard and can't miss, but you take double damage.");
            return p;
        }

        // Telekinesis first, then Basics, then Elements.
        protected override GameObject PickBase(Catalog catalog)
        {
            // Tries each name in order and returns the first prefab that exists and carries a
            // NetworkPuppetWandProp whose Spell is a VoiceSpell, the type Setup is handed. For
            // example, if PropWandOfTelekinesis is missing and PropWandOfBasics exists with a
            // VoiceSpell, the Basics prefab is returned and Elements is never looked up.
            foreach (string kw in new[] { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" })
            {
                GameObject prefab = catalog.PrefabNamed(kw);
                // A missing prefab is skipped rather than treated as an error.
                if (prefab == null) { continue; }
                NetworkPuppetWandProp puppet = prefab.GetComponent<NetworkPuppetWandProp>();
                // A prefab without the component, or whose spell is a different type, is also
                // skipped.
                if (puppet != null && puppet.Spell is VoiceSpell)
                {
                    return prefab;
                }
            }
            // Reached only when no name in the list qualifies.
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // The Telekinesis blast is the first candidate here, and finding any one is enough. A
            // null result logs an error and stops the build.
            SpellData baseData = c.Data(new[] {
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_BLS_AEGIS", "SPELL_FIR_MINE" });
            if (baseData == null)
            {
                Plugin.Log.LogError("Machamp Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }

            var punch = AddSpell<MachampPunchSpell>(tpl, c, baseData,
                "Dynamic Punch", KeyPunch, Cfg.MachampPunchCharges.Value, Cfg.MachampPunchRecharge.Value,
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            // Every AddSpell call reuses the same baseData but passes its own pair of game spell
            // ids.
            var toss = AddSpell<MachampTossSpell>(tpl, c, baseData,
                "Seismic Toss", KeyToss, Cfg.MachampTossCharges.Value, Cfg.MachampTossRecharge.Value,
                "SPELL_TEL_TELE_FLOAT", "SPELL_TEL_TELE_BLAST");
            var bulk = AddSpell<MachampBulkSpell>(tpl, c, baseData,
                "Bulk Up", KeyBulk, Cfg.MachampBulkCharges.Value, Cfg.MachampBulkRecharge.Value,
                "SPELL_BLS_AEGIS", "SPELL_BLS_MERCI");
            var strength = AddSpell<MachampStrengthSpell>(tpl, c, baseData,
                "Strength", KeyStrength, Cfg.MachampStrengthCharges.Value, Cfg.MachampStrengthRecharge.Value,
                "SPELL_FIR_LEGS", "SPELL_BAS_UPDOG");
            var noGuard = AddSpell<MachampNoGuardSpell>(tpl, c, baseData,
                "No Guard", KeyNoGuard, Cfg.MachampNoGuardCharges.Value, Cfg.MachampNoGuardRecharge.Value,
                "SPELL_FIR_TONGUE", "SPELL_BLS_AEGIS");
            // Only No Guard gets a secret flag, applied from config after the component exists.
            noGuard.isSecret = Cfg.MachampNoGuardSecret.Value;

            // These five spells, in this order, make up the wand; returning true tells the caller
            // that setup succeeded.
            voice.spells = new Spell[] { punch, toss, bulk, strength, noGuard };
            return true;
        }
    }
}
