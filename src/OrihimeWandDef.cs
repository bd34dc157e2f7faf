/*
 * Builds the Orihime wand. PickBase passes three candidate wands to OrihimeKit.PickBase. Setup
 * resolves a shared fallback spell, then adds five spells through OrihimeKit.AddSpell. Each spell
 * gets its own preferred game data (falling back to baseData), a display name, key, configured
 * charges and recharge, and an optional extra data argument. Rejection alone gets a secret flag
 * from the config, and the voice spell's list is replaced by the five spells.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Wand 06: Orihime Inoue. Five spells, all built off real base spells: Santen Kesshun
    // (Aegis), Soten Kisshun (Merci), Koten Zanshun (Lux), Shiten Koshun (Aegis),
    // Rejection (Revive/Merci).
    internal sealed class OrihimeWandDef : CustomWand
    {
        public override string Id { get { return "OrihimeWand"; } }
        public override string NameKey { get { return "ORIHIME_WAND_NAME"; } }

        public override string DisplayName { get { return Cfg.OrihimeWandName.Value; } }

        // The palette: shield gold, with a floor to read on dark walls.
        public override Color Tint { get { return new Color(1f, 0.82f, 0.55f, 1f); } }

        protected override System.Type KeepSpellType { get { return null; } }

        public override string Series { get { return "Bleach"; } }

        /// <summary>
        /// Each key is shared by Phrases, SpellAbout and the OrihimeKit.AddSpell call in Setup, so all
        /// three must change together.
        /// </summary>
        public const string KeySanten = "ORIHIME_SANTEN_KESSHUN", KeySoten = "ORIHIME_SOTEN_KISSHUN",
                            KeyKoten = "ORIHIME_KOTEN_ZANSHUN", KeyShiten = "ORIHIME_SHITEN_KOSHUN",
                            KeyReject = "ORIHIME_REJECTION";

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeySanten, Cfg.OrihimeSantenPhrase.Value }, { KeySoten, Cfg.OrihimeSotenPhrase.Value },
                { KeyKoten, Cfg.OrihimeKotenPhrase.Value }, { KeyShiten, Cfg.OrihimeShitenPhrase.Value },
                { KeyReject, Cfg.OrihimeRejectPhrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeySanten, "A golden triangle shield guards the teammate you look at (or you) from the next few hits." },
                { KeySoten, "A golden dome where you stand heals everyone inside." },
                { KeyKoten, "A little winged blade of light flies out and cuts through everything in its path." },
                { KeyShiten, "A four-sided shield waits in front of you and throws the next attack back at the monster." },
                { KeyReject, "Rejects what happened: brings back a downed teammate nearby, or fully heals." },
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // These are the candidate wands handed to OrihimeKit.PickBase, with Blessed listed first.
            return OrihimeKit.PickBase(catalog, "PropWandOfBlessed", "PropWandOfBasics", "PropWandOfMinorArcanes");
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Four keys are tried in turn, Aegis first; when none resolve, Setup logs and returns
            // false before adding anything.
            var baseData = c.Data("SPELL_BLS_AEGIS", "SPELL_BLS_MERCI", "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST");
            if (baseData == null) { Plugin.Log.LogError("Orihime Wand: couldn't find any of the game's spells to base it on."); return false; }

            // wind has no fallback and may be null; it is passed only to Koten and Shiten, while
            // the other three pass null explicitly.
            var wind = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            // Santen and Shiten share the same source chain, Aegis then Bubble; each chain ends at
            // baseData, so the data passed is never null.
            var santen = OrihimeKit.AddSpell<OrihimeSantenSpell>(tpl,
                c.Data("SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA") ?? baseData,
                "Santen Kesshun", KeySanten, Cfg.OrihimeSantenCharges.Value, Cfg.OrihimeSantenRecharge.Value, null);
            var soten = OrihimeKit.AddSpell<OrihimeSotenSpell>(tpl,
                c.Data("SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA") ?? baseData,
                "Soten Kisshun", KeySoten, Cfg.OrihimeSotenCharges.Value, Cfg.OrihimeSotenRecharge.Value, null);
            var koten = OrihimeKit.AddSpell<OrihimeKotenSpell>(tpl,
                c.Data("SPELL_ARC_LUX_ANA", "SPELL_BAS_VENTO") ?? baseData,
                "Koten Zanshun", KeyKoten, Cfg.OrihimeKotenCharges.Value, Cfg.OrihimeKotenRecharge.Value, wind);
            var shiten = OrihimeKit.AddSpell<OrihimeShitenSpell>(tpl,
                c.Data("SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA") ?? baseData,
                "Shiten Koshun", KeyShiten, Cfg.OrihimeShitenCharges.Value, Cfg.OrihimeShitenRecharge.Value, wind);
            var reject = OrihimeKit.AddSpell<OrihimeRejectSpell>(tpl,
                c.Data("SPELL_BLS_REVIVE", "SPELL_BLS_MERCI") ?? baseData,
                "Rejection", KeyReject, Cfg.OrihimeRejectCharges.Value, Cfg.OrihimeRejectRecharge.Value, null);
            // Only Rejection reads a secret flag from the config.
            reject.isSecret = Cfg.OrihimeRejectSecret.Value;

            // The voice list keeps this order, with Rejection last.
            voice.spells = new Spell[] { santen, soten, koten, shiten, reject };
            return true;
        }
    }
}
