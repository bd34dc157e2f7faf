/*
 * Describes a five-spell wand built through LawKit. PickBase passes three prefab names to
 * LawKit.Base. Setup resolves a fallback spell data record and an impact source, then adds each
 * spell with two candidate source names, a display name, its key, config charges and recharge, and
 * an impact source or null. It finishes by setting the voice spell's list. Setup returns false
 * before adding anything when no fallback is found.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Law wand: five spells built through the LawKit helpers on a telekinesis, basics or elements
    /// wand.
    /// </summary>
    internal sealed class LawWandDef : CustomWand
    {
        public override string Id { get { return "LawWand"; } }
        public override string NameKey { get { return "LAW_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.LawWandName.Value; } }
        public override Color Tint { get { return new Color(0.55f, 0.75f, 1f, 1f); } }
        public override string Series { get { return "OnePiece"; } }
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Each key appears once in Phrases, once in SpellAbout and once in Setup. Dictionary.Add
        /// throws on a repeat, so the five must stay distinct.
        /// </summary>
        public const string KeyShock = "LAW_COUNTER_SHOCK";
        public const string KeyTakt = "LAW_TAKT";
        public const string KeyShambles = "LAW_SHAMBLES";
        public const string KeyScan = "LAW_SCAN";
        public const string KeyGamma = "LAW_GAMMA_KNIFE";

        public override Dictionary<string, string> Phrases()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyShock, Cfg.LawShockPhrase.Value);
            d.Add(KeyTakt, Cfg.LawTaktPhrase.Value);
            d.Add(KeyShambles, Cfg.LawShamblesPhrase.Value);
            d.Add(KeyScan, Cfg.LawScanPhrase.Value);
            d.Add(KeyGamma, Cfg.LawGammaPhrase.Value);
            return d;
        }
        public override Dictionary<string, string> SpellAbout()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyShock, "An electric palm strike: a shock bursts from what's right in front of you, stunning and throwing it.");
            d.Add(KeyTakt, "A blue room spreads around you; the monsters and loose objects in it float up, then are flung the way you look.");
            d.Add(KeyShambles, "Swap places with the monster, teammate or object you're looking at.");
            d.Add(KeyScan, "A dome sees through everything: monsters inside show through walls for your team, and loot shows its value.");
            d.Add(KeyGamma, "A blade of light slides into a monster without a mark, holds it, then hurts it badly from within.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // The names are passed in the order telekinesis, basics, elements; how one is chosen
            // is left to LawKit.Base.
            return LawKit.Base(catalog, "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements");
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // safeSpell is the shared fallback for all five spells. If none of the three names
            // resolves, Setup logs the error and returns false.
            var safeSpell = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (safeSpell == null)
            {
                Plugin.Log.LogError("Law Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // impactBase has only one candidate, so it is null whenever that spell is absent.
            // Every call that passes it must therefore cope with null.
            var impactBase = c.Data("SPELL_TEL_TELE_BLAST");

            // Shock, Takt and Gamma Knife pass impactBase as the impact source, while Shambles and
            // Scan pass null.
            var shock = LawKit.Add<LawCounterShockSpell>(tpl, c, safeSpell, new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" }, "Counter Shock", KeyShock, Cfg.LawShockCharges.Value, Cfg.LawShockRecharge.Value, impactBase);
            var takt = LawKit.Add<LawTaktSpell>(tpl, c, safeSpell, new[] { "SPELL_TEL_TELE_FLOAT", "SPELL_TEL_TELE_LOCK" }, "Room Takt", KeyTakt, Cfg.LawTaktCharges.Value, Cfg.LawTaktRecharge.Value, impactBase);
            var shambles = LawKit.Add<LawShamblesSpell>(tpl, c, safeSpell, new[] { "SPELL_ARC_SWAP", "SPELL_ARC_BLINK" }, "Shambles", KeyShambles, Cfg.LawShamblesCharges.Value, Cfg.LawShamblesRecharge.Value, null);
            var scan = LawKit.Add<LawScanSpell>(tpl, c, safeSpell, new[] { "SPELL_ARC_ASTRAL_EYES", "SPELL_ILU_SCOUT" }, "Room Scan", KeyScan, Cfg.LawScanCharges.Value, Cfg.LawScanRecharge.Value, null);
            // Only Gamma Knife passes a secret flag from config, as the last argument.
            var gamma = LawKit.Add<LawGammaKnifeSpell>(tpl, c, safeSpell, new[] { "SPELL_ARC_LUX_ANA", "SPELL_TEL_TELE_BLAST" }, "Gamma Knife", KeyGamma, Cfg.LawGammaCharges.Value, Cfg.LawGammaRecharge.Value, impactBase, Cfg.LawGammaSecret.Value);

            // The array order sets the order of the spells in the voice spell, and true is
            // returned only after this assignment.
            voice.spells = new Spell[] { shock, takt, shambles, scan, gamma };
            return true;
        }
    }
}
