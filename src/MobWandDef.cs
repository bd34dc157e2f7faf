/*
 * Describes a five-spell psychic wand as keys, phrases, descriptions and five JinwooKit.Add calls.
 * Setup checks that at least one base spell exists, then adds each component in turn. Each call is
 * given the template, catalog, fallback, display name, key, configured charges and recharge, a
 * secret flag, and candidate spell names. The five resulting components become the VoiceSpell's
 * spell list, in order.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using BC = YAPYAP.SpellChoice.SpellComponent.BaseColor;

namespace JujutsuWand
{
    /// <summary>
    /// Mob wand: five psychic spells. It leaves base prefab choice and per-spell setup to JinwooKit.
    /// </summary>
    internal sealed class MobWandDef : CustomWand
    {
        public override string Id       { get { return "MobWand"; } }
        public override string NameKey  { get { return "MOB_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.MobWandName.Value; } }
        public override Color Tint      { get { return new Color(0.85f, 0.95f, 1.00f, 1f); } }
        public override string Series   { get { return "Other"; } }
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Each key must match across the config phrase, the description and the key given to
        /// JinwooKit.Add in Setup.
        /// </summary>
        public const string KeyCrush     = "MOB_PSYCHIC_CRUSH";
        public const string KeyPush      = "MOB_PSYCHIC_PUSH";
        public const string KeyLevitate  = "MOB_LEVITATE";
        public const string KeyBarrier   = "MOB_BARRIER";
        public const string KeyHundred   = "MOB_HUNDRED_PERCENT";

        /// <summary>
        /// Reads the phrases from config on each call and pairs each one with its key.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string> {
                { KeyCrush, Cfg.MobCrushPhrase.Value }, { KeyPush, Cfg.MobPushPhrase.Value },
                { KeyLevitate, Cfg.MobLevitatePhrase.Value }, { KeyBarrier, Cfg.MobBarrierPhrase.Value },
                { KeyHundred, Cfg.MobHundredPhrase.Value } };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string> {
                { KeyCrush, "Invisible force closes on what you look at and crushes it." },
                { KeyPush, "Shove everything in front of you away." },
                { KeyLevitate, "Float and fly where you look for a while." },
                { KeyBarrier, "Psychic barriers around you and the teammates near you block every attack for a moment." },
                { KeyHundred, "Everything you've held back explodes out of you at once." } };
        }

        /// <summary>
        /// The choice of base prefab is left entirely to JinwooKit.PickBase, with no candidate
        /// names passed from here.
        /// </summary>
        protected override GameObject PickBase(Catalog c) { return JinwooKit.PickBase(c); }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // fallback is passed to every Add call for when its own candidates are missing. If
            // none of these four names resolves, Setup logs an error and returns false before
            // adding anything.
            SpellData fallback = c.Data("SPELL_TEL_TELE_BLAST","SPELL_BAS_VENTO","SPELL_FIR_MINE","SPELL_BLS_AEGIS");
            if (fallback == null) { Plugin.Log.LogError("Mob Wand: couldn't find any of the game's spells to base it on."); return false; }

            // The two trailing names are the candidate source spells for this component; the false
            // before them is its secret flag.
            MobCrushSpell crush = JinwooKit.Add<MobCrushSpell>(tpl, c, fallback, "Psychic Crush",
                KeyCrush, Cfg.MobCrushCharges.Value, Cfg.MobCrushRecharge.Value, false,
                "SPELL_TEL_TELE_LOCK","SPELL_TEL_TELE_BLAST");
            MobPushSpell push = JinwooKit.Add<MobPushSpell>(tpl, c, fallback, "Psychic Push",
                KeyPush, Cfg.MobPushCharges.Value, Cfg.MobPushRecharge.Value, false,
                "SPELL_TEL_TELE_BLAST","SPELL_BAS_VENTO");
            // Levitate draws on the UPDOG or FLOAT_DOG data rather than the blast/push sources
            // used by the first two spells.
            MobLevitateSpell lev = JinwooKit.Add<MobLevitateSpell>(tpl, c, fallback, "Levitate",
                KeyLevitate, Cfg.MobLevitateCharges.Value, Cfg.MobLevitateRecharge.Value, false,
                "SPELL_BAS_UPDOG","SPELL_TEL_FLOAT_DOG");
            MobBarrierSpell bar = JinwooKit.Add<MobBarrierSpell>(tpl, c, fallback, "Barrier",
                KeyBarrier, Cfg.MobBarrierCharges.Value, Cfg.MobBarrierRecharge.Value, false,
                "SPELL_BLS_AEGIS","SPELL_BLS_BUB_ANA");
            // Only this last spell takes its secret flag from config; the other four pass false.
            MobHundredSpell hund = JinwooKit.Add<MobHundredSpell>(tpl, c, fallback, "??? 100%",
                KeyHundred, Cfg.MobHundredCharges.Value, Cfg.MobHundredRecharge.Value, Cfg.MobHundredSecret.Value,
                "SPELL_FIR_MINE","SPELL_BAS_TEMPEST");

            // The array order here is the spell order on the voice spell, and every component
            // created above is included.
            voice.spells = new Spell[] { crush, push, lev, bar, hund };
            return true;
        }
    }
}
