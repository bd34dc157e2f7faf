/*
 * Builds the Choso wand with four voice spells, each keyed by a constant shared across phrases,
 * descriptions and setup. PickBase tries an elements, telekinesis or basics wand in that order and
 * takes the first whose puppet prop already holds a voice spell. If none qualifies, it falls back
 * to the catalog's push-spell wand. Setup builds every spell inline: it adds the component, clones
 * and strips donor data, assigns it, and registers it under the spell's type. The three attack
 * spells take their impact sound from one shared lookup, while Stack's is not overwritten.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    internal sealed class ChosoWandDef : CustomWand
    {
        /// <summary>
        /// There are four keys, so Phrases, SpellAbout and the spell array each have four entries.
        /// </summary>
        public const string KeyPiercing = "CHOSO_PIERCING_BLOOD";
        public const string KeySupernova = "CHOSO_SUPERNOVA";
        public const string KeySlicing = "CHOSO_SLICING_EXORCISM";
        public const string KeyStack = "CHOSO_RED_SCALE_STACK";

        public override string Id { get { return "ChosoWand"; } }
        public override string NameKey { get { return "CHOSO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.ChosoWandName.Value; } }
        public override Color Tint { get { return new Color(0.6f, 0.08f, 0.1f, 1f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyPiercing, Cfg.ChosoPiercingPhrase.Value);
            d.Add(KeySupernova, Cfg.ChosoSupernovaPhrase.Value);
            d.Add(KeySlicing, Cfg.ChosoSlicingPhrase.Value);
            d.Add(KeyStack, Cfg.ChosoStackPhrase.Value);
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyPiercing, "Compressed blood fires as a beam faster than sound, piercing everything in a line.");
            d.Add(KeySupernova, "Orbs of compressed blood gather around you, then burst into a storm of blood shrapnel.");
            d.Add(KeySlicing, "Spinning discs of sharpened blood fly out in a fan and slice through anything in their path.");
            d.Add(KeyStack, "Push your blood past its limit: a minute of being far faster and tougher, hitting harder, shining blood red.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Elements comes first here, unlike the Charmy pool, which puts the blessed wand
            // first.
            var pool = new[] { "PropWandOfElements", "PropWandOfTelekinesis", "PropWandOfBasics" };
            foreach (var name in pool)
            {
                var p = catalog.PrefabNamed(name);
                // A name missing from the catalog is skipped and does not end the search.
                if (p == null) continue;
                var nps = p.GetComponent<YAPYAP.NetworkPuppetWandProp>();
                // The first prefab whose prop holds a voice spell wins. A null Spell fails the
                // type test.
                if (nps != null && nps.Spell is YAPYAP.VoiceSpell) return p;
            }
            return catalog.WandWith<YAPYAP.PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            var fallback = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            // If none of these four donors resolves, Setup returns false before any component is
            // added to tpl.
            if (fallback == null) { Plugin.Log.LogError("Choso Wand: couldn't find any of the game's spells to base it on."); return false; }
            // impact sound shared by the attack spells.
            var coreLook = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            // Piercing Blood
            var piercing = tpl.AddComponent<ChosoPiercingSpell>();
            // Piercing Blood uses the same two donor names as coreLook, in the same order.
            var pierData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? fallback,
                "Piercing Blood", KeyPiercing, Cfg.ChosoPiercingCharges.Value, Cfg.ChosoPiercingRecharge.Value, 1f));
            // Unlike CharmySetup.Add, this always replaces the clone's impact sound when coreLook has
            // one, even if the donor already had its own.
            if (coreLook != null && !coreLook.impactEvent.IsNull) pierData.impactEvent = coreLook.impactEvent;
            piercing.spellData = pierData;
            // The type passed here matches the component added above, so the stored data lines up
            // with the ChosoPiercingSpell class.
            SpellDataStore.Set(typeof(ChosoPiercingSpell), pierData);

            // Supernova
            var supernova = tpl.AddComponent<ChosoSupernovaSpell>();
            var supData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST") ?? fallback,
                "Supernova", KeySupernova, Cfg.ChosoSupernovaCharges.Value, Cfg.ChosoSupernovaRecharge.Value, 1f));
            // This follows the same rule as Piercing Blood: when coreLook has a sound, it replaces
            // whatever Supernova's donor carried.
            if (coreLook != null && !coreLook.impactEvent.IsNull) supData.impactEvent = coreLook.impactEvent;
            supernova.spellData = supData;
            SpellDataStore.Set(typeof(ChosoSupernovaSpell), supData);

            // Slicing Exorcism
            var slicing = tpl.AddComponent<ChosoSlicingSpell>();
            var slData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST") ?? fallback,
                "Slicing Exorcism", KeySlicing, Cfg.ChosoSlicingCharges.Value, Cfg.ChosoSlicingRecharge.Value, 1f));
            // Slicing Exorcism gets the same replacement, so all three attack spells end up with
            // coreLook's sound whenever coreLook has one.
            if (coreLook != null && !coreLook.impactEvent.IsNull) slData.impactEvent = coreLook.impactEvent;
            slicing.spellData = slData;
            SpellDataStore.Set(typeof(ChosoSlicingSpell), slData);

            // Flowing Red Scale: Stack
            var stack = tpl.AddComponent<ChosoStackSpell>();
            // Stack gets no coreLook replacement, so its impact event is whatever is left on the
            // stripped clone of SPELL_FIR_LEGS, SPELL_BLS_AEGIS or the fallback.
            var stackData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_FIR_LEGS", "SPELL_BLS_AEGIS") ?? fallback,
                "Flowing Red Scale: Stack", KeyStack, Cfg.ChosoStackCharges.Value, Cfg.ChosoStackRecharge.Value, 1f));
            stack.spellData = stackData;
            // Stack is the only Choso spell with a secret flag, and it is read from config.
            stack.isSecret = Cfg.ChosoStackSecret.Value;
            SpellDataStore.Set(typeof(ChosoStackSpell), stackData);

            // Four entries, in the same order as the key constants.
            voice.spells = new YAPYAP.Spell[] { piercing, supernova, slicing, stack };
            return true;
        }
    }
}
