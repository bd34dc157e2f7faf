using System;
using HarmonyLib;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    // Once a wand branch of the beginner tree wakes up, make sure the tree is set up.
    [HarmonyPatch(typeof(Interactable), "Awake")]
    internal static class WandTreeAwakePatch
    {
        /// <summary>
        /// Runs after every Interactable wakes, so anything that isn't a wand branch has to be
        /// filtered out here.
        /// </summary>
        private static void Postfix(Interactable __instance)
        {
            // A type test rather than a cast, because most interactables aren't spawners and those
            // simply pass through.
            InteractableSpawnItem item = __instance as InteractableSpawnItem;
            if ((object)item != null && WandTree.IsWandBranch(item))
            {
                // Called from each branch's Awake, so Ensure can be reached more than once per
                // tree.
                WandTree.Ensure();
            }
        }
    }

    // Breaking a branch off the beginner tree spawns one of the custom wands instead of the usual prefab.
    [HarmonyPatch(typeof(InteractableSpawnItem), "SvOnInteract")]
    internal static class WandTreeBreakOffPatch
    {
        /// <summary>
        /// __state holds the prefab that was swapped out. It stays null whenever nothing is
        /// swapped, and the Finalizer uses that null to know there is nothing to restore.
        /// </summary>
        private static void Prefix(InteractableSpawnItem __instance, NetworkIdentity identity, out NetworkIdentity __state)
        {
            __state = null;
            try
            {
                // Only the active server swaps prefabs, and only for a live interaction on an
                // active wand branch. Clients and other spawners keep their normal behaviour.
                if (!NetworkServer.active || identity == null || !__instance.spawnerActive || !WandTree.IsWandBranch(__instance)) return;
                CustomWand wand = WandTree.WandFor(__instance);
                // With no wand, or a wand without a network identity, the original prefab spawns
                // unchanged.
                if (wand == null || wand.Identity == null) return;
                // The original prefab is saved before it is overwritten, so it can be put back
                // after this single spawn.
                __state = __instance.networkPrefab;
                __instance.networkPrefab = wand.Identity;
                Plugin.Log.LogInfo("Beginner tree: " + __instance.name + " broken off, growing " + wand.DisplayName + ".");
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Beginner tree: " + e.Message);
            }
        }

        /// <summary>
        /// Finalizers run even when the original method throws, so the swapped prefab is always
        /// restored. The exception is returned unchanged, which lets it propagate as before.
        /// </summary>
        private static Exception Finalizer(Exception __exception, InteractableSpawnItem __instance, NetworkIdentity __state)
        {
            if (__state != null) __instance.networkPrefab = __state;
            return __exception;
        }
    }
}
