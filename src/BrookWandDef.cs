/*
 * Builds a five-spell custom wand in the OnePiece series. Prefab choice and per-spell setup are
 * handed to LawKit helpers. Setup first secures a fallback SpellData, then creates each spell
 * through LawKit.Add with candidate source ids, a name, a key and configured values, and finally
 * lists the returned components on the voice spell. Phrases and SpellAbout map the same five keys
 * to configured phrases and fixed descriptions.
 */
using System;
using System.Collections.Generic;
using YAPYAP;

namespace JujutsuWand
{
    internal sealed class BrookWandDef : CustomWand
    {
        public override string Id => "BrookWand";
        public override string NameKey => "BROOK_WAND_NAME";
        public override string DisplayName => Cfg.BrookWandName.Value;
        public override UnityEngine.Color Tint => new UnityEngine.Color(0.82f, 0.88f, 1f);
        public override string Series => "OnePiece";
        protected override Type KeepSpellType => null;

        /// <summary>
        /// Each key must match across Phrases, SpellAbout and its LawKit.Add call in Setup.
        /// </summary>
        public const string KeyCut = "BROOK_YAHAZU_GIRI";
        public const string KeySolid = "BROOK_SOUL_SOLID";
        public const string KeyWalk = "BROOK_SOUL_WALK";
        public const string KeySong = "BROOK_SOUL_SONG";
        public const string KeyConcert = "BROOK_SOUL_KING_CONCERT";

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d[KeyCut] = Cfg.BrookCutPhrase.Value;
            d[KeySolid] = Cfg.BrookSolidPhrase.Value;
            d[KeyWalk] = Cfg.BrookWalkPhrase.Value;
            d[KeySong] = Cfg.BrookSongPhrase.Value;
            d[KeyConcert] = Cfg.BrookConcertPhrase.Value;
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d[KeyCut] = "Flash straight past what's ahead; a moment later everything you passed is cut.";
            d[KeySolid] = "A blade cold as the grave sweeps in front of you, freezing the monsters it cuts.";
            d[KeyWalk] = "Your soul drifts ahead through walls while your body stands still; you see the monsters and loot it passed.";
            d[KeySong] = "A lively tune: everyone near you moves faster while the music plays.";
            d[KeyConcert] = "A soothing ballad: every monster that hears it falls asleep where it stands.";
            return d;
        }

        /// <summary>
        /// LawKit.Base receives the three prefab names in preference order, starting with
        /// PropWandOfBasics.
        /// </summary>
        protected override UnityEngine.GameObject PickBase(Catalog catalog) =>
            LawKit.Base(catalog, "PropWandOfBasics", "PropWandOfElements", "PropWandOfTelekinesis");

        protected override bool Setup(UnityEngine.GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // This check runs before any LawKit.Add call, so a failed setup returns false without
            // adding spells.
            YAPYAP.SpellData fallback = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE");
            if (fallback == null) { Plugin.Log.LogError("Brook Wand: couldn't find any of the game's spells to base it on."); return false; }
            // bl is not given a fallback and may be null. It is passed only to Yahazu Giri and
            // Soul Solid, while the other three calls pass null in that position.
            YAPYAP.SpellData bl = c.Data("SPELL_TEL_TELE_BLAST");

            // Each LawKit.Add call receives the template, the catalog, fallback, the candidate
            // ids, the display name, the key, the charges, the recharge, an optional SpellData and
            // a boolean. It returns a component of the requested type.
            BrookYahazuSpell y = LawKit.Add<BrookYahazuSpell>(tpl, c, fallback,
                new[] { "SPELL_ARC_BLINK", "SPELL_BAS_VENTO" }, "Yahazu Giri", KeyCut, Cfg.BrookCutCharges.Value, Cfg.BrookCutRecharge.Value, bl, false);
            BrookSoulSolidSpell s = LawKit.Add<BrookSoulSolidSpell>(tpl, c, fallback,
                new[] { "SPELL_ICE_LOCK_FROST", "SPELL_BAS_VENTO" }, "Soul Solid", KeySolid, Cfg.BrookSolidCharges.Value, Cfg.BrookSolidRecharge.Value, bl, false);
            BrookSoulWalkSpell wlk = LawKit.Add<BrookSoulWalkSpell>(tpl, c, fallback,
                new[] { "SPELL_ILU_SCOUT", "SPELL_ARC_ASTRAL_EYES" }, "Soul Walk", KeyWalk, Cfg.BrookWalkCharges.Value, Cfg.BrookWalkRecharge.Value, null, false);
            BrookSoulSongSpell g = LawKit.Add<BrookSoulSongSpell>(tpl, c, fallback,
                new[] { "SPELL_BLS_MERCI", "SPELL_ILU_ECHO_ME" }, "Soul Song", KeySong, Cfg.BrookSongCharges.Value, Cfg.BrookSongRecharge.Value, null, false);
            // Only the concert passes a configured value as the final boolean; the other four
            // calls pass false.
            BrookConcertSpell con = LawKit.Add<BrookConcertSpell>(tpl, c, fallback,
                new[] { "SPELL_ILU_ECHO_ME", "SPELL_BLS_MERCI" }, "Soul King Concert", KeyConcert, Cfg.BrookConcertCharges.Value, Cfg.BrookConcertRecharge.Value, null, Cfg.BrookConcertSecret.Value);

            // This array sets the order of the five spells on the voice spell, and each entry is a
            // component returned by LawKit.Add.
            voice.spells = new YAPYAP.Spell[] { y, s, wlk, g, con };
            return true;
        }
    }
}
