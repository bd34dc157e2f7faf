/*
 * Builds the Chopper wand: five voice spells with phrases from config, fixed descriptions, and
 * charges and recharge times from config. Both base wand choice and each spell's construction go
 * through OnePieceKit. For each spell it receives a donor name list, the shared fallback, a look
 * source and a secret flag. Setup returns false before adding any spell when none of its four
 * fallback donors is found.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    internal sealed class ChopperWandDef : CustomWand
    {
        /// <summary>
        /// Each constant keys one spell's phrase, description and Setup entry, so the three stay
        /// matched for that spell.
        /// </summary>
        public const string KeyHeavy = "CHOPPER_HEAVY_POINT";
        public const string KeyHorn = "CHOPPER_HORN_POINT";
        public const string KeyDoctor = "CHOPPER_DOCTOR";
        public const string KeyWalk = "CHOPPER_WALK_POINT";
        public const string KeyMonster = "CHOPPER_MONSTER_POINT";

        public override string Id { get { return "ChopperWand"; } }
        public override string NameKey { get { return "CHOPPER_WAND_NAME"; } }
        /// <summary>
        /// Comes from config on each read, while Id and NameKey are fixed strings.
        /// </summary>
        public override string DisplayName { get { return Cfg.ChopperWandName.Value; } }
        public override Color Tint { get { return new Color(0.95f, 0.6f, 0.7f, 1f); } }
        public override string Series { get { return "OnePiece"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var d = new Dictionary<string, string>();
            // A new dictionary is built on every call, so config edits show up the next time
            // phrases are requested.
            d.Add(KeyHeavy, Cfg.ChopperHeavyPhrase.Value);
            d.Add(KeyHorn, Cfg.ChopperHornPhrase.Value);
            d.Add(KeyDoctor, Cfg.ChopperDoctorPhrase.Value);
            d.Add(KeyWalk, Cfg.ChopperWalkPhrase.Value);
            d.Add(KeyMonster, Cfg.ChopperMonsterPhrase.Value);
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyHeavy, "A giant furry fist bursts out in front of you and punches everything there away.");
            d.Add(KeyHorn, "Lower a pair of huge antlers and charge forward, throwing aside everything in your path.");
            d.Add(KeyDoctor, "A big medicine pill heals the teammate you look at, or you if no one's there.");
            d.Add(KeyWalk, "Drop to four legs and run much faster for a while, without tiring.");
            d.Add(KeyMonster, "Grow into a huge shaggy beast: you take less damage and smash everything around you.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            return OnePieceKit.Base(catalog, new[] { "PropWandOfBasics", "PropWandOfTelekinesis", "PropWandOfElements" });
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            var fallback = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_BLS_MERCI", "SPELL_FIR_MINE");
            if (fallback == null) { Plugin.Log.LogError("Chopper Wand: couldn't find any of the game's spells to base it on."); return false; }

            // punchLook is passed to Heavy Point, Horn Point and Monster Point. Doctor and Walk
            // Point pass null instead.
            var punchLook = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            var heavy = OnePieceKit.Add<ChopperHeavySpell>(tpl, c, fallback, new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" },
                "Heavy Point", KeyHeavy, Cfg.ChopperHeavyCharges.Value, Cfg.ChopperHeavyRecharge.Value, punchLook, false);
            var horn = OnePieceKit.Add<ChopperHornSpell>(tpl, c, fallback, new[] { "SPELL_ARC_BLINK", "SPELL_BAS_VENTO" },
                "Horn Point", KeyHorn, Cfg.ChopperHornCharges.Value, Cfg.ChopperHornRecharge.Value, punchLook, false);
            var doctor = OnePieceKit.Add<ChopperDoctorSpell>(tpl, c, fallback, new[] { "SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA" },
                "Doctor", KeyDoctor, Cfg.ChopperDoctorCharges.Value, Cfg.ChopperDoctorRecharge.Value, null, false);
            var walk = OnePieceKit.Add<ChopperWalkSpell>(tpl, c, fallback, new[] { "SPELL_BAS_UPDOG", "SPELL_ARC_BLINK" },
                "Walk Point", KeyWalk, Cfg.ChopperWalkCharges.Value, Cfg.ChopperWalkRecharge.Value, null, false);
            // Monster Point is the only spell that takes its secret flag from config; the other
            // four pass false.
            var monster = OnePieceKit.Add<ChopperMonsterSpell>(tpl, c, fallback, new[] { "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST" },
                "Monster Point", KeyMonster, Cfg.ChopperMonsterCharges.Value, Cfg.ChopperMonsterRecharge.Value, punchLook,
                Cfg.ChopperMonsterSecret.Value);

            // The spells are in the same order as the key constants.
            voice.spells = new YAPYAP.Spell[] { heavy, horn, doctor, walk, monster };
            return true;
        }
    }
}
