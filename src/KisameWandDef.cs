/*
 * Builds a five-spell voice wand on an Elements or Basics wand prefab through the CustomWand
 * hooks. Setup needs one host SpellData from four candidate names and otherwise reports false.
 * Each spell then clones the first catalog spell found from its own list, falling back to host,
 * under its key with the configured charges and recharge. Every clone has its loop sound cleared
 * and takes fire's impact sound when one exists. Each is registered in SpellDataStore under its
 * component type before the five components replace the voice spell's array.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Kisame Hoshigaki's five jutsu: Shark Bomb, Samehada, Exploding Wave,
    // Water Prison and Shark Sneak
    internal sealed class KisameWandDef : CustomWand
    {
        /// <summary>
        /// Each key links a config phrase, a description and a SpellData clone; all five must
        /// differ, because each is a dictionary key.
        /// </summary>
        public const string KeySharkBomb = "KISAME_SHARK_BOMB";
        public const string KeySamehada = "KISAME_SAMEHADA";
        public const string KeyWave = "KISAME_EXPLODING_WAVE";
        public const string KeyPrison = "KISAME_WATER_PRISON";
        public const string KeySneak = "KISAME_SHARK_SNEAK";

        public override string Id { get { return "KisameWand"; } }
        public override string NameKey { get { return "KISAME_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.KisameWandName.Value; } }
        public override Color Tint { get { return new Color(0.34f, 0.50f, 0.66f, 1f); } }
        protected override Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Built anew on each call from the current config phrases.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeySharkBomb, Cfg.KisameSharkBombPhrase.Value },
                { KeySamehada, Cfg.KisameSamehadaPhrase.Value },
                { KeyWave, Cfg.KisameWavePhrase.Value },
                { KeyPrison, Cfg.KisamePrisonPhrase.Value },
                { KeySneak, Cfg.KisameSneakPhrase.Value }
            };
        }

        /// <summary>
        /// Keyed the same way as Phrases; the texts are fixed strings, not config values.
        /// </summary>
        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeySharkBomb, "A shark made of water flies at what you aim at and bursts on impact." },
                { KeySamehada, "A shark-skin sword for 30 seconds: left click to swing, and every hit heals you." },
                { KeyWave, "You spit out a gigantic flood that sweeps away everything in front of you." },
                { KeyPrison, "A dome of water traps the monster you aim at and slowly drowns it." },
                { KeySneak, "Hold sprint to sink into the floor and swim as a shark fin at triple speed." }
            };
        }

        // the first of these wands that carries a voice spell is the base
        protected override GameObject PickBase(Catalog catalog)
        {
            // Only two prefabs are tried. For example, if the Elements prefab lacks a
            // NetworkPuppetWandProp holding a VoiceSpell, Basics is checked next, and if that also
            // fails the push-spell wand is used.
            string[] names = { "PropWandOfElements", "PropWandOfBasics" };
            for (int i = 0; i < names.Length; i++)
            {
                GameObject candidate = catalog.PrefabNamed(names[i]);
                if (candidate == null)
                {
                    continue;
                }
                NetworkPuppetWandProp wand = candidate.GetComponent<NetworkPuppetWandProp>();
                if (wand != null && wand.Spell is VoiceSpell)
                {
                    return candidate;
                }
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // AEGIS is a fourth candidate after TELE_BLAST, VENTO and FIR_MINE, so Setup still
            // succeeds when only AEGIS exists.
            SpellData host = c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS" });
            if (host == null)
            {
                Plugin.Log.LogError("Kisame Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // fire has no fallback and may be null, so every impact-sound copy below checks it
            // first.
            SpellData fire = c.Data(new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });

            KisameSharkBombSpell shark = tpl.AddComponent<KisameSharkBombSpell>();
            // Shaped from GRAB_ANA, then TELE_BLAST, then host.
            SpellData sd = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new string[] { "SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST" }) ?? host,
                "Shark Bomb", KeySharkBomb, Cfg.KisameSharkBombCharges.Value,
                Cfg.KisameSharkBombRecharge.Value, 1f));
            // Only the loop sound is cleared here; the start and end sounds are not touched.
            sd.loopEvent = default(EventReference);
            // Replaces the impact sound only when fire exists and has one; otherwise the clone
            // keeps its own.
            if (fire != null && !fire.impactEvent.IsNull)
            {
                sd.impactEvent = fire.impactEvent;
            }
            shark.spellData = sd;
            SpellDataStore.Set(typeof(KisameSharkBombSpell), sd);

            KisameSamehadaSpell sword = tpl.AddComponent<KisameSamehadaSpell>();
            // Shaped from TEMPEST, then TELE_BLAST, then host.
            SpellData sw = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new string[] { "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST" }) ?? host,
                "Samehada", KeySamehada, Cfg.KisameSamehadaCharges.Value,
                Cfg.KisameSamehadaRecharge.Value, 1f));
            sw.loopEvent = default(EventReference);
            if (fire != null && !fire.impactEvent.IsNull)
            {
                sw.impactEvent = fire.impactEvent;
            }
            sword.spellData = sw;
            SpellDataStore.Set(typeof(KisameSamehadaSpell), sw);

            KisameExplodingWaveSpell wave = tpl.AddComponent<KisameExplodingWaveSpell>();
            // Same first choice as Samehada, but VENTO is the second candidate instead of
            // TELE_BLAST.
            SpellData wd = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new string[] { "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO" }) ?? host,
                "Exploding Wave", KeyWave, Cfg.KisameWaveCharges.Value,
                Cfg.KisameWaveRecharge.Value, 1f));
            wd.loopEvent = default(EventReference);
            if (fire != null && !fire.impactEvent.IsNull)
            {
                wd.impactEvent = fire.impactEvent;
            }
            wave.spellData = wd;
            SpellDataStore.Set(typeof(KisameExplodingWaveSpell), wd);

            KisameWaterPrisonSpell prison = tpl.AddComponent<KisameWaterPrisonSpell>();
            // Three candidates before host: TELE_LOCK, FISH_YUK and AEGIS.
            SpellData pd = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new string[] { "SPELL_TEL_TELE_LOCK", "SPELL_GRS_FISH_YUK", "SPELL_BLS_AEGIS" }) ?? host,
                "Water Prison", KeyPrison,
                Cfg.KisamePrisonCharges.Value, Cfg.KisamePrisonRecharge.Value, 1f));
            pd.loopEvent = default(EventReference);
            if (fire != null && !fire.impactEvent.IsNull)
            {
                pd.impactEvent = fire.impactEvent;
            }
            prison.spellData = pd;
            SpellDataStore.Set(typeof(KisameWaterPrisonSpell), pd);

            KisameSharkSneakSpell sneak = tpl.AddComponent<KisameSharkSneakSpell>();
            // Shaped from SCOUT, then UPDOG, then TELE_FLOAT, then host.
            SpellData nd = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new string[] { "SPELL_ILU_SCOUT", "SPELL_BAS_UPDOG", "SPELL_TEL_TELE_FLOAT" }) ?? host,
                "Shark Sneak", KeySneak, Cfg.KisameSneakCharges.Value,
                Cfg.KisameSneakRecharge.Value, 1f));
            nd.loopEvent = default(EventReference);
            if (fire != null && !fire.impactEvent.IsNull)
            {
                nd.impactEvent = fire.impactEvent;
            }
            sneak.spellData = nd;
            // The only spell on this wand whose isSecret is assigned, read from config when Setup
            // runs; the other four are not assigned one here.
            sneak.isSecret = Cfg.KisameSneakSecret.Value;
            SpellDataStore.Set(typeof(KisameSharkSneakSpell), nd);

            // The array follows creation order and replaces the voice spell's array rather than
            // adding to it.
            voice.spells = new Spell[] { shark, sword, wave, prison, sneak };
            return true;
        }
    }
}
