using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Earth alchemy: <see cref="EdwardSpikesSpell"/> bursts a line of stone spikes out of the floor
    /// ahead of the caster, throwing up everything they catch; <see cref="EdwardHandsSpell"/> raises stone
    /// hands where you aim that hold every monster near there; <see cref="EdwardWallSpell"/> raises a thick
    /// wall in front of you that nothing gets through until it sinks back down; <see cref="EdwardRepairSpell"/>
    /// mends the teammate you're looking at (or you) and plates them in steel for a while; and
    /// <see cref="EdwardStoneSpell"/> is the Philosopher's Stone - for a while, your Edward Wand spells are
    /// far stronger.</summary>
    internal sealed class EdwardWandDef : CustomWand
    {
        /// <summary>
        /// Changing a string changes the key that this spell's phrase, description and spell data
        /// are stored under. The constant names themselves can be renamed freely.
        /// </summary>
        public const string KeySpikes = "EDWARD_STONE_SPIKES", KeyHands = "EDWARD_EARTH_HANDS",
            KeyWall = "EDWARD_ALCHEMY_WALL", KeyRepair = "EDWARD_REPAIR", KeyStone = "EDWARD_PHILOSOPHERS_STONE";

        public override string Id => "EdwardWand";
        public override string NameKey => "EDWARD_WAND_NAME";
        public override string DisplayName => Cfg.EdwardWandName.Value;
        public override Color Tint => new Color(0.78f, 0.84f, 1f, 1f); // silvery steel-blue, idle
        public override string Series => "Other";
        protected override Type KeepSpellType => null; // a fresh wand

        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeySpikes, Cfg.EdwardSpikesPhrase.Value },
            { KeyHands, Cfg.EdwardHandsPhrase.Value },
            { KeyWall, Cfg.EdwardWallPhrase.Value },
            { KeyRepair, Cfg.EdwardRepairPhrase.Value },
            { KeyStone, Cfg.EdwardStonePhrase.Value },
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeySpikes, "A line of stone spikes bursts up out of the floor ahead of you, throwing up and hurting everything they catch." },
            { KeyHands, "Stone hands burst out of the floor where you aim and hold every monster near there." },
            { KeyWall, "A thick stone wall rises in front of you. Nothing gets through until it sinks back down." },
            { KeyRepair, "Mend the teammate you look at (or yourself) and plate them in steel for a while." },
            { KeyStone, "A red stone glows in your hand: your Edward Wand spells are far stronger for a while." },
        };

        protected override GameObject PickBase(Catalog catalog)
        {
            // Same candidate wands, in the same order, as the other fresh wands, but the search
            // itself is done by EdwardKit.PickBase.
            return EdwardKit.PickBase(catalog, new[] { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" });
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // A shorter list than the other fresh wands use: no SPELL_FIR_MINE. If none of the
            // three exists, the wand isn't built.
            SpellData fallback = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_BLS_AEGIS");
            if (fallback == null) { Plugin.Log.LogError("Edward Wand: couldn't find any of the game's spells to base it on."); return false; }

            // EdwardKit.Add takes no thump sound. The bool before the donors is the secret flag, false
            // for every spell except Philosopher's Stone.
            var spikes = EdwardKit.Add<EdwardSpikesSpell>(tpl, c, fallback, "Stone Spikes", KeySpikes, Cfg.EdwardSpikesCharges.Value, Cfg.EdwardSpikesRecharge.Value, false,
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            var hands = EdwardKit.Add<EdwardHandsSpell>(tpl, c, fallback, "Earth Hands", KeyHands, Cfg.EdwardHandsCharges.Value, Cfg.EdwardHandsRecharge.Value, false,
                "SPELL_TEL_TELE_LOCK", "SPELL_TEL_TELE_BLAST");

            var wall = EdwardKit.Add<EdwardWallSpell>(tpl, c, fallback, "Alchemy Wall", KeyWall, Cfg.EdwardWallCharges.Value, Cfg.EdwardWallRecharge.Value, false,
                "SPELL_BLS_AEGIS", "SPELL_TEL_TELE_BLAST");

            var repair = EdwardKit.Add<EdwardRepairSpell>(tpl, c, fallback, "Repair", KeyRepair, Cfg.EdwardRepairCharges.Value, Cfg.EdwardRepairRecharge.Value, false,
                "SPELL_BLS_MERCI", "SPELL_BLS_AEGIS");

            // Only Philosopher's Stone, the last slot, can be hidden, as the config chooses.
            var stone = EdwardKit.Add<EdwardStoneSpell>(tpl, c, fallback, "Philosopher's Stone", KeyStone, Cfg.EdwardStoneCharges.Value, Cfg.EdwardStoneRecharge.Value, Cfg.EdwardStoneSecret.Value,
                "SPELL_FIR_MINE", "SPELL_BLS_BUB_ANA");

            // The array order is the order the five spells sit on the wand.
            voice.spells = new Spell[] { spikes, hands, wall, repair, stone };
            return true;
        }
    }
}
