/*
 * Defines the Zoro wand as a CustomWand with a fixed id and name key, a display name and five
 * voice phrases read from config, and a pale green tint. Phrases and SpellAbout use the same five
 * key constants that Setup passes to each spell, so each spell's phrase and description line up by
 * key. PickBase picks the wand's base prefab from three existing wand props through SanjiKit.
 * Setup finds base spell data in the catalog, attaches the five spell components to the template
 * with configured charges and recharge times, and installs them on the voice component.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;
using Color = UnityEngine.Color;
using Random = UnityEngine.Random;

namespace JujutsuWand {
    // ---- The Zoro wand ------------------------------------------------------
    //   Oni Giri        — dashes forward with three blades, cutting every
    //                     monster it passes through
    //   36 Pound Phoenix— a flying slash that shoots down the corridor
    //                     cutting everything it touches
    //   Tatsumaki       — a twister of blades spins out around Zoro,
    //                     throwing monsters into the air
    //   Lost            — Zoro wanders off; turns up somewhere else on the
    //                     floor, often right next to some loot
    //   Asura           — ghostly blades gather round him, and cut down
    //                     the nearest monster again and again

    internal sealed class ZoroWandDef : CustomWand {
        public override string Id { get { return "ZoroWand"; } }
        public override string NameKey { get { return "ZORO_WAND_NAME"; } }
        /// <summary>
        /// DisplayName reads the config entry on each access rather than caching it.
        /// </summary>
        public override string DisplayName { get { return Cfg.ZoroWandName.Value; } }
        /// <summary>
        /// Red and blue at 0.66, green at 0.92 and alpha 1 give an opaque pale green.
        /// </summary>
        public override Color Tint { get { return new Color(0.66f, 0.92f, 0.66f, 1f); } }
        public override string Series { get { return "OnePiece"; } }
        protected override Type KeepSpellType { get { return null; } }
        /// <summary>
        /// Builds a new dictionary on each call from the current config values. The five keys must
        /// stay distinct, because a repeated key in this initializer would throw.
        /// </summary>
        public override Dictionary<string, string> Phrases() {
            return new Dictionary<string, string>{
                { KeyOni,      Cfg.ZoroOniPhrase.Value },
                { KeyPhoenix,  Cfg.ZoroPhoenixPhrase.Value },
                { KeyTatsumaki,Cfg.ZoroTatsumakiPhrase.Value },
                { KeyLost,     Cfg.ZoroLostPhrase.Value },
                { KeyAsura,    Cfg.ZoroAsuraPhrase.Value }
            };
        }
        /// <summary>
        /// Fixed descriptions under the same five keys as Phrases.
        /// </summary>
        public override Dictionary<string, string> SpellAbout() {
            return new Dictionary<string, string> {
                { KeyOni, "Dash forward with three blades, cutting through everything in your path." },
                { KeyPhoenix, "A flying slash shoots down the corridor, cutting through everything in a line." },
                { KeyTatsumaki, "A twister of blades spins round you, flinging monsters into the air." },
                { KeyLost, "You wander off and turn up somewhere else on the floor, often right next to some loot." },
                { KeyAsura, "Ghostly blades gather round you and cut down the nearest monster, again and again." }
            };
        }
        protected override GameObject PickBase(Catalog catalog) {
            return SanjiKit.PickBase(catalog, new[] { "PropWandOfBasics", "PropWandOfTelekinesis", "PropWandOfElements" });
        }

        /// <summary>
        /// These keys are used in Phrases and SpellAbout and passed to each spell in Setup, so
        /// renaming one keeps all three in step.
        /// </summary>
        public const string KeyOni = "ZORO_ONI_GIRI";
        public const string KeyPhoenix = "ZORO_POUND_PHOENIX";
        public const string KeyTatsumaki = "ZORO_TATSUMAKI";
        public const string KeyLost = "ZORO_LOST";
        public const string KeyAsura = "ZORO_ASURA";

        /// <summary>
        /// Returns false before touching voice when the catalog gives no base spell data. Otherwise
        /// it returns true after installing all five spells.
        /// </summary>
        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c) {
            SpellData data = c.Data(new[]{ "SPELL_BAS_VENTO","SPELL_TEL_TELE_BLAST","SPELL_BLS_AEGIS" });
            if (data == null) { Plugin.Log.LogError("Zoro Wand: couldn't find any of the game's spells to base it on."); return false; }
            // Each spell gets the shared base data, a display name, its key, its configured
            // charges and recharge, a boolean and its own list of game spell ids. The boolean is
            // false for the first four spells and comes from config only for Asura.
            var oni = SanjiKit.Add<ZoroOniSpell>(tpl, c, data, "Oni Giri", KeyOni,
                Cfg.ZoroOniCharges.Value, Cfg.ZoroOniRecharge.Value, false,
                new[]{ "SPELL_ARC_BLINK","SPELL_BAS_VENTO" });
            var phx = SanjiKit.Add<ZoroPhoenixSpell>(tpl, c, data, "36 Pound Phoenix", KeyPhoenix,
                Cfg.ZoroPhoenixCharges.Value, Cfg.ZoroPhoenixRecharge.Value, false,
                new[]{ "SPELL_BAS_VENTO","SPELL_TEL_TELE_BLAST" });
            var tat = SanjiKit.Add<ZoroTatsumakiSpell>(tpl, c, data, "Tatsumaki", KeyTatsumaki,
                Cfg.ZoroTatsumakiCharges.Value, Cfg.ZoroTatsumakiRecharge.Value, false,
                new[]{ "SPELL_BAS_TEMPEST","SPELL_BAS_VENTO" });
            var lost = SanjiKit.Add<ZoroLostSpell>(tpl, c, data, "Lost", KeyLost,
                Cfg.ZoroLostCharges.Value, Cfg.ZoroLostRecharge.Value, false,
                new[]{ "SPELL_ARC_BLINK","SPELL_TEL_TELE_LOCK" });
            var asura = SanjiKit.Add<ZoroAsuraSpell>(tpl, c, data, "Asura", KeyAsura,
                Cfg.ZoroAsuraCharges.Value, Cfg.ZoroAsuraRecharge.Value, Cfg.ZoroAsuraSecret.Value,
                new[]{ "SPELL_BAS_TEMPEST","SPELL_FIR_MINE" });

            // Replaces the voice's spell array outright, in the order Oni, Phoenix, Tatsumaki,
            // Lost, Asura.
            voice.spells = new Spell[]{ oni, phx, tat, lost, asura };
            return true;
        }
    }

}
