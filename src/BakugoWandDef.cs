/*
 * Defines a five-spell wand whose base prop and spell components come from LawKit. Phrases and
 * SpellAbout map each Key constant to its config phrase and a fixed description, and Setup passes
 * the same keys to LawKit.Add. Setup first finds a shared fallback source and returns false if
 * there is none. It then looks up one bomb SpellData that all five spells share. Each spell also
 * gets its own pair of names, and the finished components are installed on voice.spells.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Bakugo Wand. A hot AP beam (AP Shot), a spread of explosive
    /// bombs (Cluster Blast), a blinding flash grenade (Stun Grenade), an
    /// explosion-backed jump (Blast Jump), and a spinning dive-smash (Howitzer
    /// Impact). All five are built on the game's own spells, tinted
    /// orange.</summary>
    internal sealed class BakugoWandDef : CustomWand
    {
        /// <summary>
        /// Each key is used in Phrases, SpellAbout and the matching Add call, so all three must
        /// change together.
        /// </summary>
        public const string KeyAp = "BAKUGO_AP_SHOT";
        public const string KeyCluster = "BAKUGO_CLUSTER";
        public const string KeyStun = "BAKUGO_STUN_GRENADE";
        public const string KeyJump = "BAKUGO_BLAST_JUMP";
        public const string KeyHowitzer = "BAKUGO_HOWITZER_IMPACT";

        public override string Id => "BakugoWand";
        public override string NameKey => "BAKUGO_WAND_NAME";
        public override string DisplayName => Cfg.BakugoWandName.Value;
        public override Color Tint => new Color(1f, 0.6f, 0.25f); // orange
        public override string Series => "MyHeroAcademia";

        protected override Type KeepSpellType => null;

        /// <summary>
        /// A new dictionary is built on every call, so current config phrases are read each time.
        /// </summary>
        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyAp, Cfg.BakugoApPhrase.Value },
            { KeyCluster, Cfg.BakugoClusterPhrase.Value },
            { KeyStun, Cfg.BakugoStunPhrase.Value },
            { KeyJump, Cfg.BakugoJumpPhrase.Value },
            { KeyHowitzer, Cfg.BakugoHowitzerPhrase.Value }
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyAp, "A tight beam of orange fire that explodes on the first thing it hits." },
            { KeyCluster, "A spray of little bombs scatters ahead of you and goes off one after another." },
            { KeyStun, "A blinding flash in front of you: monsters that see it stand dazed." },
            { KeyJump, "An explosion behind you launches you the way you look; no fall damage." },
            { KeyHowitzer, "Spin through the air in a tornado of fire and crash down in a huge explosion." }
        };

        /// <summary>
        /// The elements prop is tried first here, ahead of the basics and telekinesis props.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
            => LawKit.Base(catalog, "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis");

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // The fire-ball spell leads the list; if all four lookups yield null, Setup stops
            // before adding anything.
            SpellData src = c.Data("SPELL_FIR_BALLS", "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            if (src == null)
            {
                Plugin.Log.LogError("Bakugo Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // bomb is not null-checked, and this single value is passed to all five spells.
            SpellData bomb = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");

            // Each spell gets its own two-name array while src stays the shared fallback; AP Shot
            // lists SPELL_FIR_BALLS, then SPELL_FIR_TONGUE.
            BakugoApShotSpell ap = LawKit.Add<BakugoApShotSpell>(tpl, c, src,
                new string[] { "SPELL_FIR_BALLS", "SPELL_FIR_TONGUE" }, "AP Shot", KeyAp,
                Cfg.BakugoApCharges.Value, Cfg.BakugoApRecharge.Value, bomb, false);
            BakugoClusterSpell cluster = LawKit.Add<BakugoClusterSpell>(tpl, c, src,
                new string[] { "SPELL_FIR_BALLS", "SPELL_FIR_MINE" }, "Cluster Blast", KeyCluster,
                Cfg.BakugoClusterCharges.Value, Cfg.BakugoClusterRecharge.Value, bomb, false);
            BakugoStunGrenadeSpell stun = LawKit.Add<BakugoStunGrenadeSpell>(tpl, c, src,
                new string[] { "SPELL_ARC_LUX_ANA", "SPELL_FIR_MINE" }, "Stun Grenade", KeyStun,
                Cfg.BakugoStunCharges.Value, Cfg.BakugoStunRecharge.Value, bomb, false);
            BakugoBlastJumpSpell jump = LawKit.Add<BakugoBlastJumpSpell>(tpl, c, src,
                new string[] { "SPELL_BAS_UPDOG", "SPELL_FIR_MINE" }, "Blast Jump", KeyJump,
                Cfg.BakugoJumpCharges.Value, Cfg.BakugoJumpRecharge.Value, bomb, false);
            // Only Howitzer Impact passes a config flag in the last slot; the other four pass
            // false.
            BakugoHowitzerSpell howitzer = LawKit.Add<BakugoHowitzerSpell>(tpl, c, src,
                new string[] { "SPELL_FIR_MINE", "SPELL_BAS_TEMPEST" }, "Howitzer Impact", KeyHowitzer,
                Cfg.BakugoHowitzerCharges.Value, Cfg.BakugoHowitzerRecharge.Value, bomb,
                Cfg.BakugoHowitzerSecret.Value);
            // The five components replace the voice spell's list in key order.
            voice.spells = new Spell[] { ap, cluster, stun, jump, howitzer };
            return true;
        }
    }
}
