/*
 * Defines a five-spell wand in the HarryPotter series that builds each spell by hand instead of
 * through a kit. PickBase looks for a candidate prefab whose wand prop already carries a
 * VoiceSpell. Setup repeats one recipe five times: add the spell component to the template, clone
 * spell data from the first resolved pair of game codes (or the shared base data), strip its
 * visuals, assign it to the component, and register it in SpellDataStore under the component's
 * type. Only Checkmate then borrows an impact event, and only the Flying Car takes a secret flag
 * from config.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    internal sealed class RonBrokenWandDef : CustomWand
    {
        /// <summary>
        /// Each key also appears in Phrases, in SpellAbout and in one Clone call in Setup; a
        /// duplicate would make the dictionary Add calls throw.
        /// </summary>
        public const string KeySlugs = "RONBROKEN_EAT_SLUGS";
        public const string KeyCheckmate = "RONBROKEN_CHECKMATE";
        public const string KeyDeluminator = "RONBROKEN_DELUMINATOR";
        public const string KeySpiders = "RONBROKEN_WHY_SPIDERS";
        public const string KeyCar = "RONBROKEN_FLYING_CAR";

        public override string Id { get { return "RonBrokenWand"; } }
        public override string NameKey { get { return "RONBROKEN_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.RonBrokenWandName.Value; } }
        public override Color Tint { get { return new Color(0.72f, 0.62f, 0.5f, 1f); } }
        public override string Series { get { return "HarryPotter"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeySlugs, Cfg.RonBrokenSlugsPhrase.Value);
            p.Add(KeyCheckmate, Cfg.RonBrokenCheckmatePhrase.Value);
            p.Add(KeyDeluminator, Cfg.RonBrokenDeluminatorPhrase.Value);
            p.Add(KeySpiders, Cfg.RonBrokenSpidersPhrase.Value);
            p.Add(KeyCar, Cfg.RonBrokenCarPhrase.Value);
            return p;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var a = new Dictionary<string, string>();
            a.Add(KeySlugs, "Half the time slugs pelt your target and glue it in place. The other half the wand backfires and you cough up slugs.");
            a.Add(KeyCheckmate, "A stone chess knight charges in a straight line, smashing objects and monsters, then crumbles.");
            a.Add(KeyDeluminator, "Pull the light into your hand: monsters lose track of you. Say it again to send the light toward a chest, loot or the exit.");
            a.Add(KeySpiders, "Glowing spiders run to the nearest monster and mark it for your whole team.");
            a.Add(KeyCar, "A plain blue flying car carries you on its roof, smashing whatever it rams.");
            return a;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Returns the first candidate that exists and whose NetworkPuppetWandProp has a
            // VoiceSpell as its Spell. For example, if the Basics prefab is missing and the
            // Elements prop's Spell is some other type, the Telekinesis prefab is tried next.
            foreach (var code in new[] { "PropWandOfBasics", "PropWandOfElements", "PropWandOfTelekinesis" })
            {
                var p = catalog.PrefabNamed(code);
                if (p == null) continue;
                var wand = p.GetComponent<YAPYAP.NetworkPuppetWandProp>();
                if (wand != null && wand.Spell is YAPYAP.VoiceSpell) return p;
            }
            // Reached only when no candidate qualified; null is passed here, where RonWandDef
            // passes a spell code.
            return catalog.WandWith<YAPYAP.PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // Shared fallback: every Clone below uses it through ?? when its own pair of codes
            // resolves to null.
            var baseData = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (baseData == null) { Plugin.Log.LogError("Ron's Broken Wand: couldn't find any of the game's spells to base it on."); return false; }
            // A second lookup of Checkmate's own two codes; it is not passed through StripVisuals,
            // and only its impact event is used.
            var blast = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            var slugs = tpl.AddComponent<RonBrokenSlugsSpell>();
            // Clone gets the name, key, config charges and recharge, and 1f; the stripped result
            // is both assigned to the component and registered with SpellDataStore.Set under the
            // same type.
            var slugData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST") ?? baseData, "Eat Slugs", KeySlugs, Cfg.RonBrokenSlugsCharges.Value, Cfg.RonBrokenSlugsRecharge.Value, 1f));
            slugs.spellData = slugData;
            SpellDataStore.Set(typeof(RonBrokenSlugsSpell), slugData);

            var checkmate = tpl.AddComponent<RonBrokenCheckmateSpell>();
            var checkmateData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? baseData, "Checkmate", KeyCheckmate, Cfg.RonBrokenCheckmateCharges.Value, Cfg.RonBrokenCheckmateRecharge.Value, 1f));
            // Copied only when blast resolved and its event is not IsNull, so a missing event
            // never overwrites what the clone already holds.
            if (blast != null && !blast.impactEvent.IsNull) checkmateData.impactEvent = blast.impactEvent;
            checkmate.spellData = checkmateData;
            SpellDataStore.Set(typeof(RonBrokenCheckmateSpell), checkmateData);

            var light = tpl.AddComponent<RonBrokenDeluminatorSpell>();
            var lightData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILU_SCOUT", "SPELL_ARC_BLINK") ?? baseData, "Deluminator", KeyDeluminator, Cfg.RonBrokenDeluminatorCharges.Value, Cfg.RonBrokenDeluminatorRecharge.Value, 1f));
            light.spellData = lightData;
            SpellDataStore.Set(typeof(RonBrokenDeluminatorSpell), lightData);

            var spiders = tpl.AddComponent<RonBrokenSpidersSpell>();
            var spiderData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILU_SCOUT", "SPELL_ILU_ECHO_ME") ?? baseData, "Why Spiders", KeySpiders, Cfg.RonBrokenSpidersCharges.Value, Cfg.RonBrokenSpidersRecharge.Value, 1f));
            spiders.spellData = spiderData;
            SpellDataStore.Set(typeof(RonBrokenSpidersSpell), spiderData);

            var car = tpl.AddComponent<RonBrokenCarSpell>();
            var carData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG") ?? baseData, "Flying Car", KeyCar, Cfg.RonBrokenCarCharges.Value, Cfg.RonBrokenCarRecharge.Value, 1f));
            car.spellData = carData;
            // The only spell here whose isSecret is set, and the value comes from config.
            car.isSecret = Cfg.RonBrokenCarSecret.Value;
            SpellDataStore.Set(typeof(RonBrokenCarSpell), carData);

            // Order matches the keys in Phrases and SpellAbout; the components were added to tpl
            // in the same order.
            voice.spells = new YAPYAP.Spell[] { slugs, checkmate, light, spiders, car };
            return true;
        }
    }
}
