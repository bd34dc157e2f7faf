/*
 * Defines a voice-cast wand with four plant spells, each tied to a HANAMI_* key that Phrases maps
 * to a config phrase and SpellAbout maps to a description. PickBase returns the first of three
 * wand prefabs whose network prop holds a VoiceSpell, and otherwise falls back to a push-spell
 * wand. Setup adds each spell as a component on that template and builds its data by cloning a
 * game spell's data under the new name, key, charges and recharge. It then strips the clone's
 * visuals, stores the data on the component and registers it by spell type, and installs the four
 * spells in a fixed order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    ///  The Hanami Wand: four plant and flower moves, all lifted from the anime by name.
    ///  Charges live in the config file, no battery.
    ///
    ///   Cursed Buds:   seeds fly at monsters, each one latches and sprouts, draining it.
    ///   Flower Field:  flowers bloom around nearby monsters and leave them standing dazed.
    ///   Root Spears:   roots burst up along a line, spearing monsters and smashing objects.
    ///   Domain Expansion: everything around you has its life drained into you.
    /// </summary>
    internal sealed class HanamiWandDef : CustomWand
    {
        public override string Id => "HanamiWand";
        public override string NameKey => "HANAMI_WAND_NAME";
        public override string DisplayName => Cfg.HanamiWandName.Value;
        public override Color Tint => new Color(0.50f, 0.72f, 0.38f);

        public const string KeyBuds = "HANAMI_CURSED_BUDS";
        public const string KeyField = "HANAMI_FLOWER_FIELD";
        public const string KeyRoots = "HANAMI_ROOT_SPEARS";
        public const string KeyDomain = "HANAMI_DOMAIN";

        protected override Type KeepSpellType => null;

        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyBuds, Cfg.HanamiBudsPhrase.Value },
            { KeyField, Cfg.HanamiFieldPhrase.Value },
            { KeyRoots, Cfg.HanamiRootsPhrase.Value },
            { KeyDomain, Cfg.HanamiDomainPhrase.Value }
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyBuds, "Seeds fly at the monsters you can see, latch on and sprout, draining their health for a while." },
            { KeyField, "Flowers bloom in a ring around every monster nearby. They stand dazed, unable to move or attack." },
            { KeyRoots, "Giant wooden roots burst from the floor in a line, spearing monsters and smashing objects." },
            { KeyDomain, "Domain Expansion: your arm turns black and swollen, and everything around you has its life drained into you." }
        };

        protected override GameObject PickBase(Catalog catalog)
        {
            // Names are tried in order. A missing prefab is skipped, and a prefab is returned only
            // if it carries a NetworkPuppetWandProp whose Spell is a VoiceSpell.
            foreach (var n in new[] { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" })
            {
                var prop = catalog.PrefabNamed(n);
                if (prop == null) continue;
                var netProp = prop.GetComponent<NetworkPuppetWandProp>();
                if (netProp != null && netProp.Spell is VoiceSpell) return prop;
            }
            // Reached only when none of the three names qualifies.
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // baseData is the data each spell clones when neither of its own two source names
            // resolves. A null result means none of the four exists, and Setup returns false
            // before touching the template.
            var baseData = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (baseData == null)
            {
                Plugin.Log.LogError("Hanami Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // Only Root Spears uses burstBase, and only for its impact event.
            var burstBase = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            var spBuds = tpl.AddComponent<HanamiBudsSpell>();
            // This pattern repeats for all four spells. Data found for the Vento or Tele Blast
            // names, or baseData when neither resolves, is cloned as Cursed Buds with the
            // configured charges, the recharge and a trailing 1f, then stripped of visuals.
            var budsData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST")
                  ?? baseData, "Cursed Buds", KeyBuds,
                    Cfg.HanamiBudsCharges.Value, Cfg.HanamiBudsRecharge.Value, 1f));
            spBuds.spellData = budsData;
            // The same data object goes on the component and into SpellDataStore under the spell's
            // type, so both refer to the one cloned instance.
            SpellDataStore.Set(typeof(HanamiBudsSpell), budsData);

            var spField = tpl.AddComponent<HanamiFieldSpell>();
            var fieldData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_BAS_TEMPEST")
                    ?? baseData, "Flower Field", KeyField,
                    Cfg.HanamiFieldCharges.Value, Cfg.HanamiFieldRecharge.Value, 1f));
            spField.spellData = fieldData;
            SpellDataStore.Set(typeof(HanamiFieldSpell), fieldData);

            var spRoots = tpl.AddComponent<HanamiRootsSpell>();
            var rootsData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST")
                    ?? baseData, "Root Spears", KeyRoots,
                    Cfg.HanamiRootsCharges.Value, Cfg.HanamiRootsRecharge.Value, 1f));
            // Replaces the clone's impact event only when burstBase exists and its event is set,
            // so a null event never overwrites what the clone already carries.
            if (burstBase != null && !burstBase.impactEvent.IsNull)
                rootsData.impactEvent = burstBase.impactEvent;
            spRoots.spellData = rootsData;
            SpellDataStore.Set(typeof(HanamiRootsSpell), rootsData);

            var spDomain = tpl.AddComponent<HanamiDomainSpell>();
            var domainData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_BAS_TEMPEST")
                    ?? baseData, "Ceremonial Sea of Light", KeyDomain,
                    Cfg.HanamiDomainCharges.Value, Cfg.HanamiDomainRecharge.Value, 1f));
            // Aegis is looked up on its own because the clone above may have come from Tempest or
            // baseData. Its cast event becomes the domain's custom event only when Aegis exists
            // and that event is set.
            var aegis = c.Data("SPELL_BLS_AEGIS");
            if (aegis != null && !aegis.castEvent.IsNull) domainData.customEvent = aegis.castEvent;
            spDomain.spellData = domainData;
            // Domain is the only spell on this wand whose isSecret flag comes from the config.
            spDomain.isSecret = Cfg.HanamiDomainSecret.Value;
            SpellDataStore.Set(typeof(HanamiDomainSpell), domainData);

            // This array fixes the order of the four spells in the voice spell's list.
            voice.spells = new Spell[] { spBuds, spField, spRoots, spDomain };
            return true;
        }
    }
}
