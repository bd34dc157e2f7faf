/*
 * Sets up the Yuta wand from a game wand template. PickBase takes the astral or basics wand if its
 * prop holds a VoiceSpell, or else a PushSpell wand. Setup attaches four spell components, each
 * with a cloned, visually stripped SpellData that is keyed and configured for it and registered
 * under its spell type. The voice spell's list is then replaced with these four. Sound events are
 * borrowed from other game spells only where those spells and events exist. Phrases and SpellAbout
 * give each key its configured phrase and a fixed description.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Yuta Okkotsu's wand: a cursed katana dash, a fast run, Reverse Cursed Technique healing and
    /// "Come Rika", which keeps Rika at the caster's side for five minutes.
    /// </summary>
    internal sealed class YutaWandDef : CustomWand
    {
        /// <summary>
        /// These keys tie together each spell's phrase, its description and its cloned SpellData.
        /// </summary>
        public const string KeyKatana = "YUTA_CURSED_KATANA";
        public const string KeyDash = "YUTA_DASH";
        public const string KeyReverse = "YUTA_REVERSE_CURSED";
        public const string KeyRika = "YUTA_COME_RIKA";

        public override string Id { get { return "YutaWand"; } }
        public override string NameKey { get { return "YUTA_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.YutaWandName.Value; } }
        public override Color Tint { get { return new Color(0.88f, 0.88f, 0.96f, 1f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyKatana, Cfg.YutaKatanaPhrase.Value);
            p.Add(KeyDash, Cfg.YutaDashPhrase.Value);
            p.Add(KeyReverse, Cfg.YutaReversePhrase.Value);
            p.Add(KeyRika, Cfg.YutaRikaPhrase.Value);
            return p;
        }

        /// <summary>
        /// The descriptions are fixed text with the same keys as Phrases, so changing a key
        /// constant changes both dictionaries.
        /// </summary>
        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> a = new Dictionary<string, string>();
            a.Add(KeyKatana, "Dash forward with a cursed blade, cutting through everything in your path.");
            a.Add(KeyDash, "Run three times as fast for a while, without tiring.");
            a.Add(KeyReverse, "Positive energy heals you and every player around you.");
            a.Add(KeyRika, "Rika stays at your side for five minutes and tears into anything that comes near.");
            return a;
        }

        /// <summary>
        /// Only two templates are tried before falling back to the PushSpell wand.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            string[] names = { "PropWandOfAstral", "PropWandOfBasics" };
            foreach (string n in names)
            {
                GameObject t = catalog.PrefabNamed(n);
                if (t == null) continue;
                NetworkPuppetWandProp p = t.GetComponent<NetworkPuppetWandProp>();
                if (p != null && p.Spell is VoiceSpell) return t;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Any one of these four ids is enough for Setup to go on. If none resolves, it logs an
            // error and returns false.
            SpellData fallback = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_BLS_AEGIS", "SPELL_FIR_MINE");
            if (fallback == null) { Plugin.Log.LogError("Yuta Wand: couldn't find any of the game's spells to base it on."); return false; }
            // Supplies the katana's impact sound. If it is null, the clone keeps its own impact
            // event.
            SpellData poof = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_BALLS");

            YutaCursedKatanaSpell katana = tpl.AddComponent<YutaCursedKatanaSpell>();
            // The katana is the only clone built with 0.5f as the last Clone argument; the other
            // three pass 1f.
            SpellData kData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_BLINK", "SPELL_BAS_VENTO") ?? fallback, "Cursed Katana", KeyKatana, Cfg.YutaKatanaCharges.Value, Cfg.YutaKatanaRecharge.Value, 0.5f));
            if (poof != null && !poof.impactEvent.IsNull) kData.impactEvent = poof.impactEvent;
            SpellDataStore.Set(typeof(YutaCursedKatanaSpell), kData);
            katana.spellData = kData;

            YutaDashSpell dash = tpl.AddComponent<YutaDashSpell>();
            // Dash and Reverse Cursed Technique get no borrowed sound events.
            SpellData dData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_FIR_LEGS", "SPELL_ARC_BLINK") ?? fallback, "Dash", KeyDash, Cfg.YutaDashCharges.Value, Cfg.YutaDashRecharge.Value, 1f));
            SpellDataStore.Set(typeof(YutaDashSpell), dData);
            dash.spellData = dData;

            YutaReverseCursedSpell rev = tpl.AddComponent<YutaReverseCursedSpell>();
            SpellData rData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA", "SPELL_BLS_AEGIS") ?? fallback, "Reverse Cursed Technique", KeyReverse, Cfg.YutaReverseCharges.Value, Cfg.YutaReverseRecharge.Value, 1f));
            SpellDataStore.Set(typeof(YutaReverseCursedSpell), rData);
            rev.spellData = rData;

            YutaComeRikaSpell rika = tpl.AddComponent<YutaComeRikaSpell>();
            SpellData rkData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_LUX_ANA", "SPELL_BLS_BUB_ANA") ?? fallback, "Come Rika", KeyRika, Cfg.YutaRikaCharges.Value, Cfg.YutaRikaRecharge.Value, 1f));
            // Uses the same id list as poof, but Rika gets its own lookup and its own override.
            SpellData rHit = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_BALLS");
            if (rHit != null && !rHit.impactEvent.IsNull) rkData.impactEvent = rHit.impactEvent;
            // The aegis cast event goes into customEvent, not castEvent. It is skipped when the
            // aegis spell is missing or its cast event is empty.
            SpellData rCast = c.Data("SPELL_BLS_AEGIS");
            if (rCast != null && !rCast.castEvent.IsNull) rkData.customEvent = rCast.castEvent;
            SpellDataStore.Set(typeof(YutaComeRikaSpell), rkData);
            rika.spellData = rkData;
            // Rika is the only spell here whose secret flag comes from config.
            rika.isSecret = Cfg.YutaRikaSecret.Value;

            // The order katana, dash, reverse, Rika sets each spell's index in the voice spell.
            voice.spells = new Spell[] { katana, dash, rev, rika };
            return true;
        }
    }
}
