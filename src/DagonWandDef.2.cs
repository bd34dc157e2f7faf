/*
 * Builds the blue four-spell voice wand and supplies both spoken phrases and fixed English
 * descriptions for each spell key. When a piss spell exists, Setup first stores a separate
 * sound-only SpellData in DagonSounds.Stream. It then handles each spell in turn: it adds the
 * component, derives its SpellData from a game spell with config charges and recharge, borrows the
 * blast's impact event where available, and registers the data by type. The VoiceSpell gets
 * torrent, swarm, shark and domain in the same order as Phrases and SpellAbout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    /// <summary>
    /// Dagon Wand: Water Torrent, Death Swarm, Shark and Horizon of the Captivating Skandha.
    /// </summary>
    internal sealed class DagonWandDef : CustomWand
    {
        public const string KeyTorrent = "DAGON_WATER_TORRENT";
        public const string KeySwarm = "DAGON_DEATH_SWARM";
        public const string KeyShark = "DAGON_SHARK";
        public const string KeyDomain = "DAGON_DOMAIN";

        public override string Id { get { return "DagonWand"; } }
        public override string NameKey { get { return "DAGON_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.DagonWandName.Value; } }
        public override Color Tint { get { return new Color(0.25f, 0.65f, 0.85f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyTorrent, Cfg.WaterTorrentPhrase.Value);
            d.Add(KeySwarm, Cfg.DeathSwarmPhrase.Value);
            d.Add(KeyShark, Cfg.SharkPhrase.Value);
            d.Add(KeyDomain, Cfg.DagonDomainPhrase.Value);
            return d;
        }

        /// <summary>
        /// These descriptions are keyed by the same constants as Phrases, so each one lines up with
        /// its spell; the text is fixed rather than read from config.
        /// </summary>
        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyTorrent, "A high-pressure jet of water blasts everything in its path back.");
            d.Add(KeySwarm, "A flood of fish, sharks and sea creatures surges forward and devours everything in its path.");
            d.Add(KeyShark, "A giant shark lunges out of a pool under the nearest monster, bites it and drags it back to you.");
            d.Add(KeyDomain, "Domain Expansion: a tropical beach where sea creatures leap at every monster, and their hits can't be dodged.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Elements is tried first, then Basics, then any PushSpell wand; a prefab counts only
            // if its puppet spell is a VoiceSpell.
            string[] bases = { "PropWandOfElements", "PropWandOfBasics" };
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
            // This list has four candidates, including Aegis. A null result aborts before any
            // component is added.
            SpellData fallback = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (fallback == null)
            {
                Plugin.Log.LogError("Dagon Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // blast may be null. Every use below is guarded, so a missing blast spell only means
            // the cloned impact events are not overridden.
            SpellData blast = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            SpellData piss = c.Data("SPELL_GRS_PISS_YUK", "SPELL_GRS_PISS_YUK_2");
            // When neither piss spell is found, DagonSounds.Stream is not assigned here and keeps
            // whatever value it already had.
            if (piss != null)
            {
                // This call passes 1 charge, 1 recharge and 0 as the last argument. The result is
                // never put on a component or registered by type; it is only stored for
                // DagonSounds.
                DagonSounds.Stream = SpellDataStore.Clone(piss, "Water Torrent sounds", "MOD_DAGON_STREAM", 1, 1f, 0f);
            }
            DagonWaterTorrentSpell w = tpl.AddComponent<DagonWaterTorrentSpell>();
            // This is the same lookup as blast, but ?? substitutes the fallback so Clone always
            // gets a source.
            SpellData dWater = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? fallback,
                "Water Torrent", KeyTorrent, Cfg.WaterTorrentCharges.Value, Cfg.WaterTorrentRecharge.Value));
            w.spellData = dWater;
            SpellDataStore.Set(typeof(DagonWaterTorrentSpell), dWater);
            DagonDeathSwarmSpell d = tpl.AddComponent<DagonDeathSwarmSpell>();
            SpellData dSwarm = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO") ?? fallback,
                "Death Swarm", KeySwarm, Cfg.DeathSwarmCharges.Value, Cfg.DeathSwarmRecharge.Value));
            // Swarm and shark both take the blast's impact event only when blast was found and its
            // event is set.
            if (blast != null && !blast.impactEvent.IsNull) dSwarm.impactEvent = blast.impactEvent;
            d.spellData = dSwarm;
            SpellDataStore.Set(typeof(DagonDeathSwarmSpell), dSwarm);
            DagonSharkSpell s = tpl.AddComponent<DagonSharkSpell>();
            SpellData dShark = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST") ?? fallback,
                "Shark", KeyShark, Cfg.SharkCharges.Value, Cfg.SharkRecharge.Value));
            if (blast != null && !blast.impactEvent.IsNull) dShark.impactEvent = blast.impactEvent;
            s.spellData = dShark;
            SpellDataStore.Set(typeof(DagonSharkSpell), dShark);
            DagonDomainSpell m = tpl.AddComponent<DagonDomainSpell>();
            // The domain is drawn from Tempest, else Lux, else the fallback. It then takes Aegis's
            // cast event as its custom event and the blast's impact event, each only when present
            // and set.
            SpellData dDomain = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_ARC_LUX_ANA") ?? fallback,
                "Horizon of the Captivating Skandha", KeyDomain, Cfg.DagonDomainCharges.Value, Cfg.DagonDomainRecharge.Value));
            SpellData aegis = c.Data("SPELL_BLS_AEGIS");
            if (aegis != null && !aegis.castEvent.IsNull) dDomain.customEvent = aegis.castEvent;
            if (blast != null && !blast.impactEvent.IsNull) dDomain.impactEvent = blast.impactEvent;
            m.spellData = dDomain;
            // Only the domain spell's secret flag is driven by config.
            m.isSecret = Cfg.DagonDomainSecret.Value;
            SpellDataStore.Set(typeof(DagonDomainSpell), dDomain);
            // This order matches Phrases and SpellAbout.
            voice.spells = new Spell[] { w, d, s, m };
            return true;
        }
    }
}
