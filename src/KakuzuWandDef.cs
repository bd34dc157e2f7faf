/*
 * Builds a five-spell wand. While doing so, it resolves a shared wind sound, fire sound and wind
 * effect from donor spells into static fields that the spell classes read. Setup first finds
 * fallback SpellData and returns false if there is none. It then reads the optional wind and fire
 * donors. For each spell it adds a component, clones donor data with config charges and recharge,
 * clears the loop sound, swaps in replacement sounds where available, and registers the data under
 * the spell's type. At the end the voice spell's list is replaced by the five components.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // =========================================================================
    // KAKUZU WAND — earth grudge threads · earth spear hardening · mask beasts ·
    // greed · heart steal.
    // =========================================================================
    internal sealed class KakuzuWandDef : CustomWand
    {
        public const string KeyThreads = "KAKUZU_EARTH_GRUDGE_THREADS";
        public const string KeySpear   = "KAKUZU_EARTH_SPEAR";
        public const string KeyBeasts  = "KAKUZU_MASK_BEASTS";
        public const string KeyGreed   = "KAKUZU_GREED";
        public const string KeyHeart   = "KAKUZU_HEART_STEAL";

        // sounds/prefabs resolved once from donor spells (shared by the spell classes)
        public static FMODUnity.EventReference WindSound;   // mask wind gag
        /// <summary>
        /// These statics are written only inside Setup. Each keeps its previous value, the type
        /// default before any Setup, when its donor spell is not found. A later Setup that does
        /// find the donor overwrites it.
        /// </summary>
        public static FMODUnity.EventReference FireSound;   // mask fire burst
        public static GameObject WindVfx;                    // tiny effect for the wind gag

        public override string Id => "KakuzuWand";
        public override string NameKey => "KAKUZU_WAND_NAME";
        public override string DisplayName => Cfg.KakuzuWandName.Value;
        public override Color Tint => new Color(0.46f, 0.5f, 0.34f, 1f);
        protected override Type KeepSpellType => null;                  // built entirely in Setup
        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyThreads, Cfg.KakuzuThreadsPhrase.Value },
            { KeySpear,   Cfg.KakuzuSpearPhrase.Value },
            { KeyBeasts,  Cfg.KakuzuBeastsPhrase.Value },
            { KeyGreed,   Cfg.KakuzuGreedPhrase.Value },
            { KeyHeart,   Cfg.KakuzuHeartPhrase.Value },
        };
        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyThreads, "Black threads shoot out of your body, grab what you aim at and yank it to you, tearing into it." },
            { KeySpear,   "Your skin hardens into dark stone: for a while you take only a quarter of the damage." },
            { KeyBeasts,  "Two masked beasts of black thread burst out of your back and blast everything nearby with fire and wind." },
            { KeyGreed,   "Copies of what you aim at appear. Monster copies fight each other." },
            { KeyHeart,   "Threads seize a monster next to you and tear out its heart: it dies, and you heal." },
        };

        protected override GameObject PickBase(Catalog catalog)
        {
            // Returns the first listed prefab that exists and carries a VoiceSpell on its
            // NetworkPuppetWandProp, falling back to a catalog wand with a PushSpell.
            string[] names = { "PropWandOfGrotesque", "PropWandOfDestruction", "PropWandOfElements", "PropWandOfBasics" };
            foreach (string n in names)
            {
                GameObject p = catalog.PrefabNamed(n);
                if (p == null) continue;
                var npwp = p.GetComponent<NetworkPuppetWandProp>();
                if (npwp != null && npwp.Spell is VoiceSpell) return p;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        /// <summary>
        /// Returns false after logging when no fallback data exists. Otherwise it always builds all
        /// five spells and returns true.
        /// </summary>
        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Effect donors: telekinetic blast impact for threads/greed/heart, vento for the
            // mask wind sound and effect, a fire spell for the fire burst.
            SpellData fb = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (fb == null) { Plugin.Log.LogError("Kakuzu Wand: couldn't find any of the game's spells to base it on."); return false; }
            // Falls back to fb, so it is never null here. Its impactEvent is read below without a
            // null check, only an emptiness check.
            SpellData doneMover = c.Data("SPELL_TEL_TELE_BLAST") ?? fb;
            // The wind donor is optional. When neither vento spell is found, WindSound and WindVfx
            // are left untouched.
            SpellData vento = c.Data("SPELL_BAS_VENTO", "SPELL_BAS_TEMPEST");
            if (vento != null)
            {
                // Prefers the cast sound and uses the impact sound only when the cast event is
                // empty. For example, a donor with no cast event but an impact event yields that
                // impact event.
                WindSound = vento.castEvent.IsNull ? vento.impactEvent : vento.castEvent;
                // Prefers the impact effect and falls back to the cast effect. If the donor has
                // neither, WindVfx becomes null.
                WindVfx = vento.impactVFXPrefab != null ? vento.impactVFXPrefab : vento.castVFXPrefab;
            }
            SpellData fire = c.Data("SPELL_FIR_BALLS", "SPELL_FIR_TONGUE", "SPELL_FIR_MINE");
            // Same rule as the wind sound: the cast event first, the impact event only when the
            // cast event is empty.
            if (fire != null) FireSound = fire.castEvent.IsNull ? fire.impactEvent : fire.castEvent;

            // Earth Grudge Threads - grab the thing under the crosshair and pull it at you.
            var threads = tpl.AddComponent<KakuzuThreadsSpell>();
            SpellData tData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST") ?? fb, "Earth Grudge Threads", KeyThreads,
                                     Cfg.KakuzuThreadsCharges.Value, Cfg.KakuzuThreadsRecharge.Value, 1f));
            // Each Kakuzu spell's cloned data has its loop sound reset to default, so none of them
            // keeps the donor's looping event.
            tData.loopEvent = default;
            // Replaced only when the donor's impact event is set. Otherwise the cloned donor's own
            // impact sound stays.
            if (!doneMover.impactEvent.IsNull) tData.impactEvent = doneMover.impactEvent;
            threads.spellData = tData;
            SpellDataStore.Set(typeof(KakuzuThreadsSpell), tData);

            // Earth Spear - stone skin buff.
            var spear = tpl.AddComponent<KakuzuSpearSpell>();
            SpellData spData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_LOCK") ?? fb, "Earth Spear", KeySpear,
                                     Cfg.KakuzuSpearCharges.Value, Cfg.KakuzuSpearRecharge.Value, 1f));
            spData.loopEvent = default;
            spear.spellData = spData;
            SpellDataStore.Set(typeof(KakuzuSpearSpell), spData);

            // Mask Beasts - two masked beasts that blast everything nearby.
            var beasts = tpl.AddComponent<KakuzuBeastsSpell>();
            SpellData bData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_ILU_POOF", "SPELL_ILL_DECOY", "SPELL_FIR_BALLS") ?? fb, "Mask Beasts", KeyBeasts,
                                     Cfg.KakuzuBeastsCharges.Value, Cfg.KakuzuBeastsRecharge.Value, 1f));
            bData.loopEvent = default;
            // Uses the shared explosion sound only when it is set. Otherwise the impact sound
            // comes from whichever donor was cloned.
            if (!GameParts.ExplosionSfx.IsNull) bData.impactEvent = GameParts.ExplosionSfx;
            beasts.spellData = bData;
            SpellDataStore.Set(typeof(KakuzuBeastsSpell), bData);

            // Greed - copies of what you aim at; monster copies fight each other.
            var greed = tpl.AddComponent<KakuzuGreedSpell>();
            // Greed's default is itself a lookup that ends at fb. The value passed to Clone below
            // therefore cannot be null.
            SpellData gDefault = c.Data("SPELL_ILU_SHRINK", "SPELL_GRS_FISH_YUK") ?? fb;
            SpellData gData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_ILU_ECHO_ME", "SPELL_ILU_POOF") ?? gDefault, "Greed", KeyGreed,
                                     Cfg.KakuzuGreedCharges.Value, Cfg.KakuzuGreedRecharge.Value, 1f));
            gData.loopEvent = default;
            if (!doneMover.impactEvent.IsNull) gData.impactEvent = doneMover.impactEvent;
            greed.spellData = gData;
            SpellDataStore.Set(typeof(KakuzuGreedSpell), gData);

            // Heart Steal - seize a nearby monster and tear its heart out (heals you).
            var heart = tpl.AddComponent<KakuzuHeartSpell>();
            SpellData hData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ARC_GRAB_ANA") ?? fb, "Heart Steal", KeyHeart,
                                     Cfg.KakuzuHeartCharges.Value, Cfg.KakuzuHeartRecharge.Value, 1f));
            hData.loopEvent = default;
            // The heal sound goes into customEvent, while the impact event is swapped separately
            // just below.
            if (!GameParts.HealSfx.IsNull) hData.customEvent = GameParts.HealSfx;
            if (!doneMover.impactEvent.IsNull) hData.impactEvent = doneMover.impactEvent;
            heart.spellData = hData;
            // Whether Heart Steal is secret is read from config and set on the component, not on
            // the cloned data.
            heart.isSecret = Cfg.KakuzuHeartSecret.Value;
            SpellDataStore.Set(typeof(KakuzuHeartSpell), hData);

            // The base wand's voice spells are replaced by these five components in this order.
            voice.spells = new Spell[] { threads, spear, beasts, greed, heart };
            return true;
        }
    }
}
