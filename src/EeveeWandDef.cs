/*
 * Sets up the Eevee wand on a fresh template. PickBase picks a game wand prefab whose prop spell
 * is a VoiceSpell. Setup attaches five Eevee spell components, each with data derived from donor
 * game spells, and fills a missing impact event from a thump spell. It lists them on the voice
 * spell as Swift, Quick Attack, Helping Hand, Baton Pass, Extreme Evoboost. Phrases and SpellAbout
 * use the same five keys. Without fallback data, Setup logs an error and returns false before
 * adding anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Dash/speed support: <see cref="EeveeSwiftSpell"/> sprays spinning stars that seek out the
    /// nearest monsters; <see cref="EeveeQuickSpell"/> is a fast dash that strikes the first monster in front
    /// of you; <see cref="EeveeHelpSpell"/> makes the teammate you're looking at cast their next spell twice;
    /// <see cref="EeveeBatonSpell"/> swaps places with them and hands them a burst of speed <em>and</em>
    /// what's left of your Evoboost; and <see cref="EeveeBoostSpell"/> is Extreme Evoboost - double speed,
    /// half damage, and every spell you cast goes off twice, for 20 seconds.</summary>
    internal sealed class EeveeWandDef : CustomWand
    {
        /// <summary>
        /// These keys join each spell's phrase, its description and the key its spell data is
        /// cloned with in Setup.
        /// </summary>
        public const string KeySwift = "EEVEE_SWIFT", KeyQuick = "EEVEE_QUICK_ATTACK", KeyHelp = "EEVEE_HELPING_HAND",
            KeyBaton = "EEVEE_BATON_PASS", KeyBoost = "EEVEE_EXTREME_EVOBOOST";

        public override string Id => "EeveeWand";
        public override string NameKey => "EEVEE_WAND_NAME";
        public override string DisplayName => Cfg.EeveeWandName.Value;
        public override Color Tint => new Color(0.9f, 0.72f, 0.5f, 1f); // soft brown, idle
        public override string Series => "Pokemon";
        protected override Type KeepSpellType => null; // a fresh wand

        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeySwift, Cfg.EeveeSwiftPhrase.Value },
            { KeyQuick, Cfg.EeveeQuickPhrase.Value },
            { KeyHelp, Cfg.EeveeHelpPhrase.Value },
            { KeyBaton, Cfg.EeveeBatonPhrase.Value },
            { KeyBoost, Cfg.EeveeBoostPhrase.Value },
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeySwift, "A spray of spinning stars seeks out the nearest monsters and never misses." },
            { KeyQuick, "A blur-fast dash that strikes the first monster in front of you." },
            { KeyHelp, "The teammate you look at casts their next spell twice: double power." },
            { KeyBaton, "Swap places with the teammate you look at and hand them a burst of speed (and what's left of your Evoboost)." },
            { KeyBoost, "For 20 seconds you move twice as fast, take half damage, and every spell you cast goes off twice." },
        };

        /// <summary>
        /// Candidates are checked in order. The first that exists and carries a
        /// NetworkPuppetWandProp whose spell is a VoiceSpell wins, otherwise the catalog's
        /// PushSpell wand is used.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            string[] tryNames = { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" };
            for (int i = 0; i < tryNames.Length; i++)
            {
                GameObject w = catalog.PrefabNamed(tryNames[i]);
                if (w == null) continue;
                var prop = w.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return w;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        /// <summary>
        /// Builds each spell's data from the donor lookup, or the fallback if that yields null. It
        /// then applies Clone with title, key, charges and recharge, then StripVisuals. The result
        /// goes on the new component and into SpellDataStore keyed by typeof(T).
        /// </summary>
        static T Add<T>(GameObject tpl, Catalog c, SpellData fallback, SpellData thump,
                        string title, string key, int charges, float recharge, params string[] donors) where T : Spell
        {
            T sp = tpl.AddComponent<T>();
            SpellData data = c.Data(donors) ?? fallback;
            data = SpellDataStore.Clone(data, title, key, charges, recharge);
            data = SpellDataStore.StripVisuals(data);
            // The thump's impact event is copied in only when the built data has none, so donor
            // events survive.
            if (thump != null && !thump.impactEvent.IsNull && data.impactEvent.IsNull) data.impactEvent = thump.impactEvent;
            sp.spellData = data;
            SpellDataStore.Set(typeof(T), data);
            return sp;
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Any of four game spells can serve as the base; if none resolves, the wand is not
            // built.
            SpellData fallback = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (fallback == null) { Plugin.Log.LogError("Eevee Wand: couldn't find any of the game's spells to base it on."); return false; }
            SpellData thump = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            // The Ditto wand's Setup makes this same call; here it also comes before any Eevee
            // spell is added.
            DittoSpellLog.Ensure();
            var swift = Add<EeveeSwiftSpell>(tpl, c, fallback, thump, "Swift", KeySwift, Cfg.EeveeSwiftCharges.Value, Cfg.EeveeSwiftRecharge.Value,
                "SPELL_ARC_LUX_ANA", "SPELL_FIR_BALLS");
            var quick = Add<EeveeQuickSpell>(tpl, c, fallback, thump, "Quick Attack", KeyQuick, Cfg.EeveeQuickCharges.Value, Cfg.EeveeQuickRecharge.Value,
                "SPELL_ARC_BLINK", "SPELL_BAS_VENTO");
            var help = Add<EeveeHelpSpell>(tpl, c, fallback, thump, "Helping Hand", KeyHelp, Cfg.EeveeHelpCharges.Value, Cfg.EeveeHelpRecharge.Value,
                "SPELL_BLS_AEGIS", "SPELL_BLS_MERCI");
            var baton = Add<EeveeBatonSpell>(tpl, c, fallback, thump, "Baton Pass", KeyBaton, Cfg.EeveeBatonCharges.Value, Cfg.EeveeBatonRecharge.Value,
                "SPELL_ARC_SWAP", "SPELL_ARC_BLINK");
            var boost = Add<EeveeBoostSpell>(tpl, c, fallback, thump, "Extreme Evoboost", KeyBoost, Cfg.EeveeBoostCharges.Value, Cfg.EeveeBoostRecharge.Value,
                "SPELL_BLS_MERCI", "SPELL_BLS_AEGIS");
            // Extreme Evoboost alone takes a secret flag, read from config.
            boost.isSecret = Cfg.EeveeBoostSecret.Value;

            // The spells appear on the voice spell in this array's order.
            voice.spells = new Spell[] { swift, quick, help, baton, boost };
            return true;
        }
    }
}
