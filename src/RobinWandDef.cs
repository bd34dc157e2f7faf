/*
 * Defines a five-spell wand in the OnePiece series. PickBase hands three candidate wand names to
 * OnePieceKit.Base. Setup resolves shared base spell data and some optional extra data, then adds
 * each spell through OnePieceKit.Add with a two-code source list, a display name, a key, config
 * charges and recharge, the extra data and a flag. The five keys link each spell's config phrase
 * in Phrases, its text in SpellAbout and its component. Setup returns false without touching
 * voice.spells when the base data can't be resolved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    /// <summary>
    /// Five arm-themed spells built through OnePieceKit. Its Add takes the source names before the
    /// display name and an extra data argument after the recharge.
    /// </summary>
    internal sealed class RobinWandDef : CustomWand
    {
        /// <summary>
        /// Keys must stay unique, because both dictionaries below are filled with Add, which throws
        /// on a repeated key.
        /// </summary>
        public const string KeyClutch = "ROBIN_CLUTCH";
        public const string KeyCien = "ROBIN_CIEN_FLEUR";
        public const string KeyOjos = "ROBIN_OJOS_FLEUR";
        public const string KeyAlas = "ROBIN_ALAS";
        public const string KeyMano = "ROBIN_GIGANTESCO_MANO";

        public override string Id { get { return "RobinWand"; } }
        public override string NameKey { get { return "ROBIN_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.RobinWandName.Value; } }
        public override Color Tint { get { return new Color(0.8f, 0.65f, 0.95f, 1f); } }
        public override string Series { get { return "OnePiece"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyClutch, Cfg.RobinClutchPhrase.Value);
            p.Add(KeyCien, Cfg.RobinCienPhrase.Value);
            p.Add(KeyOjos, Cfg.RobinOjosPhrase.Value);
            p.Add(KeyAlas, Cfg.RobinAlasPhrase.Value);
            p.Add(KeyMano, Cfg.RobinManoPhrase.Value);
            return p;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var a = new Dictionary<string, string>();
            a.Add(KeyClutch, "Arms sprout all over the monster you aim at and bend it hard.");
            a.Add(KeyCien, "A ring of arms bursts up from the floor and holds the monster you aim at still.");
            a.Add(KeyOjos, "An eye blooms where you aim: you see what it sees, and monsters near it show through walls for the team.");
            a.Add(KeyAlas, "Wings of arms open on your back and you glide for a while.");
            a.Add(KeyMano, "Two giant hands rise from the floor where you aim and crash down on everything there.");
            return a;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Telekinesis comes first in this preference list, unlike in the Power and Rengoku
            // wands.
            return OnePieceKit.Base(catalog, new[] { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" });
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // Four alternative codes, the longest list of the three kit-built wands. Only this
            // lookup is checked for null; the other two lookups are passed on without a check.
            var baseData = c.Data("SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_LOCK", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            if (baseData == null) { Plugin.Log.LogError("Robin Wand: couldn't find any of the game's spells to base it on."); return false; }
            // Used only as Clutch's extra data argument; if neither code resolves, null is passed,
            // just as it is for Cien, Ojos and Alas.
            var blast = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            // The source array comes before the display name here, and the value after the
            // recharge is the extra data: blast for Clutch, null for the next three, and a
            // separate fire-mine or blast lookup for Gigante Mano.
            var clutch = OnePieceKit.Add<RobinClutchSpell>(tpl, c, baseData, new[] { "SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_LOCK" },
                "Clutch", KeyClutch, Cfg.RobinClutchCharges.Value, Cfg.RobinClutchRecharge.Value, blast, false);
            var cien = OnePieceKit.Add<RobinCienSpell>(tpl, c, baseData, new[] { "SPELL_TEL_TELE_LOCK", "SPELL_ARC_GRAB_ANA" },
                "Cien Fleur", KeyCien, Cfg.RobinCienCharges.Value, Cfg.RobinCienRecharge.Value, null, false);
            var ojos = OnePieceKit.Add<RobinOjosSpell>(tpl, c, baseData, new[] { "SPELL_ILU_SCOUT", "SPELL_ARC_LUX_ANA" },
                "Ojos Fleur", KeyOjos, Cfg.RobinOjosCharges.Value, Cfg.RobinOjosRecharge.Value, null, false);
            var alas = OnePieceKit.Add<RobinAlasSpell>(tpl, c, baseData, new[] { "SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG" },
                "Alas", KeyAlas, Cfg.RobinAlasCharges.Value, Cfg.RobinAlasRecharge.Value, null, false);
            // Only Gigante Mano takes its flag from config, from the Mano Secret setting; the
            // others pass false.
            var mano = OnePieceKit.Add<RobinManoSpell>(tpl, c, baseData, new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_TEMPEST" },
                "Gigante Mano", KeyMano, Cfg.RobinManoCharges.Value, Cfg.RobinManoRecharge.Value, c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST"), Cfg.RobinManoSecret.Value);

            // Same order as the keys in Phrases and SpellAbout.
            voice.spells = new YAPYAP.Spell[] { clutch, cien, ojos, alas, mano };
            return true;
        }
    }
}
