/*
 * Defines a five-spell voice wand. It supplies the wand's id, name key, configured display name,
 * tint and series, and maps each spell key to a configured spoken phrase and a player-facing
 * description. It also picks a prefab to build on, and in Setup attaches the five spell components
 * to that template. Setup needs fallback spell data before it adds anything. The order of the
 * array given to voice.spells fixes the order the voice spell holds the spells in.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Wand 10: Tengen Uzui — sound & explosion (Demon Slayer).</summary>
    internal sealed class TengenWandDef : CustomWand
    {
        /// <summary>
        /// Phrases, SpellAbout and Setup all use the same key for a spell, so its phrase,
        /// description and spell data meet under one string; renaming the key in only one place
        /// would split them apart.
        /// </summary>
        public const string KeyRoaring = "TENGEN_ROARING";   // Sound Breathing: Roaring Blades
        public const string KeyString = "TENGEN_STRING_PERFORMANCE"; // String Performance — explosion barrage
        public const string KeyBeads = "TENGEN_BOMB_BEADS";      // Bomb Beads
        public const string KeySmoke = "TENGEN_NINJA_SMOKE";     // Ninja Smoke
        public const string KeyScore = "TENGEN_MUSICAL_SCORE";   // Musical Score

        public override string Id { get { return "TengenWand"; } }
        public override string NameKey { get { return "TENGEN_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.TengenWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.88f, 0.6f, 1f); } }
        public override string Series { get { return "DemonSlayer"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            // Dictionary.Add throws on a repeated key, so the five keys must stay distinct.
            var phrases = new Dictionary<string, string>();
            phrases.Add(KeyRoaring, Cfg.TengenRoaringPhrase.Value);
            phrases.Add(KeyString, Cfg.TengenStringPhrase.Value);
            phrases.Add(KeyBeads, Cfg.TengenBeadsPhrase.Value);
            phrases.Add(KeySmoke, Cfg.TengenSmokePhrase.Value);
            phrases.Add(KeyScore, Cfg.TengenScorePhrase.Value);
            return phrases;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var about = new Dictionary<string, string>();
            about.Add(KeyRoaring, "Crossed slashes that explode where they land, one after another, further each time.");
            about.Add(KeyString,  "A whirling barrage: small explosions go off all around you, on monsters in reach first.");
            about.Add(KeyBeads,   "Fling a fan of beads that pop a moment later, stunning monsters near them.");
            about.Add(KeySmoke,   "A smoke bomb: monsters lose track of you and you slip away quickly.");
            about.Add(KeyScore,   "Read the monsters' rhythm: dodge every attack for a while.");
            return about;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Passes three candidate base prefab names to the shared helper, in this order.
            return DemonSlayerSetup.Base(catalog, new string[] { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" });
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // fb is the fallback data passed to every Add call below; a null result makes Setup
            // log and return false before any component is added to the template.
            var fb = c.Data(new string[] { "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });
            if (fb == null) { Plugin.Log.LogError("Tengen Wand: couldn't find any of the game's spells to base it on."); return false; }

            // Each Add gets the template, the catalog, the fallback data, a display label, its
            // key, the configured charge count and recharge value, a secret flag and its own list
            // of game spell ids.
            var roaring = DemonSlayerKit.Add<TengenRoaringSpell>(tpl, c, fb, "Roaring Blades", KeyRoaring, Cfg.TengenRoaringCharges.Value, Cfg.TengenRoaringRecharge.Value, false, new string[] { "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST" });
            var stringp  = DemonSlayerKit.Add<TengenStringSpell>(tpl, c, fb, "String Performance", KeyString, Cfg.TengenStringCharges.Value, Cfg.TengenStringRecharge.Value, false, new string[] { "SPELL_BAS_TEMPEST", "SPELL_FIR_MINE" });
            var beads    = DemonSlayerKit.Add<TengenBeadsSpell>(tpl, c, fb, "Bomb Beads", KeyBeads, Cfg.TengenBeadsCharges.Value, Cfg.TengenBeadsRecharge.Value, false, new string[] { "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST" });
            var smoke    = DemonSlayerKit.Add<TengenSmokeSpell>(tpl, c, fb, "Ninja Smoke", KeySmoke, Cfg.TengenSmokeCharges.Value, Cfg.TengenSmokeRecharge.Value, false, new string[] { "SPELL_ILU_SCOUT", "SPELL_ARC_BLINK" });
            // Musical Score is the only spell that reads its secret flag from config; the other
            // four pass false.
            var score    = DemonSlayerKit.Add<TengenScoreSpell>(tpl, c, fb, "Musical Score", KeyScore, Cfg.TengenScoreCharges.Value, Cfg.TengenScoreRecharge.Value, Cfg.TengenScoreSecret.Value, new string[] { "SPELL_BLS_AEGIS", "SPELL_BAS_VENTO" });
            // Assigning a new array replaces whatever list the template's voice spell held before.
            voice.spells = new Spell[] { roaring, stringp, beads, smoke, score };
            return true;
        }
    }
}
