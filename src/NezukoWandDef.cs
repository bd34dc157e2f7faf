/*
 * Builds the Nezuko wand. PickBase hands the choice of base wand to DemonSlayerSetup.Base. Setup
 * adds five spells through DemonSlayerKit.Add, passing each the shared fallback data, a display
 * name, its key, configured charges and recharge, a secret flag and two game spell keys. It then
 * replaces the voice spell's list with those five. Phrases and SpellAbout give the spoken phrase
 * and description for each key.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Wand 12: Nezuko. Five pink-flame spells, each built off real base spells: Exploding
    // Blood, Demon Kick, Shrink, Purifying Flame, Awakened Form (the secret pick).
    internal sealed class NezukoWandDef : CustomWand
    {
        public override string Id { get { return "NezukoWand"; } }
        public override string NameKey { get { return "NEZUKO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.NezukoWandName.Value; } }

        // The palette: bamboo-flute pink, with a floor to read on dark walls.
        public override Color Tint { get { return new Color(1f, 0.75f, 0.85f, 1f); } }

        public override string Series { get { return "DemonSlayer"; } }

        protected override Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Each key is shared by Phrases, SpellAbout and the DemonSlayerKit.Add call in Setup, so all three
        /// must change together.
        /// </summary>
        public const string KeyBlood = "NEZUKO_EXPLODING_BLOOD", KeyKick = "NEZUKO_DEMON_KICK",
                            KeyShrink = "NEZUKO_SHRINK", KeyPurify = "NEZUKO_PURIFYING_FLAME",
                            KeyAwaken = "NEZUKO_AWAKENED_FORM";

        /// <summary>
        /// Each call reads the config values afresh and builds a new dictionary, so a changed
        /// phrase shows up the next time this is read.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyBlood, Cfg.NezukoBloodPhrase.Value }, { KeyKick, Cfg.NezukoKickPhrase.Value },
                { KeyShrink, Cfg.NezukoShrinkPhrase.Value }, { KeyPurify, Cfg.NezukoPurifyPhrase.Value },
                { KeyAwaken, Cfg.NezukoAwakenPhrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyBlood, "Drops of your blood fly to where you aim and burst into pink flame; monsters caught keep burning." },
                { KeyKick, "A kick that sends whatever is in front of you flying and dazes monsters." },
                { KeyShrink, "Become tiny and quick for a while. Say it again to grow back." },
                { KeyPurify, "Pink flames heal the teammate you look at (or you) and speed them up for a moment." },
                { KeyAwaken, "A demon form: faster, tougher, harder-hitting, and monsters near you burn." },
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Elements is tried first, then Basics and Telekinesis, else the wand with Push; see
            // DemonSlayerSetup.Base.
            return DemonSlayerSetup.Base(catalog, "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis");
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Mine is tried first, then Tele-Blast, then Vento; when none resolve, Setup logs and
            // returns false before any spell is added, otherwise baseData goes to every
            // DemonSlayerKit.Add call.
            var baseData = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            if (baseData == null) { Plugin.Log.LogError("Nezuko Wand: couldn't find any of the game's spells to base it on."); return false; }

            // Every call passes false as the secret flag except Awakened Form, whose flag comes
            // from the config.
            var blood = DemonSlayerKit.Add<NezukoBloodSpell>(tpl, c, baseData, "Exploding Blood", KeyBlood,
                Cfg.NezukoBloodCharges.Value, Cfg.NezukoBloodRecharge.Value, false,
                "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
            var kick = DemonSlayerKit.Add<NezukoKickSpell>(tpl, c, baseData, "Demon Kick", KeyKick,
                Cfg.NezukoKickCharges.Value, Cfg.NezukoKickRecharge.Value, false,
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            var shrink = DemonSlayerKit.Add<NezukoShrinkSpell>(tpl, c, baseData, "Shrink", KeyShrink,
                Cfg.NezukoShrinkCharges.Value, Cfg.NezukoShrinkRecharge.Value, false,
                "SPELL_BAS_UPDOG", "SPELL_ILU_SCOUT");
            var purify = DemonSlayerKit.Add<NezukoPurifySpell>(tpl, c, baseData, "Purifying Flame", KeyPurify,
                Cfg.NezukoPurifyCharges.Value, Cfg.NezukoPurifyRecharge.Value, false,
                "SPELL_BLS_MERCI", "SPELL_FIR_MINE");
            var awaken = DemonSlayerKit.Add<NezukoAwakenSpell>(tpl, c, baseData, "Awakened Form", KeyAwaken,
                Cfg.NezukoAwakenCharges.Value, Cfg.NezukoAwakenRecharge.Value, Cfg.NezukoAwakenSecret.Value,
                "SPELL_BLS_AEGIS", "SPELL_FIR_MINE");

            // The order of this array is the order of voice.spells, with Awakened Form last.
            voice.spells = new Spell[] { blood, kick, shrink, purify, awaken };
            return true;
        }
    }
}
