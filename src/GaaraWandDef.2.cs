/*
 * Builds the sand-coloured four-spell voice wand, with spoken phrases and fixed descriptions per
 * spell key. Setup finds a fallback spell and looks up a blast spell once for its impact event.
 * For each of coffin, shield, cloud and tsunami it then adds the component, derives a SpellData
 * from a game spell with config charges and recharge, and applies the blast impact where relevant.
 * Each SpellData is registered by type, and the VoiceSpell receives the spells in Phrases order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    /// <summary>
    /// Gaara Wand: Sand Coffin, Shield of Sand, Sand Cloud and Sand Tsunami.
    /// </summary>
    internal sealed class GaaraWandDef : CustomWand
    {
        /// <summary>
        /// These keys are shared by Phrases, SpellAbout and the cloned SpellData; a duplicate would
        /// make Dictionary.Add throw.
        /// </summary>
        public const string KeyCoffin = "GAARA_SAND_COFFIN";
        public const string KeyShield = "GAARA_SHIELD_OF_SAND";
        public const string KeyCloud = "GAARA_SAND_CLOUD";
        public const string KeyTsunami = "GAARA_SAND_TSUNAMI";

        public override string Id { get { return "GaaraWand"; } }
        public override string NameKey { get { return "GAARA_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.GaaraWandName.Value; } }
        public override Color Tint { get { return new Color(0.9f, 0.75f, 0.45f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyCoffin, Cfg.SandCoffinPhrase.Value);
            d.Add(KeyShield, Cfg.SandShieldPhrase.Value);
            d.Add(KeyCloud, Cfg.SandCloudPhrase.Value);
            d.Add(KeyTsunami, Cfg.SandTsunamiPhrase.Value);
            return d;
        }

        /// <summary>
        /// These descriptions share the constant keys with Phrases; leaving a key out of one map
        /// leaves that spell without an entry there.
        /// </summary>
        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyCoffin, "Sand wraps the monster or object you aim at, holds it and crushes it.");
            d.Add(KeyShield, "Sand blocks every monster that comes near you and throws it back. Nothing can hurt you meanwhile.");
            d.Add(KeyCloud, "Ride a floating cloud of sand and fly where you steer it.");
            d.Add(KeyTsunami, "A huge wave of sand rolls forward and buries everything in its path.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Basics is tried before Elements here. The first prefab whose puppet spell is a
            // VoiceSpell wins; otherwise a PushSpell wand is used.
            string[] bases = { "PropWandOfBasics", "PropWandOfElements" };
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
            // Vento leads the fallback list. A null result logs and returns before any component
            // is added.
            SpellData fallback = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE");
            if (fallback == null)
            {
                Plugin.Log.LogError("Gaara Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // blast is looked up once and reused for three spells' impact events; each guard
            // tolerates null.
            SpellData blast = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            GaaraSandCoffinSpell p = tpl.AddComponent<GaaraSandCoffinSpell>();
            // Coffin tries Tele Lock, then Frost Lock; if both miss it falls through to the
            // fallback.
            SpellData dCoffin = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ICE_LOCK_FROST") ?? fallback,
                "Sand Coffin", KeyCoffin, Cfg.SandCoffinCharges.Value, Cfg.SandCoffinRecharge.Value));
            if (blast != null && !blast.impactEvent.IsNull) dCoffin.impactEvent = blast.impactEvent;
            p.spellData = dCoffin;
            SpellDataStore.Set(typeof(GaaraSandCoffinSpell), dCoffin);
            GaaraSandShieldSpell s = tpl.AddComponent<GaaraSandShieldSpell>();
            SpellData dShield = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_BAS_TEMPEST") ?? fallback,
                "Shield of Sand", KeyShield, Cfg.SandShieldCharges.Value, Cfg.SandShieldRecharge.Value));
            // The shield takes the blast impact only when blast exists and its event is set;
            // otherwise it keeps the event on its cloned data.
            if (blast != null && !blast.impactEvent.IsNull) dShield.impactEvent = blast.impactEvent;
            s.spellData = dShield;
            SpellDataStore.Set(typeof(GaaraSandShieldSpell), dShield);
            // The cloud alone gets no impact-event override, and it draws on the flight spells
            // Updog and Float Dog.
            GaaraSandCloudSpell cl = tpl.AddComponent<GaaraSandCloudSpell>();
            SpellData dCloud = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG") ?? fallback,
                "Sand Cloud", KeyCloud, Cfg.SandCloudCharges.Value, Cfg.SandCloudRecharge.Value));
            cl.spellData = dCloud;
            SpellDataStore.Set(typeof(GaaraSandCloudSpell), dCloud);
            GaaraSandTsunamiSpell t = tpl.AddComponent<GaaraSandTsunamiSpell>();
            SpellData dTsu = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO") ?? fallback,
                "Sand Tsunami", KeyTsunami, Cfg.SandTsunamiCharges.Value, Cfg.SandTsunamiRecharge.Value));
            if (blast != null && !blast.impactEvent.IsNull) dTsu.impactEvent = blast.impactEvent;
            t.spellData = dTsu;
            SpellDataStore.Set(typeof(GaaraSandTsunamiSpell), dTsu);
            // The order coffin, shield, cloud, tsunami matches Phrases and SpellAbout.
            voice.spells = new Spell[] { p, s, cl, t };
            return true;
        }
    }
}
