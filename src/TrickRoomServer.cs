using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Keeps enemies inside an active Trick Room slowed on the server. Every quarter second it
    /// collects the non-friendly enemies standing in a room, together with their slow factor, and
    /// releases the ones that are no longer inside one. Every frame it caps their agent speed at
    /// their chase speed cut to the slow fraction. A released enemy is watched for a while, so that
    /// a cap left on its agent can be put back to the enemy's own speed.
    /// </summary>
    internal class TrickRoomServer : MonoBehaviour
    {
        static TrickRoomServer instance;

        /// <summary>
        /// Last speed LateUpdate clamped each enemy's agent to. Repair uses it to tell this
        /// component's cap apart from one the game set.
        /// </summary>
        readonly Dictionary<NpcBehaviour, float> lastCap =
            new Dictionary<NpcBehaviour, float>();
        /// <summary>
        /// Time until which a released enemy is watched by Repair. An enemy that is slowed again is
        /// dropped from here on the next pass.
        /// </summary>
        readonly Dictionary<NpcBehaviour, float> repairUntil =
            new Dictionary<NpcBehaviour, float>();
        float nextScan;

        /// <summary>
        /// Releases every slowed enemy while this component exists. Slowed is emptied even when it
        /// does not, so a later Ensure never starts with stale entries.
        /// </summary>
        public static void ReleaseAll()
        {
            if (instance != null) instance.Clear();
            TrickRoom.Slowed.Clear();
        }

        public static void Ensure()
        {
            if (instance != null) return;
            instance = new GameObject("MOD_TrickRoomServer").AddComponent<TrickRoomServer>();
            DontDestroyOnLoad(instance.gameObject);
        }

        void Update()
        {
            if (!NetworkServer.active)
            {
                // No longer the server: drop every room and release every slowed enemy.
                TrickRoom.Zones.Clear();
                Clear();
                Destroy(gameObject);
                return;
            }
            // Scanning and repair run four times a second. The clamp in LateUpdate still runs
            // every frame.
            if (Time.time < nextScan) return;
            nextScan = Time.time + 0.25f;
            Scan();
            Repair();
            // The component removes itself once nothing is active, slowed or watched. Ensure has
            // to be called again when a new room starts.
            if (!TrickRoom.AnyActive && TrickRoom.Slowed.Count == 0
                && repairUntil.Count == 0)
                Destroy(gameObject);
        }

        /// <summary>
        /// For a while after an enemy is released, puts its agent back on the enemy's own speed when
        /// the agent is still held at a speed that this component or the speed patch set.
        /// </summary>
        void Repair()
        {
            if (repairUntil.Count == 0) return;
            List<NpcBehaviour> done = null;
            foreach (KeyValuePair<NpcBehaviour, float> e in repairUntil)
            {
                NpcBehaviour npc = e.Key;
                if (npc == null || npc.IsKilled || Time.time >= e.Value
                    || TrickRoom.Slowed.ContainsKey(npc))
                {
                    if (done == null) done = new List<NpcBehaviour>();
                    done.Add(npc);
                    continue;
                }
                try
                {
                    // Repair only acts when the agent is held below the enemy's own speed. The
                    // 0.01 margin ignores float noise.
                    if (npc.Agent != null && npc.Speed > npc.Agent.speed + 0.01f)
                    {
                        float cap = npc.Agent.speed;
                        float c, s;
                        // Repair only undoes a cap that matches, within 0.002, a speed set by this
                        // component or the speed patch. A slower speed the game set for its own
                        // reasons is left alone.
                        bool was_ours = (lastCap.TryGetValue(npc, out c)
                                            && Mathf.Abs(cap - c) < 0.002f)
                                     || (TrickRoom.SlowSpeed.TryGetValue(npc, out s)
                                            && Mathf.Abs(cap - s) < 0.002f);
                        if (was_ours) npc.Agent.speed = npc.Speed;
                    }
                }
                catch (Exception)
                {
                    // An enemy that throws here is dropped from the watch list. This stops the
                    // same failure from repeating on every scan.
                    if (done == null) done = new List<NpcBehaviour>();
                    done.Add(npc);
                }
            }
            if (done == null) return;
            foreach (NpcBehaviour npc in done)
            {
                repairUntil.Remove(npc);
                lastCap.Remove(npc);
                // SlowSpeed is kept while the enemy is slowed again, because the speed patch still
                // owns that entry.
                if (npc == null || !TrickRoom.Slowed.ContainsKey(npc))
                    TrickRoom.SlowSpeed.Remove(npc);
            }
        }

        void LateUpdate()
        {
            // This runs after the game's own Update has set the agent speed, so the cap set here
            // is what the agent moves with this frame.
            foreach (KeyValuePair<NpcBehaviour, float> e in TrickRoom.Slowed)
            {
                NpcBehaviour npc = e.Key;
                if (npc == null || npc.Agent == null) continue;
                try
                {
                    // The cap comes from the fastest of the enemy's speeds, so chasing cannot get
                    // past it. For example, a run speed of 6 with factor 0.5 gives a cap of 3. The
                    // 0.15 floor keeps a tiny factor from stopping the enemy completely.
                    float fast = Mathf.Max(0.15f, Mathf.Max(
                        npc.BaseRunSpeed, npc.BaseWalkSpeed, npc._currentRunSpeed) * e.Value);
                    if (npc.Agent.speed > fast + 0.01f)
                    {
                        npc.Agent.speed = fast;
                        lastCap[npc] = fast;
                    }
                }
                catch (Exception) { }
            }
        }

        void Scan()
        {
            // Enemies not found in a room this scan are released below. When no room is active,
            // that releases all of them.
            HashSet<NpcBehaviour> seen = new HashSet<NpcBehaviour>();
            if (TrickRoom.AnyActive)
            {
                foreach (NpcBehaviour npc in FindObjectsByType<NpcBehaviour>(
                    FindObjectsSortMode.None))
                {
                    if (npc == null || npc.IsKilled || !npc.gameObject.activeInHierarchy) continue;
                    if (Combat.IsFriendlyNpc(npc)) continue;
                    float factor = TrickRoom.EnemyFactorAt(npc.transform.position);
                    // A factor of about 1 means no slowdown, so the enemy is treated as outside
                    // every room.
                    if (factor >= 0.999f) continue;
                    seen.Add(npc);
                    float was;
                    // UpdateSpeed is only called again when the factor actually changed, which
                    // avoids a recalculation every quarter second.
                    if (TrickRoom.Slowed.TryGetValue(npc, out was)
                        && Mathf.Abs(was - factor) < 0.001f) continue;
                    TrickRoom.Slowed[npc] = factor;
                    Refresh(npc);
                }
            }
            List<NpcBehaviour> gone = new List<NpcBehaviour>();
            // Releases are collected first, because Release removes entries from Slowed and the
            // dictionary cannot change while it is being enumerated.
            foreach (NpcBehaviour npc in TrickRoom.Slowed.Keys)
                if (!seen.Contains(npc)) gone.Add(npc);
            foreach (NpcBehaviour npc in gone) Release(npc);
        }

        void Release(NpcBehaviour npc)
        {
            // The enemy is removed from Slowed before Refresh, so the speed patch lets the game's
            // own UpdateSpeed compute the normal speed.
            TrickRoom.Slowed.Remove(npc);
            if (npc == null) return;
            Refresh(npc);
            // The clamp in LateUpdate held the agent at the slow speed; put it back on the enemy's
            // own speed and keep checking for a while (see Repair).
            try
            {
                if (npc.Agent != null) npc.Agent.speed = npc.Speed;
            }
            catch (Exception) { }
            // The game may keep applying an old capped speed for some time after release, so the
            // enemy is watched for 12 seconds.
            repairUntil[npc] = Time.time + 12f;
        }

        static void Refresh(NpcBehaviour npc)
        {
            try { if (npc != null) npc.UpdateSpeed(); } catch (Exception) { }
        }

        void Clear()
        {
            // A copy of the keys is taken because Release removes entries from Slowed.
            foreach (NpcBehaviour npc in new List<NpcBehaviour>(TrickRoom.Slowed.Keys))
                Release(npc);
        }

        void OnDestroy()
        {
            // Enemies are released on destroy, so none stay slowed once the component is gone.
            Clear();
            if (instance == this) instance = null;
        }
    }

    /// <summary>
    /// Scales a slowed enemy's turn speed by its Trick Room factor while it turns, and restores the
    /// multiplier afterwards.
    /// </summary>
    [HarmonyPatch(typeof(NpcBehaviour), "UpdateTurnToTargetDirection")]
    static class TrickRoomTurnPatch
    {
        /// <summary>
        /// A single static slot is used. This relies on UpdateTurnToTargetDirection not running
        /// again for another enemy between the Prefix and the Finalizer.
        /// </summary>
        static float saved;
        static bool changed;

        static void Prefix(NpcBehaviour __instance)
        {
            changed = false;
            float factor;
            if (TrickRoom.Slowed.Count == 0
                || !TrickRoom.Slowed.TryGetValue(__instance, out factor)) return;
            saved = __instance.TurnSpeedMultiplier;
            __instance.TurnSpeedMultiplier = saved * factor;
            changed = true;
        }

        /// <summary>
        /// A finalizer runs even when the original method throws, so the multiplier is always
        /// restored.
        /// </summary>
        static void Finalizer(NpcBehaviour __instance)
        {
            if (!changed) return;
            changed = false;
            __instance.TurnSpeedMultiplier = saved;
        }
    }

    /// <summary>
    /// Replaces UpdateSpeed for a slowed enemy. The speed is its run or walk speed, reduced by any
    /// extra linear damping and scaled by the room's factor, and it is recorded in
    /// TrickRoom.SlowSpeed. On an error the game's own UpdateSpeed runs instead.
    /// </summary>
    [HarmonyPatch(typeof(NpcBehaviour), "UpdateSpeed")]
    static class TrickRoomSpeedPatch
    {
        static bool Prefix(NpcBehaviour __instance)
        {
            float factor;
            if (TrickRoom.Slowed.Count == 0
                || !TrickRoom.Slowed.TryGetValue(__instance, out factor)) return true;
            try
            {
                NpcBehaviour n = __instance;
                float speed = n.IsSprinting ? n._currentRunSpeed : n._currentWalkSpeed;
                if (n.modifySpeedByLinearDamping && n.rb != null && !n.rb.isKinematic)
                {
                    // This mirrors the game's damping slowdown. For example, an extra damping of 2
                    // with mass 1 and factor 1 divides the speed by 3. The divisor is capped at 6.
                    float extra = n.rb.linearDamping - n.originalLinearDamping;
                    if (extra > 0f) speed /= 1f + Mathf.Min(
                        extra / n.rb.mass * n.modifySpeedLinearDampingFactor, 5f);
                }
                speed *= factor;
                // The speed is recorded so Repair can recognise it after the enemy is released.
                TrickRoom.SlowSpeed[n] = speed;
                if (n.Speed != speed) n.Speed = speed;
                // Returning false skips the game's UpdateSpeed, so the slowed speed is not
                // overwritten.
                return false;
            }
            catch (Exception) { return true; }
        }
    }
}
