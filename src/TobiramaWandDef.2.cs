/*
 * Defines the light-blue Tobirama wand, with four water and teleport casts built on a voice-spell
 * wand prefab. Setup first checks for any of four game spells, which gates the build and serves as
 * the fallback clone source. It then fills the shared DagonSounds.Stream once if it is still
 * empty. Each cast gets cloned, visual-stripped data registered in SpellDataStore by component
 * type. Thunder God Slash and Water Shockwave also take an optional impact event. The voice spell
 * receives the four components in the order Dragon, Wall, Slash, Shockwave.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

namespace JujutsuWand
{
    // 1. Water Dragon Bullet - a water dragon rises beside you and blasts what you aim at with a jet of water.
    // 2. Water Wall         - a column of water under you that carries you wherever you fly.
    // 3. Thunder God Slash  - teleport behind the nearest monster and cut it down.
    // 4. Water Shockwave    - a huge wave sweeps away everything around you and floods the room.

    internal sealed class TobiramaWandDef : CustomWand
    {
        // Each cast uses its own name.
        public const string KeyDragon = "TOBIRAMA_WATER_DRAGON";
        public const string KeyWall = "TOBIRAMA_WATER_WALL";
        public const string KeySlash = "TOBIRAMA_THUNDER_GOD_SLASH";
        /// <summary>
        /// Each key is used as the dictionary key in Phrases and SpellAbout and as the key passed
        /// to Clone, so all three uses must match.
        /// </summary>
        public const string KeyShockwave = "TOBIRAMA_WATER_SHOCKWAVE";

        public override string Id { get { return "TobiramaWand"; } }
        public override string NameKey { get { return "TOBIRAMA_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.TobiramaWandName.Value; } }
        public override Color Tint { get { return new Color(0.62f, 0.8f, 0.98f, 1f); } }

        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyDragon, Cfg.TobiramaDragonPhrase.Value);
            d.Add(KeyWall, Cfg.TobiramaWallPhrase.Value);
            d.Add(KeySlash, Cfg.TobiramaSlashPhrase.Value);
            d.Add(KeyShockwave, Cfg.TobiramaShockwavePhrase.Value);
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyDragon, "A dragon made of water rises beside you and blasts what you aim at with a jet of water.");
            d.Add(KeyWall, "A column of water shoots up under you and carries you wherever you fly.");
            d.Add(KeySlash, "Teleport behind the nearest monster in a flash and cut it down.");
            d.Add(KeyShockwave, "A huge wave surges out all around you, flooding the room and sweeping everything away.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Voice-spell wands only, falling back to any wand with the push spell.
            string[] names = { "PropWandOfElements", "PropWandOfTelekinesis", "PropWandOfBasics" };
            foreach (string n in names)
            {
                GameObject go = catalog.PrefabNamed(n);
                if (go == null) continue;
                YAPYAP.NetworkPuppetWandProp p = go.GetComponent<YAPYAP.NetworkPuppetWandProp>();
                if (p != null && p.Spell is YAPYAP.VoiceSpell) return go;
            }
            return catalog.WandWith<YAPYAP.PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // If none of these four ids resolves, no component is added and Setup reports failure;
            // otherwise boomData backs every ?? below.
            YAPYAP.SpellData boomData = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (boomData == null) { Plugin.Log.LogError("Tobirama Wand: couldn't find any of the game's spells to base it on."); return false; }
            // plainData has no fallback and may be null, so both places that read its impact event
            // check it first.
            YAPYAP.SpellData plainData = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            // The water stream sounds, shared with the other water spells.
            if (DagonSounds.Stream == null)
            {
                YAPYAP.SpellData torrent = c.Data("SPELL_GRS_PISS_YUK", "SPELL_GRS_PISS_YUK_2");
                // Unlike the cast data below, this clone is not passed through StripVisuals before
                // it is stored on the shared static.
                if (torrent != null) DagonSounds.Stream = SpellDataStore.Clone(torrent, "Water Torrent sounds", "MOD_DAGON_STREAM", 1, 1f, 0f);
            }

            TobiramaWaterDragonSpell dragon = tpl.AddComponent<TobiramaWaterDragonSpell>();
            YAPYAP.SpellData drSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? boomData,
                    "Water Dragon Bullet", KeyDragon, Cfg.TobiramaDragonCharges.Value, Cfg.TobiramaDragonRecharge.Value, 1f));
            dragon.spellData = drSd;
            SpellDataStore.Set(typeof(TobiramaWaterDragonSpell), drSd);

            TobiramaWaterWallSpell wall = tpl.AddComponent<TobiramaWaterWallSpell>();
            YAPYAP.SpellData wwSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG") ?? boomData,
                    "Water Formation Wall", KeyWall, Cfg.TobiramaWallCharges.Value, Cfg.TobiramaWallRecharge.Value, 1f));
            wall.spellData = wwSd;
            SpellDataStore.Set(typeof(TobiramaWaterWallSpell), wwSd);

            TobiramaThunderSlashSpell slash = tpl.AddComponent<TobiramaThunderSlashSpell>();
            YAPYAP.SpellData tsSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_ARC_BLINK") ?? boomData,
                    "Thunder God Slash", KeySlash, Cfg.TobiramaSlashCharges.Value, Cfg.TobiramaSlashRecharge.Value, 1f));
            // Slash and Shockwave both take plainData's impact event when it exists and is set, so
            // the two share that event.
            if (plainData != null && !plainData.impactEvent.IsNull) tsSd.impactEvent = plainData.impactEvent;
            slash.spellData = tsSd;
            SpellDataStore.Set(typeof(TobiramaThunderSlashSpell), tsSd);

            TobiramaShockwaveSpell shockwave = tpl.AddComponent<TobiramaShockwaveSpell>();
            YAPYAP.SpellData swSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO") ?? boomData,
                    "Water Shockwave", KeyShockwave, Cfg.TobiramaShockwaveCharges.Value, Cfg.TobiramaShockwaveRecharge.Value, 1f));
            if (plainData != null && !plainData.impactEvent.IsNull) swSd.impactEvent = plainData.impactEvent;
            shockwave.spellData = swSd;
            SpellDataStore.Set(typeof(TobiramaShockwaveSpell), swSd);

            // The four components added above go to the voice spell in this order.
            voice.spells = new YAPYAP.Spell[] { dragon, wall, slash, shockwave };
            return true;
        }
    }
}
