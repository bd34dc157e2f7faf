/*
 * Builds the clay-coloured four-spell voice wand, with spoken phrases and fixed descriptions per
 * spell key. After confirming a fallback spell exists, Setup handles one spell at a time. For each
 * it adds the component, derives a SpellData from a fire or flight spell with config charges and
 * recharge, assigns that data and registers it by type. No sound events are borrowed and no spell
 * gets a secret flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    /// <summary>
    /// Deidara Wand:C1, Clay Bird, C3 and the C0 suicide bomb.
    /// </summary>
    internal sealed class DeidaraWandDef : CustomWand
    {
        /// <summary>
        /// These keys are shared by Phrases, SpellAbout and the cloned SpellData, so they must stay
        /// distinct for Dictionary.Add.
        /// </summary>
        public const string KeyC1 = "DEIDARA_C1";
        public const string KeyClayBird = "DEIDARA_CLAY_BIRD";
        public const string KeyC3 = "DEIDARA_C3";
        public const string KeyC0 = "DEIDARA_C0";

        public override string Id { get { return "DeidaraWand"; } }
        public override string NameKey { get { return "DEIDARA_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.DeidaraWandName.Value; } }
        public override Color Tint { get { return new Color(0.85f, 0.8f, 0.68f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyC1, Cfg.C1Phrase.Value);
            d.Add(KeyClayBird, Cfg.ClayBirdPhrase.Value);
            d.Add(KeyC3, Cfg.C3Phrase.Value);
            d.Add(KeyC0, Cfg.C0Phrase.Value);
            return d;
        }

        /// <summary>
        /// This map holds fixed text keyed like Phrases; a new spell needs a key in both maps to
        /// have a phrase and a description.
        /// </summary>
        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyC1, "Little clay birds and spiders chase down nearby monsters (or objects) and explode.");
            d.Add(KeyClayBird, "Ride a giant clay bird and fly where you steer it.");
            d.Add(KeyC3, "A giant clay statue drops where you aim and blows up in a huge explosion.");
            d.Add(KeyC0, "Cracks spread over your body and you explode in a gigantic blast. You re-form unharmed.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Fire is tried first, then Destruction, then Basics. A prefab is accepted only if its
            // puppet spell is a VoiceSpell; otherwise a PushSpell wand is used.
            string[] bases = { "PropWandOfFire", "PropWandOfDestruction", "PropWandOfBasics" };
            for (int i = 0; i < bases.Length; i++)
            {
                GameObject prop = catalog.PrefabNamed(bases[i]);
                if (prop == null) continue;
                NetworkPuppetWandProp puppet = prop.GetComponent<NetworkPuppetWandProp>();
                if (puppet != null && puppet.Spell is VoiceSpell) return prop;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Mine is the first fallback candidate here. If all three lookups miss, the method
            // logs and returns before anything is added to the template.
            SpellData fallback = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            if (fallback == null)
            {
                Plugin.Log.LogError("Deidara Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            DeidaraC1Spell p1 = tpl.AddComponent<DeidaraC1Spell>();
            SpellData d1 = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_FIR_MINE", "SPELL_FIR_BALLS") ?? fallback,
                "C1", KeyC1, Cfg.C1Charges.Value, Cfg.C1Recharge.Value));
            p1.spellData = d1;
            SpellDataStore.Set(typeof(DeidaraC1Spell), d1);
            DeidaraClayBirdSpell pb = tpl.AddComponent<DeidaraClayBirdSpell>();
            // Clay Bird is the only spell not based on a fire spell; it tries Updog, then Float
            // Dog, then the fallback.
            SpellData dBird = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG") ?? fallback,
                "Clay Bird", KeyClayBird, Cfg.ClayBirdCharges.Value, Cfg.ClayBirdRecharge.Value));
            pb.spellData = dBird;
            SpellDataStore.Set(typeof(DeidaraClayBirdSpell), dBird);
            DeidaraC3Spell p3 = tpl.AddComponent<DeidaraC3Spell>();
            // C3 and C0 share the same lookup, Balls before Mine, while C1 tries Mine first. Each
            // still gets its own cloned SpellData with its own name, key and config values.
            SpellData d3 = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_FIR_BALLS", "SPELL_FIR_MINE") ?? fallback,
                "C3", KeyC3, Cfg.C3Charges.Value, Cfg.C3Recharge.Value));
            p3.spellData = d3;
            SpellDataStore.Set(typeof(DeidaraC3Spell), d3);
            DeidaraC0Spell p0 = tpl.AddComponent<DeidaraC0Spell>();
            SpellData d0 = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_FIR_BALLS", "SPELL_FIR_MINE") ?? fallback,
                "C0", KeyC0, Cfg.C0Charges.Value, Cfg.C0Recharge.Value));
            p0.spellData = d0;
            SpellDataStore.Set(typeof(DeidaraC0Spell), d0);
            // The order C1, Clay Bird, C3, C0 matches Phrases and SpellAbout.
            voice.spells = new Spell[] { p1, pb, p3, p0 };
            return true;
        }
    }
}
