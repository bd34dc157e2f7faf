/*
 * Swaps some wand entries in dungeon loot for configured custom wands, on the server only. When
 * the server starts, every RandomEntitySpawner already in the scene is recorded as a hub spawner
 * and left untouched. Each later SpawnObject call sends its entry through MapLoot.Maybe, which may
 * return a copy aimed at a randomly picked custom wand template. Loot lists holding wands are
 * logged once each, and any exception turns the swap off for the rest of the session.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using UnityEngine;
using Mirror;
using YAPYAP;
using TMPro;
using BepInEx.Logging;

namespace JujutsuWand
{
    internal static class MapLoot
    {
        /// <summary>
        /// Spawners present when the server starts; Maybe returns their entries unchanged.
        /// </summary>
        private static readonly HashSet<RandomEntitySpawner> hub = new HashSet<RandomEntitySpawner>();
        /// <summary>
        /// Keyed by the spawn table when there is one, else by the spawner's own list, so spawners
        /// sharing a table log it once.
        /// </summary>
        private static readonly HashSet<object> reportedLists = new HashSet<object>();
        /// <summary>
        /// Config text behind the cached wand list; Listed compares against it to decide whether to
        /// reparse.
        /// </summary>
        private static string listText;
        private static readonly List<CustomWand> listed = new List<CustomWand>();
        /// <summary>
        /// Set by the first exception in Maybe and never cleared here, so all later calls pass
        /// entries through.
        /// </summary>
        private static bool failed;

        public static void NoteHub()
        {
            hub.Clear();
            reportedLists.Clear();
            try
            {
                foreach (var found in UnityEngine.Object.FindObjectsByType<RandomEntitySpawner>(
                    FindObjectsInactive.Include, FindObjectsSortMode.None))
                    if (found != null) hub.Add(found);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Map loot: couldn't list the hub's loot spots (" + e.Message + ")."); }
        }

        private static List<CustomWand> Listed()
        {
            var text = Cfg.LootWands.Value ?? string.Empty;
            // A null setting counts as empty; duplicate and null names from the parse are dropped.
            if (text != listText)
            {
                listText = text;
                listed.Clear();
                foreach (var wand in WandNames.Parse(text, "MapLoot Wands")) if (wand != null && !listed.Contains(wand)) listed.Add(wand);
            }
            return listed;
        }

        private static bool IsCustom(GameObject prefab)
        {
            foreach (var wand in Registry.Wands) if (wand.Template == prefab) return true;
            return false;
        }

        public static RandomEntitySpawner.SpawnEntity Maybe(RandomEntitySpawner spawner, RandomEntitySpawner.SpawnEntity entity)
        {
            // Clients and incomplete entries pass straight through.
            if (failed || !NetworkServer.active || entity == null || entity.prefab == null || spawner == null) return entity;
            try
            {
                if (!Cfg.LootEnabled.Value || hub.Contains(spawner)) return entity;
                Report(spawner);
                // Only wand props are replaced, and not one that is already a custom template.
                if (entity.prefab.GetComponent<NetworkPuppetWandProp>() == null || IsCustom(entity.prefab)) return entity;

                var wands = new List<CustomWand>();
                foreach (var wand in Listed())
                    if (!wand.Failed && wand.Template != null) wands.Add(wand);
                // A chance of 0.25 swaps about a quarter of wand drops; 1.5 clamps to 1.
                if (wands.Count == 0 || UnityEngine.Random.value >= Mathf.Clamp01(Cfg.LootChance.Value))
                {
                    Plugin.Log.LogInfo("Map loot: the game's " + entity.prefab.name + " turns up in the dungeon (" + spawner.name + ").");
                    return entity;
                }
                // The integer Range excludes its upper bound, so the index stays below Count.
                var picked = wands[UnityEngine.Random.Range(0, wands.Count)];
                Plugin.Log.LogInfo("Map loot: " + picked.DisplayName + " turns up in the dungeon instead of the game's " + entity.prefab.name + " (" + spawner.name + ").");
                // Builds a new entry keeping the original chance and offsets, so the spawner's
                // shared table is not altered.
                return new RandomEntitySpawner.SpawnEntity { prefab = picked.Template, chance = entity.chance, posOffset = entity.posOffset, rotOffset = entity.rotOffset };
            }
            catch (Exception e)
            {
                failed = true;
                Plugin.Log.LogWarning("Map loot: turned off for this session (" + e.Message + ").");
                return entity;
            }
        }

        private static void Report(RandomEntitySpawner spawner)
        {
            var list = spawner.spawnTable != null ? spawner.spawnTable.Entities : spawner.spawnEntities;
            object key = spawner.spawnTable != null ? (object)spawner.spawnTable : list;
            if (list == null || key == null || reportedLists.Contains(key)) return;
            reportedLists.Add(key);
            var has = false;
            var text = new StringBuilder();
            foreach (var entry in list)
            {
                if (entry == null || entry.prefab == null) continue;
                if (entry.prefab.GetComponent<NetworkPuppetWandProp>() != null) has = true;
                // A chance of 0.333 prints as 0.33, giving text like "Wand 0.33, Torch 1".
                text.Append(text.Length == 0 ? "" : ", ").Append(entry.prefab.name).Append(' ').Append(entry.chance.ToString("0.##"));
            }
            if (has) Plugin.Log.LogInfo("Map loot: a dungeon loot list with wands (" + (spawner.spawnTable != null ? spawner.spawnTable.name : spawner.name) + "): " + text + ".");
        }
    }

    [HarmonyPatch(typeof(GameManager), "OnStartServer")]
    internal static class MapLootHubPatch
    {
        /// <summary>
        /// Runs before the game's OnStartServer, so hub spawners are known before dungeon spawns
        /// begin.
        /// </summary>
        private static void Prefix() { MapLoot.NoteHub(); }
    }

    [HarmonyPatch(typeof(RandomEntitySpawner), "SpawnObject")]
    internal static class MapLootSpawnPatch
    {
        private static void Prefix(RandomEntitySpawner __instance, ref RandomEntitySpawner.SpawnEntity spawnEntity)
        {
            // The ref parameter lets the returned entry replace the one the original method
            // spawns.
            spawnEntity = MapLoot.Maybe(__instance, spawnEntity);
        }
    }
}
