/*
 * Defines a four-spell voice wand whose Setup adds each spell component by hand instead of through
 * a shared kit. For each spell it clones a game spell's data under a new label and key, with
 * configured charges and recharge, and strips its visuals. It then stores that data on the
 * component and registers it in SpellDataStore under the spell's type. PickBase returns the first
 * listed prefab whose networked wand prop holds a VoiceSpell, else a wand with a PushSpell. Setup
 * also fills the shared water-stream sound slot if it is still empty.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Primary 12: Tobirama Senju — water jutsu (Naruto).</summary>
    internal sealed class TobiramaWandDef : CustomWand
    {
        /// <summary>
        /// Each key ties a spell's phrase, description and cloned spell data together; Phrases and
        /// SpellAbout add the keys with Dictionary.Add, which throws on duplicates.
        /// </summary>
        public const string KeyDragon = "TOBIRAMA_WATER_DRAGON";
        public const string KeyWall = "TOBIRAMA_WATER_WALL";
        public const string KeySlash = "TOBIRAMA_THUNDER_GOD_SLASH";
        public const string KeyShockwave = "TOBIRAMA_WATER_SHOCKWAVE";

        public override string Id { get { return "TobiramaWand"; } }
        public override string NameKey { get { return "TOBIRAMA_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.TobiramaWandName.Value; } }
        public override Color Tint { get { return new Color(0.62f, 0.8f, 0.98f, 1f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var phrases = new Dictionary<string, string>();
            phrases.Add(KeyDragon, Cfg.TobiramaDragonPhrase.Value);
            phrases.Add(KeyWall, Cfg.TobiramaWallPhrase.Value);
            phrases.Add(KeySlash, Cfg.TobiramaSlashPhrase.Value);
            phrases.Add(KeyShockwave, Cfg.TobiramaShockwavePhrase.Value);
            return phrases;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var about = new Dictionary<string, string>();
            about.Add(KeyDragon, "A dragon made of water rises beside you and blasts what you aim at with a jet of water.");
            about.Add(KeyWall, "A column of water shoots up under you and carries you wherever you fly.");
            about.Add(KeySlash, "Teleport behind the nearest monster in a flash and cut it down.");
            about.Add(KeyShockwave, "A huge wave surges out all around you, flooding the room and sweeping everything away.");
            return about;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Prefer a base whose spell is a VoiceSpell; else fall back to the wand with the push spell.
            string[] order = { "PropWandOfElements", "PropWandOfTelekinesis", "PropWandOfBasics" };
            // Example: if the first prefab is missing and the second one's prop holds a non-voice
            // spell, the loop goes on to the third; only if no prefab qualifies does it fall back
            // to the push-spell wand.
            foreach (string name in order)
            {
                GameObject pf = catalog.PrefabNamed(name);
                if (pf == null) continue;
                NetworkPuppetWandProp net = pf.GetComponent<NetworkPuppetWandProp>();
                if (net != null && net.Spell is VoiceSpell) return pf;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            var fb = c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS" });
            if (fb == null) { Plugin.Log.LogError("Tobirama Wand: couldn't find any of the game's spells to base it on."); return false; }
            // aoeBase may be null; every later use checks it and its impactEvent before copying
            // anything.
            var aoeBase = c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" }); // projectiles whose booms are borrowed below

            // Make sure the mod has water-stream sounds to borrow.
            if (DagonSounds.Stream == null)
            {
                // The null check above means this runs only while the shared slot is empty, so
                // later builds reuse the first clone; if neither spell is found, the slot stays
                // null.
                var wind = c.Data(new string[] { "SPELL_GRS_PISS_YUK", "SPELL_GRS_PISS_YUK_2" });
                if (wind != null) DagonSounds.Stream = SpellDataStore.Clone(wind, "Water Torrent sounds", "MOD_DAGON_STREAM", 1, 1f, 0f);
            }

            var dragon = tpl.AddComponent<TobiramaWaterDragonSpell>();
            // The ?? falls back to fb when none of the listed ids resolves, so every spell still
            // gets data to clone.
            var dd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" }) ?? fb, "Water Dragon Bullet", KeyDragon, Cfg.TobiramaDragonCharges.Value, Cfg.TobiramaDragonRecharge.Value, 1f));
            // The same data object goes on the component and into SpellDataStore under the spell's
            // type; change both together.
            dragon.spellData = dd; SpellDataStore.Set(typeof(TobiramaWaterDragonSpell), dd);

            var wall = tpl.AddComponent<TobiramaWaterWallSpell>();
            var wd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(new string[] { "SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG" }) ?? fb, "Water Formation Wall", KeyWall, Cfg.TobiramaWallCharges.Value, Cfg.TobiramaWallRecharge.Value, 1f));
            wall.spellData = wd; SpellDataStore.Set(typeof(TobiramaWaterWallSpell), wd);

            var slash = tpl.AddComponent<TobiramaThunderSlashSpell>();
            var sd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(new string[] { "SPELL_ARC_BLINK" }) ?? fb, "Thunder God Slash", KeySlash, Cfg.TobiramaSlashCharges.Value, Cfg.TobiramaSlashRecharge.Value, 1f));
            // IsNull skips an empty FMOD event reference, in which case the blink data keeps its
            // own impact event.
            if (aoeBase != null && !aoeBase.impactEvent.IsNull) sd.impactEvent = aoeBase.impactEvent;   // blast at the destination
            slash.spellData = sd; SpellDataStore.Set(typeof(TobiramaThunderSlashSpell), sd);

            var shock = tpl.AddComponent<TobiramaShockwaveSpell>();
            var shd = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(new string[] { "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO" }) ?? fb, "Water Shockwave", KeyShockwave, Cfg.TobiramaShockwaveCharges.Value, Cfg.TobiramaShockwaveRecharge.Value, 1f));
            if (aoeBase != null && !aoeBase.impactEvent.IsNull) shd.impactEvent = aoeBase.impactEvent;  // splash at the player
            shock.spellData = shd; SpellDataStore.Set(typeof(TobiramaShockwaveSpell), shd);

            // The order of this array sets the order in which the voice spell holds the four
            // spells.
            voice.spells = new Spell[] { dragon, wall, slash, shock };
            return true;
        }
    }
}
