/*
 * Defines a five-spell voice wand assembled through ToshiroKit. PickBase passes ToshiroKit three
 * candidate prefab names. Setup finds fallback spell data, then adds each spell component with a
 * label, key, configured charges and recharge and its own list of game spell ids. AddSpell takes
 * no secret flag, so the Bankai spell's isSecret is set afterwards from config. When no fallback
 * data is found, Setup logs an error and returns false.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Newer 1: Toshiro Hitsugaya — ice (Bleach).</summary>
    internal sealed class ToshiroWandDef : CustomWand
    {
        /// <summary>
        /// These keys link Phrases, SpellAbout and the spell data made in Setup; Dictionary.Add
        /// throws if two of them match.
        /// </summary>
        public const string KeyDragon = "TOSHIRO_HYORINMARU";     // Hyorinmaru — ice-dragon Zanpakuto blast
        public const string KeyPillars = "TOSHIRO_ROKUI_HYOKETSU"; // six ice pillars on the monster you're aiming at
        public const string KeyPath = "TOSHIRO_ICE_PATH";        // speed-skating path on the floor
        public const string KeyFlowers = "TOSHIRO_HYOTEN_HYAKKASO"; // flowers of ice
        public const string KeyBankai = "TOSHIRO_DAIGUREN";       // ice Bankai form (secret)

        public override string Id { get { return "ToshiroWand"; } }
        public override string NameKey { get { return "TOSHIRO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.ToshiroWandName.Value; } }
        public override Color Tint { get { return new Color(0.75f, 0.9f, 1f, 1f); } }
        public override string Series { get { return "Bleach"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var phrases = new Dictionary<string, string>();
            phrases.Add(KeyDragon, Cfg.ToshiroDragonPhrase.Value);
            phrases.Add(KeyPillars, Cfg.ToshiroPillarsPhrase.Value);
            phrases.Add(KeyPath, Cfg.ToshiroPathPhrase.Value);
            phrases.Add(KeyFlowers, Cfg.ToshiroFlowersPhrase.Value);
            phrases.Add(KeyBankai, Cfg.ToshiroBankaiPhrase.Value);
            return phrases;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var about = new Dictionary<string, string>();
            about.Add(KeyDragon, "An ice dragon flies out and freezes what it hits solid; monsters close by freeze too.");
            about.Add(KeyPillars, "Six ice pillars burst up round the monster under your crosshair and lock it in.");
            about.Add(KeyPath, "A sheet of ice freezes across the floor ahead; you and your team skate along it at triple speed.");
            about.Add(KeyFlowers, "Snow falls where you aim, then every monster under it blooms into a flower of ice and freezes.");
            about.Add(KeyBankai, "Ice wings and a frost aura: monsters you come close to freeze, and the ice armor softens hits.");
            return about;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Astral is the second candidate here, where the other wands list Basics or
            // Telekinesis.
            return ToshiroKit.WandBase(catalog, new string[] { "PropWandOfElements", "PropWandOfAstral", "PropWandOfBasics" });
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // fb is handed to every AddSpell call; a null result ends Setup before any component
            // is added.
            var fb = c.Data(new string[] { "SPELL_ICE_LOCK_FROST", "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_BLS_AEGIS" });
            if (fb == null) { Plugin.Log.LogError("Toshiro Wand: couldn't find any of the game's spells to base it on."); return false; }
            // The trailing array names the game spells this spell draws on; the frost spell id
            // appears in all five lists.
            var dragon = ToshiroKit.AddSpell<ToshiroDragonSpell>(tpl, c, fb, "Hyorinmaru", KeyDragon, Cfg.ToshiroDragonCharges.Value, Cfg.ToshiroDragonRecharge.Value, new string[] { "SPELL_ICE_LOCK_FROST", "SPELL_BAS_VENTO" });
            var pillars = ToshiroKit.AddSpell<ToshiroPillarsSpell>(tpl, c, fb, "Rokui Hyoketsu", KeyPillars, Cfg.ToshiroPillarsCharges.Value, Cfg.ToshiroPillarsRecharge.Value, new string[] { "SPELL_ICE_LOCK_FROST", "SPELL_TEL_TELE_LOCK" });
            var path   = ToshiroKit.AddSpell<ToshiroPathSpell>(tpl, c, fb, "Ice Path", KeyPath, Cfg.ToshiroPathCharges.Value, Cfg.ToshiroPathRecharge.Value, new string[] { "SPELL_FIR_LEGS", "SPELL_ICE_LOCK_FROST" });
            var flowers = ToshiroKit.AddSpell<ToshiroFlowersSpell>(tpl, c, fb, "Hyoten Hyakkaso", KeyFlowers, Cfg.ToshiroFlowersCharges.Value, Cfg.ToshiroFlowersRecharge.Value, new string[] { "SPELL_BAS_TEMPEST", "SPELL_ICE_LOCK_FROST" });
            var bankai = ToshiroKit.AddSpell<ToshiroBankaiSpell>(tpl, c, fb, "Daiguren Hyorinmaru", KeyBankai, Cfg.ToshiroBankaiCharges.Value, Cfg.ToshiroBankaiRecharge.Value, new string[] { "SPELL_BLS_AEGIS", "SPELL_ICE_LOCK_FROST" });
            // Set after AddSpell returns, so the config value replaces whatever the component held
            // before.
            bankai.isSecret = Cfg.ToshiroBankaiSecret.Value;
            // The new array replaces the voice spell's list and fixes the order of the five
            // spells.
            voice.spells = new Spell[] { dragon, pillars, path, flowers, bankai };
            return true;
        }
    }
}
