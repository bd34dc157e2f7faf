using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    //  ____                  _ ____        _
    // / ___| _ __   ___  ___| | _____ _ _| _ \  __ _| |_ __ _
    // \___ \| '_ \ / _ \/ _ | |/ / _ \ '__| | | |/ _` | __/ _` |
    //  ___) | |_) |  __/  __|   <  __/ |  | |_| | (_| | || (_| |
    // |____/| .__/ \___|\___|_|\_\___|_|  |____/ \__,_|\__\__,_|
    //       |_|
    // Instead of rewriting the game's own SpellDatas, they are cloned with new rules.

    /// <summary>A wand's SpellData, keyed by the spell type that uses it.</summary>
    internal static class SpellDataStore
    {
        private static readonly Dictionary<Type, SpellData> Data = new Dictionary<Type, SpellData>();
        /// <summary>
        /// One SpellData per spell type; setting a type again replaces the previous data.
        /// </summary>
        public static void Set(Type type, SpellData data)
        {
            Data[type] = data;
        }

        public static SpellData Get(Spell spell)
        {
            SpellData d;
            // Null spells and unregistered types both give null.
            return (spell != null && Data.TryGetValue(spell.GetType(), out d)) ? d : null;
        }

        /// <summary>Clone a game SpellData with rules of your choice instead of editing the original asset.</summary>
        public static SpellData Clone(SpellData src, string name, string key,
            int charges, float recharge, float cooldown = 1f)
        {
            // Instantiate copies the asset, so the game's own SpellData is never edited.
            SpellData d = UnityEngine.Object.Instantiate(src);
            d.name = "MOD_" + key;
            d.hideFlags = HideFlags.HideAndDontSave;
            d.spellName = name;
            d.voiceCommandKey = key;
            // At least one charge, one charge per cast, none per second held: charges 0 still
            // allows one cast.
            d.charges = Mathf.Max(1, charges);
            d.chargePerCast = 1;
            d.chargeCostPerSecondCast = 0;
            // Regenerates one charge per interval, no sooner than every 0.05 s and with no delay
            // after a cast.
            d.chargeRegenInterval = Mathf.Max(0.05f, recharge);
            d.chargesRegenPerInterval = 1;
            d.chargeRegenDelay = 0f;
            d.cooldown = Mathf.Max(0f, cooldown);
            return d;
        }

        /// <summary>Drops every visual prefab and the casting loop animation, so casting plays nothing.</summary>
        public static SpellData StripVisuals(SpellData d)
        {
            d.objectToSpawnPrefab = null;
            d.castVFXPrefab = null;
            d.spawnVFXPrefab = null;
            d.impactVFXPrefab = null;
            d.endVFXPrefab = null;
            d.castingLoopAnimationType = CastingLoopAnimationType.None;
            return d;
        }
    }
}
