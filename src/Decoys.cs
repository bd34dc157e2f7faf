/*
 * Server-only helpers for decoy pawns: Spawn creates and network-spawns one, then wires its
 * follower and input provider; Send later gives it a goal; Remove drops its items and destroys it
 * across the network. OnFloor snaps positions onto the navigation mesh. Spawn must run first,
 * because Send relies on the external control that Spawn turns on.
 */
using System;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    // Server-side decoy bodies: spawned from the decoy prefab, dressed in the caster's costume and
    // steered externally through the stock PawnAIFollower / AIInputProvider.
    internal static class Decoys
    {
        public static Pawn Spawn(Vector3 at, Quaternion rotation, NetworkIdentity caster, Spell spell, float scale)
        {
            GameObject prefab = GameParts.DecoyPrefab;
            // Returns null when the prefab is missing or when not running as server, so callers
            // must handle a null pawn.
            if (prefab == null || !NetworkServer.active)
            {
                return null;
            }

            GameObject instance = UnityEngine.Object.Instantiate(prefab, at, rotation);
            // A scale of zero or less keeps the prefab's own scale; for example, 1.5 gives a
            // uniform (1.5, 1.5, 1.5).
            if (scale > 0f)
            {
                instance.transform.localScale = Vector3.one * scale;
            }

            // The object is network-spawned before any setup, so the setup below runs on an
            // already-spawned instance.
            NetworkServer.Spawn(instance);
            Pawn pawn = instance.GetComponent<Pawn>();
            PawnAIFollower follower = instance.GetComponent<PawnAIFollower>();
            // Any setup exception is only logged, and the pawn is still returned, possibly only
            // partly configured.
            try
            {
                if (follower != null)
                {
                    follower.Initialize(caster, spell);
                }

                Pawn casterPawn = caster != null ? caster.GetComponent<Pawn>() : null;
                if (pawn != null && casterPawn != null && pawn.PawnMaterial != null)
                {
                    pawn.PawnMaterial.ApplyCostume(casterPawn.CostumeId);
                }

                if (follower != null)
                {
                    follower.ExternalControlEnabled = true;
                    // A null target leaves the decoy idle until Send supplies a goal.
                    follower.SetExternalTarget(null);
                }

                AIInputProvider provider = instance.GetComponent<AIInputProvider>();
                if (provider != null)
                {
                    provider.UsePathfinding = true;
                    // The decoy stops within 0.6 units of its goal.
                    provider.StoppingDistance = 0.6f;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Decoy setup: " + e.Message);
            }

            return pawn;
        }

        // Steer the decoy toward a goal transform; sprint if requested.
        public static void Send(Pawn decoy, Transform goal, bool sprint)
        {
            if (decoy == null)
            {
                return;
            }

            AIInputProvider provider = decoy.GetComponent<AIInputProvider>();
            if (provider != null)
            {
                provider.SetSprintInput(sprint);
            }

            PawnAIFollower follower = decoy.GetComponent<PawnAIFollower>();
            if (follower != null)
            {
                follower.SetExternalTarget(goal);
            }
        }

        public static void Remove(Pawn decoy)
        {
            if (decoy == null || !NetworkServer.active)
            {
                return;
            }

            try
            {
                PawnAIFollower follower = decoy.GetComponent<PawnAIFollower>();
                if (follower != null)
                {
                    // Failures while dropping items are ignored so that the destroy below still
                    // runs.
                    follower.DropAllItemsAndClearTargets();
                }
            }
            catch (Exception)
            {
            }

            NetworkServer.Destroy(decoy.gameObject);
        }

        // Project a point onto the nearest walkable mesh ground within `reach`; falls back to p.
        public static bool OnFloor(Vector3 p, float reach, out Vector3 result)
        {
            NavMeshHit hit;
            // Searches up to reach units from p across all navmesh areas.
            if (NavMesh.SamplePosition(p, out hit, reach, NavMesh.AllAreas))
            {
                result = hit.position;
                return true;
            }

            result = p;
            return false;
        }
    }
}
