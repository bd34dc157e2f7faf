/*
 * Defines the Deidara Wand as a CustomWand with four voice-cast spells: C1, Clay Bird, C3 and C0.
 * PickBase selects a voice-casting game wand prefab as the template. Setup attaches one spell
 * component per key and gives it a stripped clone of a game SpellData with configured charges and
 * recharge. It registers that data in SpellDataStore under the component's type, then installs all
 * four as the voice spell list. Phrases and SpellAbout use the same four keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal sealed class DeidaraWandDef : CustomWand
    {
        /// <summary>
        /// These keys must stay identical in Phrases, SpellAbout and the Clone calls in Setup for
        /// each spell's entries to line up.
        /// </summary>
        public const string KeyC1 = "DEIDARA_C1", KeyClayBird = "DEIDARA_CLAY_BIRD",
                            KeyC3 = "DEIDARA_C3", KeyC0 = "DEIDARA_C0";

        public override string Id { get { return "DeidaraWand"; } }
        public override string NameKey { get { return "DEIDARA_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.DeidaraWandName.Value; } }
        public override Color Tint { get { return new Color(0.85f, 0.80f, 0.68f, 1f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyC1,       Cfg.C1Phrase.Value },
                { KeyClayBird, Cfg.ClayBirdPhrase.Value },
                { KeyC3,       Cfg.C3Phrase.Value },
                { KeyC0,       Cfg.C0Phrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyC1,       "Little clay birds and spiders chase down nearby monsters (or objects) and explode." },
                { KeyClayBird, "Ride a giant clay bird and fly where you steer it." },
                { KeyC3,       "A giant clay statue drops where you aim and blows up in a huge explosion." },
                { KeyC0,       "Cracks spread over your body and you explode in a gigantic blast. You re-form unharmed." },
            };
        }

        // Prefers Fire's wand as the base.
        protected override UnityEngine.GameObject PickBase(Catalog catalog)
        {
            // Tries Fire, then Destruction, then Basics, taking the first present prefab whose
            // wand prop casts a VoiceSpell. If none qualify, the first wand with a PushSpell is
            // used.
            foreach (var want in new string[] { "PropWandOfFire", "PropWandOfDestruction", "PropWandOfBasics" })
            {
                var go = catalog.PrefabNamed(want);
                if (go == null) continue;
                var prop = go.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return go;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(UnityEngine.GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Fallback source for every lookup below, with the fire mine first. A null here logs
            // an error and returns false before any component is added.
            SpellData recipe = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            if (recipe == null) { Plugin.Log.LogError("Deidara Wand: couldn't find any of the game's spells to base it on."); return false; }

            // C1 - little clay creatures chase the nearest thing and explode.
            var c1Comp = tpl.AddComponent<DeidaraC1Spell>();
            // Each clone passes 1 as its final argument and is registered under its component type
            // right after being assigned.
            SpellData c1 = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_MINE", "SPELL_FIR_BALLS") ?? recipe, "C1", KeyC1,
                Cfg.C1Charges.Value, Cfg.C1Recharge.Value, 1f));
            c1Comp.spellData = c1;
            SpellDataStore.Set(typeof(DeidaraC1Spell), c1);

            // Clay Bird - ride a flying clay bird.
            var birdComp = tpl.AddComponent<DeidaraClayBirdSpell>();
            SpellData bird = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG") ?? recipe, "Clay Bird", KeyClayBird,
                Cfg.ClayBirdCharges.Value, Cfg.ClayBirdRecharge.Value, 1f));
            birdComp.spellData = bird;
            SpellDataStore.Set(typeof(DeidaraClayBirdSpell), bird);

            // C3 - drop a giant clay statue and detonate it.
            var c3Comp = tpl.AddComponent<DeidaraC3Spell>();
            // C3 and C0 run the same lookup with the same names in the same order, so they clone
            // from the same source and differ only in name, key and config values.
            SpellData c3 = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_BALLS", "SPELL_FIR_MINE") ?? recipe, "C3", KeyC3,
                Cfg.C3Charges.Value, Cfg.C3Recharge.Value, 1f));
            c3Comp.spellData = c3;
            SpellDataStore.Set(typeof(DeidaraC3Spell), c3);

            // C0 - explode your own body and re-form unharmed.
            var c0Comp = tpl.AddComponent<DeidaraC0Spell>();
            SpellData c0 = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_BALLS", "SPELL_FIR_MINE") ?? recipe, "C0", KeyC0,
                Cfg.C0Charges.Value, Cfg.C0Recharge.Value, 1f));
            c0Comp.spellData = c0;
            SpellDataStore.Set(typeof(DeidaraC0Spell), c0);

            // The array keeps the creation order: C1, Clay Bird, C3, C0.
            voice.spells = new Spell[] { c1Comp, birdComp, c3Comp, c0Comp };
            return true;
        }
    }
}
