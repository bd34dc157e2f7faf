/*
 * Defines a five-spell voice wand built through the LawKit helper. PickBase hands LawKit three
 * candidate prefab names. Setup finds fallback spell data, then adds one component per spell with
 * its own list of game spell ids and its configured charges and recharge. Three spells also
 * receive aoeBase, which is data from a blast spell, while Glacier and Ice Wall receive null. When
 * no fallback data is found, Setup logs an error, returns false and adds nothing.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Newer 2: Shoto Todoroki — fire / ice (My Hero Academia).</summary>
    internal sealed class TodorokiWandDef : CustomWand
    {
        /// <summary>
        /// These keys join each spell's phrase, description and spell data; Dictionary.Add in
        /// Phrases and SpellAbout throws if two of them match.
        /// </summary>
        public const string KeyFist = "TODOROKI_FLASHFIRE_FIST";     // Flashfire Fist — fire jet
        public const string KeyBurn = "TODOROKI_PROMINENCE_BURN";     // Prominence Burn — wide arc of flame
        public const string KeyGlacier = "TODOROKI_GLACIER";         // Glacier — wave of ice that freezes
        public const string KeyWall = "TODOROKI_ICE_WALL";           // Ice Wall
        public const string KeyHeat = "TODOROKI_HEAT_WAVE";          // Heat wave after an ice cage

        public override string Id { get { return "TodorokiWand"; } }
        public override string NameKey { get { return "TODOROKI_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.TodorokiWandName.Value; } }
        public override Color Tint { get { return new Color(0.85f, 0.75f, 0.95f, 1f); } }
        public override string Series { get { return "MyHeroAcademia"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var phrases = new Dictionary<string, string>();
            phrases.Add(KeyFist, Cfg.TodorokiFistPhrase.Value);
            phrases.Add(KeyBurn, Cfg.TodorokiBurnPhrase.Value);
            phrases.Add(KeyGlacier, Cfg.TodorokiGlacierPhrase.Value);
            phrases.Add(KeyWall, Cfg.TodorokiWallPhrase.Value);
            phrases.Add(KeyHeat, Cfg.TodorokiHeatPhrase.Value);
            return phrases;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var about = new Dictionary<string, string>();
            about.Add(KeyFist, "A roaring jet of fire straight down the line you aim, burning everything until a wall.");
            about.Add(KeyBurn, "A wave of white-hot flame rolls out in a wide arc in front of you.");
            about.Add(KeyGlacier, "A wave of ice races along the floor; every monster it reaches is locked in ice.");
            about.Add(KeyWall, "A thick wall of ice blocks the corridor in front of you until it melts.");
            about.Add(KeyHeat, "Freeze every monster around you solid, then blow the ice apart in one huge blast of heat.");
            return about;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            return LawKit.Base(catalog, new string[] { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" });
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // fb is the general fallback given to every Add call; its id list differs from
            // aoeBase's, so fb and aoeBase can hold different data.
            var fb = c.Data(new string[] { "SPELL_FIR_BALLS", "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });
            if (fb == null) { Plugin.Log.LogError("Todoroki Wand: couldn't find any of the game's spells to base it on."); return false; }
            // aoeBase can be null when neither id is found; it is passed as is to the Add calls.
            var aoeBase = c.Data(new string[] { "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST" });   // booms/explosions borrowed from here
            // The argument order in LawKit.Add differs from the other kits: the game spell id list
            // comes before the label and key, and the secret flag comes last.
            var fist    = LawKit.Add<TodorokiFistSpell>(tpl, c, fb, new string[] { "SPELL_FIR_TONGUE", "SPELL_FIR_BALLS" }, "Flashfire Fist", KeyFist, Cfg.TodorokiFistCharges.Value, Cfg.TodorokiFistRecharge.Value, aoeBase, false);
            var burn    = LawKit.Add<TodorokiBurnSpell>(tpl, c, fb, new string[] { "SPELL_FIR_BALLS", "SPELL_BAS_TEMPEST" }, "Prominence Burn", KeyBurn, Cfg.TodorokiBurnCharges.Value, Cfg.TodorokiBurnRecharge.Value, aoeBase, false);
            // The ice spells pass null in the slot where the fire spells pass aoeBase.
            var glacier = LawKit.Add<TodorokiGlacierSpell>(tpl, c, fb, new string[] { "SPELL_ICE_LOCK_FROST", "SPELL_TEL_TELE_LOCK" }, "Glacier", KeyGlacier, Cfg.TodorokiGlacierCharges.Value, Cfg.TodorokiGlacierRecharge.Value, null, false);
            var wall    = LawKit.Add<TodorokiIceWallSpell>(tpl, c, fb, new string[] { "SPELL_ICE_LOCK_FROST", "SPELL_BLS_AEGIS" }, "Ice Wall", KeyWall, Cfg.TodorokiWallCharges.Value, Cfg.TodorokiWallRecharge.Value, null, false);
            // Heat Wave is the only spell that reads its secret flag from config; the other four
            // pass false.
            var heat    = LawKit.Add<TodorokiHeatWaveSpell>(tpl, c, fb, new string[] { "SPELL_FIR_MINE", "SPELL_ICE_LOCK_FROST" }, "Heat Wave", KeyHeat, Cfg.TodorokiHeatCharges.Value, Cfg.TodorokiHeatRecharge.Value, aoeBase, Cfg.TodorokiHeatSecret.Value);
            // The order of this array fixes the order of the five spells in the voice spell.
            voice.spells = new Spell[] { fist, burn, glacier, wall, heat };
            return true;
        }
    }
}
