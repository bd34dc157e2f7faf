using System;
using System.Text;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Puts custom wands into the dungeon's loot. When a loot spot is about to
    /// spawn one of the game's wands, the server may spawn one of the configured
    /// custom wands in its place, at the configured chance. Spots that were
    /// already in the scene when the server started keep their own loot.
    ///
    /// Off by default.
    /// </summary>
    internal static class MapLoot
    {
        // The spawners already in the scene when the server starts; these keep
        // their own loot.
        private static readonly HashSet<RandomEntitySpawner> hub = new HashSet<RandomEntitySpawner>();

        // So each loot list is reported once per run.
        private static readonly HashSet<object> reportedLists = new HashSet<object>();

        /// <summary>
        /// The distinct custom wands named in the config, rebuilt only when the config text
        /// changes; duplicates and unknown names are dropped.
        /// </summary>
        private static readonly List<CustomWand> listed = new List<CustomWand>();

        /// <summary>
        /// The config text that listed was built from; a null setting counts as empty.
        /// </summary>
        private static string listText;
        /// <summary>
        /// Set by the first exception in Maybe; from then on every spawn keeps its own entry until
        /// the process restarts, as nothing resets it.
        /// </summary>
        private static bool failed;

        /// <summary>
        /// Runs just before the server starts: notes the spawners that are already
        /// in the scene and forgets which loot lists were reported.
        /// </summary>
        public static void NoteHub()
        {
            hub.Clear();
            reportedLists.Clear();
            try
            {
                foreach (YAPYAP.RandomEntitySpawner spawner in UnityEngine.Object.FindObjectsByType<YAPYAP.RandomEntitySpawner>(
                        FindObjectsInactive.Include, FindObjectsSortMode.None))
                    if (spawner != null) hub.Add(spawner);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Map loot: couldn't list the hub's loot spots (" + e.Message + ")."); }
        }

        private static List<CustomWand> Listed()
        {
            // Re-parsed on every change of the text, so editing the setting mid-session takes
            // effect on the next spawn.
            string text = Cfg.LootWands.Value ?? string.Empty;
            if (text != listText)
            {
                listText = text;
                listed.Clear();
                foreach (CustomWand wand in WandNames.Parse(text, "MapLoot Wands"))
                    if (wand != null && !listed.Contains(wand)) listed.Add(wand);
            }
            return listed;
        }

        /// <summary>
        /// True when the prefab is one of the registered custom wands, so a custom wand is never
        /// swapped for another.
        /// </summary>
        private static bool IsCustom(GameObject prefab)
        {
            foreach (CustomWand wand in Registry.Wands)
                if (wand.Template == prefab) return true;
            return false;
        }

        /// <summary>Server only (it bails otherwise): returns the entry the chest/pedestal should spawn this time.</summary>
        public static RandomEntitySpawner.SpawnEntity Maybe(RandomEntitySpawner spawner,
            RandomEntitySpawner.SpawnEntity entity)
        {
            // Clients and bad input get the entry back unchanged; the swap only happens where the
            // spawn is authoritative.
            if (failed || !NetworkServer.active || entity == null
                || entity.prefab == null || spawner == null) return entity;
            try
            {
                // The report runs before the wand check so that lists are logged even when the
                // entry itself isn't a wand.
                if (!Cfg.LootEnabled.Value || hub.Contains(spawner)) return entity;
                Report(spawner);
                // Only an entry that would spawn one of the game's own wands gets
                // a custom one in its place.
                if (entity.prefab.GetComponent<NetworkPuppetWandProp>() == null
                    || IsCustom(entity.prefab)) return entity;

                // Wands whose setup failed or that have no prefab are skipped, so the random pick
                // below never lands on one that can't spawn.
                List<CustomWand> included = new List<CustomWand>();
                foreach (CustomWand wand in Listed())
                    if (!wand.Failed && wand.Template != null) included.Add(wand);
                // Random.value is in [0, 1], so a chance of 0 never swaps and a chance of 1 swaps
                // except when value is exactly 1; out-of-range settings are clamped first.
                if (included.Count == 0
                    || UnityEngine.Random.value >= Mathf.Clamp01(Cfg.LootChance.Value))
                {
                    Plugin.Log.LogInfo("Map loot: the game's " + entity.prefab.name
                        + " turns up in the dungeon (" + spawner.name + ").");
                    return entity;
                }

                CustomWand wand2 = included[UnityEngine.Random.Range(0, included.Count)];
                Plugin.Log.LogInfo("Map loot: " + wand2.DisplayName
                    + " turns up in the dungeon instead of the game's " + entity.prefab.name
                    + " (" + spawner.name + ").");
                // A fresh entry keeps the original's chance and offsets, so only the prefab
                // changes and the shared loot table is never edited.
                return new RandomEntitySpawner.SpawnEntity
                {
                    prefab = wand2.Template,
                    chance = entity.chance,
                    posOffset = entity.posOffset,
                    rotOffset = entity.rotOffset,
                };
            }
            catch (Exception e)
            {
                failed = true;
                Plugin.Log.LogWarning("Map loot: turned off for this session (" + e.Message + ").");
                return entity;
            }
        }

        /// <summary>
        /// Logs a spawner's loot list, once, if it holds any wands: each entry's
        /// prefab name and chance.
        /// </summary>
        private static void Report(RandomEntitySpawner spawner)
        {
            RandomEntitySpawner.SpawnEntity[] entities =
                spawner.spawnTable != null ? spawner.spawnTable.Entities : spawner.spawnEntities;
            // The key for "already reported": the shared table asset when there is one, else the
            // spawner's own array, so spawners sharing a table log it once.
            object list = spawner.spawnTable != null ? (object)spawner.spawnTable : spawner.spawnEntities;
            if (entities == null || list == null || reportedLists.Contains(list)) return;
            reportedLists.Add(list);
            bool hasWand = false;
            StringBuilder sb = new StringBuilder();
            foreach (RandomEntitySpawner.SpawnEntity e in entities)
            {
                if (e == null || e.prefab == null) continue;
                if (e.prefab.GetComponent<NetworkPuppetWandProp>() != null) hasWand = true;
                // Chance is printed to two decimals, e.g. 0.125 becomes 0.13.
                sb.Append(sb.Length == 0 ? "" : ", ").Append(e.prefab.name).Append(' ')
                    .Append(e.chance.ToString("0.##"));
            }
            if (hasWand)
                Plugin.Log.LogInfo(string.Format("Map loot: a dungeon loot list with wands ({0}): {1}.",
                    spawner.spawnTable != null ? spawner.spawnTable.name : spawner.name, sb));
        }
    }

    // Before the server picks what each scene object wakes as.
    [HarmonyPatch(typeof(GameManager), "OnStartServer")]
    internal static class MapLootHubPatch
    {
        /// <summary>
        /// Must run before the scene's spawners roll their loot, or hub spots would be treated as
        /// dungeon spots.
        /// </summary>
        private static void Prefix() => MapLoot.NoteHub();
    }

    // Runs on every peer; MapLoot.Maybe itself is server-only.
    [HarmonyPatch(typeof(RandomEntitySpawner), "SpawnObject")]
    internal static class MapLootSpawnPatch
    {
        private static void Prefix(RandomEntitySpawner __instance, ref RandomEntitySpawner.SpawnEntity spawnEntity)
        {
            spawnEntity = MapLoot.Maybe(__instance, spawnEntity);
        }
    }
}
