/*
 * Defines the Dagon Wand as a CustomWand with five voice-cast spells: torrent, swarm, shark,
 * riptide and a domain. PickBase picks a voice-casting game wand prefab as the template. Setup
 * adds a component per spell and clones and strips a SpellData for each, taken from preferred game
 * spells with a shared fallback. It grafts sound events from other game spells onto some of them,
 * registers each in SpellDataStore by spell type and sets the voice spell list. Phrases and
 * SpellAbout key the configured phrases and the descriptions by the same five constants.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The Dagon Wand. Mostly water; the Domain turns the area into a beach full of sea creatures.
    internal sealed class DagonWandDef : CustomWand
    {
        /// <summary>
        /// The same five keys tie the Phrases and SpellAbout entries to the SpellData cloned in
        /// Setup.
        /// </summary>
        public const string KeyTorrent = "DAGON_WATER_TORRENT", KeySwarm = "DAGON_DEATH_SWARM",
                            KeyShark = "DAGON_SHARK", KeyDomain = "DAGON_DOMAIN", KeyRiptide = "DAGON_RIPTIDE";

        public override string Id { get { return "DagonWand"; } }
        public override string NameKey { get { return "DAGON_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.DagonWandName.Value; } }
        public override Color Tint { get { return new Color(0.25f, 0.65f, 0.85f, 1f); } }   // teal / ocean
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyTorrent, Cfg.WaterTorrentPhrase.Value },
                { KeySwarm,   Cfg.DeathSwarmPhrase.Value },
                { KeyShark,   Cfg.SharkPhrase.Value },
                { KeyDomain,  Cfg.DagonDomainPhrase.Value },
                { KeyRiptide, Cfg.RiptidePhrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyTorrent, "A high-pressure jet of water blasts everything in its path back." },
                { KeySwarm,   "A flood of fish, sharks and sea creatures surges forward and devours everything in its path." },
                { KeyShark,   "A giant shark lunges out of a pool under the nearest monster, bites it and drags it back to you." },
                { KeyDomain,  "Domain Expansion: a tropical beach where sea creatures leap at every monster, and their hits can't be dodged." },
                { KeyRiptide, "A current carries you faster without tiring, and scout fish show you every monster nearby through walls." },
            };
        }

        protected override UnityEngine.GameObject PickBase(Catalog catalog)
        {
            // Prefers Elements, then Basics, accepting a prefab only if its wand prop's spell is a
            // VoiceSpell; otherwise falls back to the first wand with a PushSpell.
            foreach (var want in new string[] { "PropWandOfElements", "PropWandOfBasics" })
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
            // Shared fallback for every per-spell lookup below, with Aegis as the last resort. If
            // none of the four is found, setup logs an error and returns false.
            SpellData recipe = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (recipe == null) { Plugin.Log.LogError("Dagon Wand: couldn't find any of the game's spells to base it on."); return false; }

            // Source of the impact sound shared by several of the spells below.
            SpellData recipeSource = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            // Source of the torrent's stream sounds, kept as a template SpellData for its audio.
            SpellData streamSource = c.Data("SPELL_GRS_PISS_YUK", "SPELL_GRS_PISS_YUK_2");
            // DagonSounds.Stream is set only when a stream source exists. This clone is not passed
            // through StripVisuals, and it uses 1 charge, a recharge of 1 and 0 for the final
            // argument.
            if (streamSource != null)
                DagonSounds.Stream = SpellDataStore.Clone(streamSource, "Water Torrent sounds", "MOD_DAGON_STREAM", 1, 1f, 0f);

            // 1) Water Torrent - a jet of water that pushes everything back.
            var torrentComp = tpl.AddComponent<DagonWaterTorrentSpell>();
            // Each spell's clone is taken from its first preferred game spell, otherwise from
            // recipe, then stripped; its charges and recharge come from config.
            SpellData torrent = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? recipe, "Water Torrent", KeyTorrent,
                Cfg.WaterTorrentCharges.Value, Cfg.WaterTorrentRecharge.Value, 1f));
            torrentComp.spellData = torrent;
            SpellDataStore.Set(typeof(DagonWaterTorrentSpell), torrent);

            // 2) Death Swarm - a flood of sea creatures surges forward.
            var swarmComp = tpl.AddComponent<DagonDeathSwarmSpell>();
            SpellData swarm = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO") ?? recipe, "Death Swarm", KeySwarm,
                Cfg.DeathSwarmCharges.Value, Cfg.DeathSwarmRecharge.Value, 1f));
            // The impact event is copied after StripVisuals, so the stripped clone still receives
            // it. The copy happens only when the source exists and its event is set; otherwise the
            // clone keeps the event it already has.
            if (recipeSource != null && !recipeSource.impactEvent.IsNull) swarm.impactEvent = recipeSource.impactEvent;
            swarmComp.spellData = swarm;
            SpellDataStore.Set(typeof(DagonDeathSwarmSpell), swarm);

            // 3) Shark - bites a monster and drags it back.
            var sharkComp = tpl.AddComponent<DagonSharkSpell>();
            SpellData shark = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST") ?? recipe, "Shark", KeyShark,
                Cfg.SharkCharges.Value, Cfg.SharkRecharge.Value, 1f));
            if (recipeSource != null && !recipeSource.impactEvent.IsNull) shark.impactEvent = recipeSource.impactEvent;
            sharkComp.spellData = shark;
            SpellDataStore.Set(typeof(DagonSharkSpell), shark);

            // 4) Horizon of the Captivating Skandha - the Domain, with a shout on the custom cue.
            var domainComp = tpl.AddComponent<DagonDomainSpell>();
            SpellData domain = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BAS_TEMPEST", "SPELL_ARC_LUX_ANA") ?? recipe, "Horizon of the Captivating Skandha", KeyDomain,
                Cfg.DagonDomainCharges.Value, Cfg.DagonDomainRecharge.Value, 1f));
            SpellData shout = c.Data("SPELL_BLS_AEGIS");
            // The domain's custom event reuses the Aegis cast event, again only when that event is
            // set.
            if (shout != null && !shout.castEvent.IsNull) domain.customEvent = shout.castEvent;
            if (recipeSource != null && !recipeSource.impactEvent.IsNull) domain.impactEvent = recipeSource.impactEvent;
            domainComp.spellData = domain;
            // The domain is the only spell in this wand whose secret flag is read from config.
            domainComp.isSecret = Cfg.DagonDomainSecret.Value;
            SpellDataStore.Set(typeof(DagonDomainSpell), domain);

            // 5) Riptide - faster, tireless movement and scout fish.
            var riptideComp = tpl.AddComponent<DagonRiptideSpell>();
            SpellData riptide = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_LEGS", "SPELL_BAS_VENTO") ?? recipe, "Riptide", KeyRiptide,
                Cfg.RiptideCharges.Value, Cfg.RiptideRecharge.Value, 1f));
            riptideComp.spellData = riptide;
            SpellDataStore.Set(typeof(DagonRiptideSpell), riptide);

            // The list places riptide before domain, unlike the order in which the components were
            // created.
            voice.spells = new Spell[] { torrentComp, swarmComp, sharkComp, riptideComp, domainComp };
            return true;
        }
    }
}
