using System;
using UnityEngine;
using UnityEngine.AI;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Duplicates of the caster. A decoy is the game's own bot, a PawnAIFollower
    /// driven by the game's AIInputProvider. It is instantiated from the decoy
    /// prefab and spawned on the server. It walks the nav mesh with pathfinding
    /// towards whatever target it is given.
    /// </summary>
    internal static class Decoys
    {
        /// <summary>Spawns the decoy at the cast point, follows the caster and
        /// dresses in the caster's own costume. Returns it, or null. Server only.</summary>
        public static Pawn Spawn(Vector3 at, Quaternion rotation, NetworkIdentity caster, Spell spell, float scale)
        {
            GameObject prefab = GameParts.DecoyPrefab;
            if (prefab == null || !NetworkServer.active) return null;

            GameObject go = UnityEngine.Object.Instantiate(prefab, at, rotation);
            if (scale > 0f) go.transform.localScale = Vector3.one * scale;
            // Scale is set before the spawn so the scale clients receive matches the server's. A
            // scale of zero or below keeps the prefab's own scale.
            NetworkServer.Spawn(go);

            Pawn pawn = go.GetComponent<Pawn>();
            PawnAIFollower bot = go.GetComponent<PawnAIFollower>();

            // The decoy is already spawned by this point, so a failure in setup is only logged and
            // the pawn is still returned, possibly half set up.
            try
            {
                if (bot != null) bot.Initialize(caster, spell);

                Pawn owner = caster != null ? caster.GetComponent<Pawn>() : null;
                if (pawn != null && owner != null && pawn.PawnMaterial != null)
                    pawn.PawnMaterial.ApplyCostume(owner.CostumeId);

                // Under external control with no target yet; the input
                // provider walks it with pathfinding.
                if (bot != null)
                {
                    bot.ExternalControlEnabled = true;
                    // A null target leaves the bot under external control but standing still until
                    // Send gives it a goal.
                    bot.SetExternalTarget(null);
                }
                AIInputProvider ai = go.GetComponent<AIInputProvider>();
                if (ai != null)
                {
                    ai.UsePathfinding = true;
                    // The bot stops within 0.6 units of its target rather than trying to stand
                    // exactly on it.
                    ai.StoppingDistance = 0.6f;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Decoy setup: " + e.Message);
            }
            return pawn;
        }

        /// <summary>Sends a decoy towards a target, or clears its target when
        /// the target is null, and sets whether it sprints.</summary>
        public static void Send(Pawn decoy, Transform goal, bool sprint)
        {
            if (decoy == null) return;
            AIInputProvider ai = decoy.GetComponent<AIInputProvider>();
            if (ai != null) ai.SetSprintInput(sprint);
            PawnAIFollower bot = decoy.GetComponent<PawnAIFollower>();
            if (bot != null) bot.SetExternalTarget(goal);
        }

        /// <summary>Has the decoy drop its items and clear its targets, then
        /// removes it. Server only.</summary>
        public static void Remove(Pawn decoy)
        {
            if (decoy == null || !NetworkServer.active) return;
            try
            {
                PawnAIFollower bot = decoy.GetComponent<PawnAIFollower>();
                if (bot != null) bot.DropAllItemsAndClearTargets();
            }
            catch (Exception) { }
            // This runs even when dropping items threw, so a decoy is always removed once the
            // server is active.
            NetworkServer.Destroy(decoy.gameObject);
        }

        /// <summary>Where to put a duplicate: solid floor near the caster.</summary>
        public static bool OnFloor(Vector3 p, float reach, out Vector3 result)
        {
            NavMeshHit hit;
            // The reach is the search radius. On a miss the unchanged point comes back with false,
            // so callers must check the result before placing anything.
            if (NavMesh.SamplePosition(p, out hit, reach, NavMesh.AllAreas))
            {
                result = hit.position;
                return true;
            }
            result = p;
            return false;
        }
    }

    /// <summary>
    /// The route out of the floor.
    ///
    /// First the game's dungeon gameplay is asked for its guidance path to the
    /// extraction room. When that gives nothing usable, the floor's nav mesh is
    /// asked for the way to the extraction circle, or failing that to the
    /// nearest extraction room, and the corners are lifted above the floor.
    ///
    /// Nothing here writes to the game.
    /// </summary>
    internal static class ExitRoute
    {
        public enum Kind
        {
            None,
            Game,          // the game's own path to the exit room
            Floor,         // the floor's path, complete
            FloorPartial   // the floor's path to the closest reachable part
        }

        /// <summary>A route from a point to the exit, from the game's guidance
        /// path or the walkable ground, or none when both fail.</summary>
        public static Kind Find(Transform from, out Vector3[] points)
        {
            points = null;
            YAPYAP.DungeonGameplay gameplay = YAPYAP.DungeonGameplay.Instance;
            if (gameplay == null || from == null) return Kind.None;

            // The game's own guidance path.
            try
            {
                // The predicate accepts every room of this type, leaving the game to choose which
                // extraction room to guide towards.
                YAPYAP.DungeonGameplay.RoomGuidance[] goals = new[]
                {
                    new YAPYAP.DungeonGameplay.RoomGuidance(
                        "ExtractionRoom",
                        delegate { return true; })
                };
                Vector3[] gp;
                float spacing = 1.5f;
                // A path of one point goes nowhere, so at least two points are needed before the
                // game's route is used.
                if (gameplay.TryGetGuidancePath(from, goals, out gp, spacing) && gp != null && gp.Length > 1)
                {
                    points = gp;
                    return Kind.Game;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Exit route: the game's route failed (" + e.Message + "); walking the floor instead.");
            }

            // Failing that, the floor's own nav mesh.
            try
            {
                Vector3 target;
                // No circle and no extraction room means there is no route at all.
                if (!Target(gameplay, from.position, out target)) return Kind.None;
                Vector3 start = from.position;
                NavMeshHit shit;
                // The start is snapped within 3 units and the goal within 8, since the exit's
                // position may sit well off the walkable mesh. A miss keeps the raw point, and the
                // path may then fail.
                if (NavMesh.SamplePosition(start, out shit, 3f, NavMesh.AllAreas))
                    start = shit.position;
                Vector3 goal = target;
                if (NavMesh.SamplePosition(goal, out shit, 8f, NavMesh.AllAreas))
                    goal = shit.position;
                NavMeshPath path = new NavMeshPath();
                if (!NavMesh.CalculatePath(start, goal, NavMesh.AllAreas, path)) return Kind.None;
                Vector3[] corners = path.corners;
                if (corners == null || corners.Length < 2) return Kind.None;
                float spacing = 1.5f;
                var kept = new System.Collections.Generic.List<Vector3>(corners.Length);
                // Each corner is lifted 1.5 units: a corner at y = 0 becomes y = 1.5.
                foreach (Vector3 v in corners) kept.Add(v + Vector3.up * spacing);
                // Ends closer than 2 units mean the caster is already at the exit, which counts as
                // no route.
                if (Vector3.Distance(kept[0], kept[kept.Count - 1]) < 2f) return Kind.None;
                points = kept.ToArray();
                // A partial path is still returned, ending at the reachable point closest to the
                // goal.
                return path.status == NavMeshPathStatus.PathComplete ? Kind.Floor : Kind.FloorPartial;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Exit route: walking the floor failed (" + e.Message + ").");
                return Kind.None;
            }
        }

        /// <summary>The exit: the extraction circle, failing that the nearest
        /// extraction room by straight line.</summary>
        private static bool Target(YAPYAP.DungeonGameplay gameplay, Vector3 from, out Vector3 target)
        {
            target = default(Vector3);
            // Inactive circles are skipped, so a hidden circle falls back to the room search.
            YAPYAP.TeleportExtractionCircle circle = UnityEngine.Object.FindFirstObjectByType<YAPYAP.TeleportExtractionCircle>(FindObjectsInactive.Exclude);
            if (circle != null) { target = circle.transform.position; return true; }
            var gen = gameplay.generator;
            if (gen == null) return false;
            float bestD = float.MaxValue;
            bool found = false;
            foreach (DungeonGeneration.RoomData exit in gen.FindRoomsOfType("ExtractionRoom"))
            {
                if (exit == null) continue;
                float d = Vector3.Distance(from, exit.transform.position);
                // Nearest is by straight-line distance, not walking distance, so the chosen room
                // may not be the shortest walk.
                if (d < bestD)
                {
                    bestD = d;
                    target = exit.transform.position;
                    found = true;
                }
            }
            return found;
        }
    }

    /// <summary>
    /// Keeps a spell's charges across one cast: remembers them before the
    /// cast, puts back any that were spent, and restores the recharge timer.
    /// </summary>
    internal class FreeRecast
    {
        private int charges;
        private double regenStart;
        private int regenCharges;
        private bool keep;

        /// <summary>Before the cast: remembers what the game is about to spend.</summary>
        public void Save(Spell s)
        {
            // Clearing the flag here stops a Keep from an earlier cast from making the next
            // Restore write back stale values.
            keep = false;
            if (s == null) return;
            charges = s.currentCharges;
            regenStart = s.regenerationStartTime;
            regenCharges = s.chargesAtRegenStart;
        }

        /// <summary>Marks the charges as kept and puts back any that were spent.</summary>
        public void Keep(Spell s)
        {
            keep = true;
            // Charges are only ever raised back to the saved count, never lowered.
            if (s != null && s.currentCharges < charges) s.SetCurrentCharges(charges);
        }

        /// <summary>After a cast whose charges were kept: puts the recharge
        /// timer back as it was. Server only.</summary>
        public void Restore(Spell s)
        {
            if (!keep) return;
            // The flag is cleared before the server check, so a Keep leads to at most one Restore,
            // even on a client where nothing gets written.
            keep = false;
            if (s == null || !NetworkServer.active) return;
            try
            {
                s.NetworkregenerationStartTime = regenStart;
                s.NetworkchargesAtRegenStart = regenCharges;
            }
            catch (Exception) { }
        }
    }
}
