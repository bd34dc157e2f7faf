/*
 * Defines a five-spell wand whose spells are built from copies of the game's own spell data.
 * PickBase chooses the prop prefab to build on. Setup then attaches one component per spell to
 * that template and gives each a cloned, visually stripped SpellData with the configured charges
 * and recharge. It registers that data against the spell's component type in SpellDataStore and
 * installs the five spells, in order, on the voice spell. Phrases and SpellAbout key their entries
 * by the same five constants, so each spell's spoken phrase and its description line up by key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ---------------------------------------------------------------------
    // GARDEVOIR WAND - Moonblast, Disarming Voice, Heal Pulse, Wish and the
    // secret Misty Terrain.
    // ---------------------------------------------------------------------
    internal sealed class GardevoirWandDef : CustomWand
    {
        /// <summary>
        /// Each key ties together a spell's phrase, its description and its SpellData key.
        /// Dictionary.Add throws on a repeated key, so the five values must stay distinct.
        /// </summary>
        public const string KeyMoon = "GARDEVOIR_MOONBLAST";
        public const string KeyVoice = "GARDEVOIR_DISARMING_VOICE";
        public const string KeyPulse = "GARDEVOIR_HEAL_PULSE";
        public const string KeyWish = "GARDEVOIR_WISH";
        public const string KeyMist = "GARDEVOIR_MISTY_TERRAIN";

        public override string Id { get { return "GardevoirWand"; } }
        public override string NameKey { get { return "GARDEVOIR_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.GardevoirWandName.Value; } }
        public override Color Tint { get { return new Color(0.82f, 0.95f, 0.85f, 1f); } }
        public override string Series { get { return "Pokemon"; } }
        protected override Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Phrase values are read from config on each call, and every call returns a new
        /// dictionary.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            var phrases = new Dictionary<string, string>();
            phrases.Add(KeyMoon, Cfg.GardevoirMoonPhrase.Value);
            phrases.Add(KeyVoice, Cfg.GardevoirVoicePhrase.Value);
            phrases.Add(KeyPulse, Cfg.GardevoirPulsePhrase.Value);
            phrases.Add(KeyWish, Cfg.GardevoirWishPhrase.Value);
            phrases.Add(KeyMist, Cfg.GardevoirMistPhrase.Value);
            return phrases;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var about = new Dictionary<string, string>();
            about.Add(KeyMoon, "A glowing moon orb flies where you aim and bursts in pale pink light: big damage.");
            about.Add(KeyVoice, "A sweet, ringing cry: every monster in a short cone in front of you is hit, no aiming needed.");
            about.Add(KeyPulse, "A ring of healing light flies to the teammate you look at and heals them 40.");
            about.Add(KeyWish, "A little star hangs over the spot. A few seconds later it bursts and heals everyone standing there 60.");
            about.Add(KeyMist, "A glowing pink mist spreads over the floor around you. Teammates standing in it take half damage.");
            return about;
        }

        /// <summary>
        /// Returns the first listed prefab that exists and whose NetworkPuppetWandProp holds a
        /// VoiceSpell. A missing prefab, a prefab without that prop, or a prop holding another
        /// spell type is skipped. If none qualifies, the result is whatever
        /// catalog.WandWith&lt;PushSpell&gt; returns.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            foreach (string name in new[] { "PropWandOfBlessings", "PropWandOfBasics", "PropWandOfTelekinesis", "PropWandOfElements" })
            {
                GameObject prefab = catalog.PrefabNamed(name);
                if (prefab == null) continue;
                NetworkPuppetWandProp prop = prefab.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return prefab;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // fallback is the source used for any spell whose own preferred names give null. If
            // fallback itself is null, Setup returns false before adding a single component to
            // tpl.
            SpellData fallback = c.Data(new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS" });
            if (fallback == null)
            {
                Plugin.Log.LogError("Gardevoir Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // impact may be null. Only Moonblast uses it, to borrow an FMOD impact event.
            SpellData impact = c.Data(new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });

            GardevoirMoonSpell moon = tpl.AddComponent<GardevoirMoonSpell>();
            // Every spell goes through the same steps: add the component, clone a source SpellData
            // under the new name, key, charges and recharge, strip its visuals, assign it, and
            // register it under the component type. Moonblast prefers the mine data, with the
            // blast as second choice.
            SpellData moonData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST" }) ?? fallback,
                "Moonblast", KeyMoon, Cfg.GardevoirMoonCharges.Value, Cfg.GardevoirMoonRecharge.Value, 1f));
            // This runs after StripVisuals, so the borrowed event stays on the copy. A null
            // impact, or an impact event that IsNull, leaves the cloned event unchanged.
            if (impact != null && !impact.impactEvent.IsNull) moonData.impactEvent = impact.impactEvent;
            moon.spellData = moonData;
            SpellDataStore.Set(typeof(GardevoirMoonSpell), moonData);

            GardevoirVoiceSpell voiceSpell = tpl.AddComponent<GardevoirVoiceSpell>();
            SpellData voiceData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" }) ?? fallback,
                "Disarming Voice", KeyVoice, Cfg.GardevoirVoiceCharges.Value, Cfg.GardevoirVoiceRecharge.Value, 1f));
            voiceSpell.spellData = voiceData;
            SpellDataStore.Set(typeof(GardevoirVoiceSpell), voiceData);

            GardevoirPulseSpell pulse = tpl.AddComponent<GardevoirPulseSpell>();
            SpellData pulseData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA" }) ?? fallback,
                "Heal Pulse", KeyPulse, Cfg.GardevoirPulseCharges.Value, Cfg.GardevoirPulseRecharge.Value, 1f));
            pulse.spellData = pulseData;
            SpellDataStore.Set(typeof(GardevoirPulseSpell), pulseData);

            GardevoirWishSpell wish = tpl.AddComponent<GardevoirWishSpell>();
            SpellData wishData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_BLS_BUB_ANA", "SPELL_BLS_MERCI" }) ?? fallback,
                "Wish", KeyWish, Cfg.GardevoirWishCharges.Value, Cfg.GardevoirWishRecharge.Value, 1f));
            wish.spellData = wishData;
            SpellDataStore.Set(typeof(GardevoirWishSpell), wishData);

            // Misty Terrain prefers the Aegis data, with the tempest spell as second choice.
            GardevoirMistSpell mist = tpl.AddComponent<GardevoirMistSpell>();
            SpellData mistData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_BLS_AEGIS", "SPELL_BAS_TEMPEST" }) ?? fallback,
                "Misty Terrain", KeyMist, Cfg.GardevoirMistCharges.Value, Cfg.GardevoirMistRecharge.Value, 1f));
            mist.spellData = mistData;
            // Only Misty Terrain reads its secret flag from config, at build time. The other four
            // spells leave isSecret untouched.
            mist.isSecret = Cfg.GardevoirMistSecret.Value;
            SpellDataStore.Set(typeof(GardevoirMistSpell), mistData);

            // The new array replaces the voice spell's list, and its order sets each spell's slot:
            // Moonblast first, Misty Terrain last.
            voice.spells = new Spell[] { moon, voiceSpell, pulse, wish, mist };
            return true;
        }
    }
}
