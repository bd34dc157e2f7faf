using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // =============================================================================
    // Round clean-up -- GameManager.UserCode_RpcOnRoundStarted / OnRoundEndClosed Harmony postfixes.
    // Trick Room -- zones that slow non-friendly NPCs on the server: NpcBehaviour.UpdateSpeed is replaced
    //   while an NPC is slowed, NpcBehaviour.UpdateTurnToTargetDirection gets a prefix / finalizer pair for turning.
    // =============================================================================

    internal static class TrickRoom
    {
        /// <summary>
        /// A zone with Radius 0 covers everything; see Inside.
        /// </summary>
        public class Zone { public int Id; public Vector3 Center; public float Radius; public float Height; public float Until; public float EnemyFactor; public float FriendlyMultiplier; }
        public static readonly List<Zone> Zones = new List<Zone>();
        /// <summary>
        /// Ids start at 1.
        /// </summary>
        private static int nextId = 1;
        public static readonly Dictionary<NpcBehaviour, float> Slowed = new Dictionary<NpcBehaviour, float>();   // non-friendly NPCs still in a slowing zone -> their factor (server)
        public static readonly Dictionary<NpcBehaviour, float> SlowSpeed = new Dictionary<NpcBehaviour, float>();   // what the speed patch last wrote (server)

        public static int NewId() { return nextId++; }

        public static Zone Add(int id, Vector3 center, float radius, float height, float duration, float enemyFactor, float friendlyMultiplier)
        {
            // Pruning first means an expired zone with the same id is replaced by a fresh one
            // rather than extended.
            Prune();
            // Re-adding a live id only lengthens it, never shortens it. Its other fields stay as
            // they were.
            foreach (Zone z in Zones) if (z.Id == id) { z.Until = Mathf.Max(z.Until, Time.time + duration); return z; }
            Zone zone = new Zone
            {
                Id = id, Center = center, Radius = Mathf.Max(0f, radius), Height = Mathf.Max(2f, height),
                Until = Time.time + duration,
                EnemyFactor = Mathf.Clamp(enemyFactor, 0.02f, 1f),
                FriendlyMultiplier = Mathf.Clamp(friendlyMultiplier, 1f, 5f)
            };
            Zones.Add(zone);
            return zone;
        }

        public static void Prune() { Zones.RemoveAll(z => Time.time >= z.Until); }

        public static bool Inside(Zone z, Vector3 p)
        {
            if (z.Radius <= 0f) return true;
            Vector3 d = p - z.Center;
            // The check uses a square on x/z, not a circle. Vertically it spans from 3 m below the
            // centre to Height + 1 above it.
            return Mathf.Abs(d.x) <= z.Radius && Mathf.Abs(d.z) <= z.Radius && d.y >= -3f && d.y <= z.Height + 1f;
        }

        public static float EnemyFactorAt(Vector3 p)
        {
            // The strongest slowdown wins. Overlapping zones with factors 0.5 and 0.3 give 0.3.
            // Expired zones not yet pruned are ignored.
            float best = 1f;
            foreach (Zone z in Zones) if (Time.time < z.Until && Inside(z, p)) best = Mathf.Min(best, z.EnemyFactor);
            return best;
        }

        public static float FriendlyMultiplierAt(Vector3 p)
        {
            float best = 1f;
            foreach (Zone z in Zones) if (Time.time < z.Until && Inside(z, p)) best = Mathf.Max(best, z.FriendlyMultiplier);
            return best;
        }

        /// <summary>
        /// Reading this prunes expired zones as a side effect.
        /// </summary>
        public static bool AnyActive { get { Prune(); return Zones.Count > 0; } }

        public static void Clear()
        {
            Zones.Clear();
            // Slowed NPCs are released too, so their speed is recomputed without the zone.
            TrickRoomServer.ReleaseAll();
        }
    }

    internal static class RoundEvents
    {
        public static event Action Started;
        public static event Action Ended;
        public static void RaiseStarted() { Raise(Started, "round start"); }
        public static void RaiseEnded() { Raise(Ended, "round end"); }
        private static void Raise(Action handlers, string what)
        {
            if (handlers == null) return;
            foreach (Action h in handlers.GetInvocationList())
            {
                // Each handler runs in its own try, so one failing handler does not stop the rest.
                try { h(); }
                catch (Exception ex) { Plugin.Log.LogWarning($"Clean-up at {what} failed: {ex.Message}"); }
            }
        }
    }

    [HarmonyPatch(typeof(GameManager), "UserCode_RpcOnRoundStarted")]
    internal static class TrickRoomRoundStartPatch
    {
        /// <summary>
        /// Zones are cleared before the Started handlers run.
        /// </summary>
        private static void Postfix() { TrickRoom.Clear(); RoundEvents.RaiseStarted(); }
    }

    [HarmonyPatch(typeof(GameManager), "OnRoundEndClosed")]
    internal static class TrickRoomRoundEndPatch
    {
        private static void Postfix() { TrickRoom.Clear(); RoundEvents.RaiseEnded(); }
    }

    // Server-side driver: every 0.25 s it finds the non-friendly NPCs inside a zone and records their factor,
    // caps their agent speed every frame, and after release keeps the agent speed in line with the NPC's own
    // speed for a while. It destroys itself once no zone, slowed NPC or repair is left.
    internal class TrickRoomServer : MonoBehaviour
    {
        private static TrickRoomServer instance;
        private float nextScan;
        private readonly Dictionary<NpcBehaviour, float> lastCap = new Dictionary<NpcBehaviour, float>();
        private readonly Dictionary<NpcBehaviour, float> repairUntil = new Dictionary<NpcBehaviour, float>();   // released NPCs: keep repairing their agent speed until then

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

        private void Update()
        {
            // Off the server, all zones are dropped and the driver removes itself.
            if (!NetworkServer.active) { TrickRoom.Zones.Clear(); Clear(); Destroy(gameObject); return; }
            // A scan releases NPCs that left their zone, and Repair then starts working on them.
            // The driver destroys itself only when nothing is left to track.
            if (Time.time >= nextScan) { nextScan = Time.time + 0.25f; Scan(); Repair(); if (!TrickRoom.AnyActive && TrickRoom.Slowed.Count == 0 && repairUntil.Count == 0) Destroy(gameObject); }
        }

        // A released NPC whose agent still runs at the speed we capped it to gets its own speed back.
        private void Repair()
        {
            if (repairUntil.Count == 0) return;
            List<NpcBehaviour> done = new List<NpcBehaviour>();
            foreach (KeyValuePair<NpcBehaviour, float> pair in repairUntil)
            {
                NpcBehaviour npc = pair.Key;
                // An entry ends when its NPC is gone, killed, past its deadline, or slowed again.
                if (npc == null || npc.IsKilled || Time.time >= pair.Value || TrickRoom.Slowed.ContainsKey(npc)) { done.Add(npc); continue; }
                try
                {
                    if (npc.Agent != null && npc.Speed > npc.Agent.speed + 0.01f)
                    {
                        float cap = npc.Agent.speed;
                        float required;
                        // The agent speed only counts as "ours" if it matches, within 0.002, the
                        // last cap written by LateUpdate or the last speed written by the speed
                        // patch. Any other value was set elsewhere and is left alone.
                        bool ours = (lastCap.TryGetValue(npc, out required) && Mathf.Abs(cap - required) < 0.002f) || (TrickRoom.SlowSpeed.TryGetValue(npc, out required) && Mathf.Abs(cap - required) < 0.002f);
                        if (ours) npc.Agent.speed = npc.Speed;     // the agent still carries our cap
                    }
                }
                catch (Exception) { done.Add(npc); }
            }
            // SlowSpeed is kept for NPCs that are still slowed.
            foreach (NpcBehaviour npc in done) { repairUntil.Remove(npc); lastCap.Remove(npc); if (npc == null || !TrickRoom.Slowed.ContainsKey(npc)) TrickRoom.SlowSpeed.Remove(npc); }
        }

        // Every frame: a slowed NPC's agent never runs faster than its fastest base speed times its zone factor.
        private void LateUpdate()
        {
            foreach (KeyValuePair<NpcBehaviour, float> pair in TrickRoom.Slowed)
            {
                NpcBehaviour npc = pair.Key;
                if (npc == null || npc.Agent == null) continue;
                try
                {
                    // With run 6, walk 3, current run 5 and factor 0.5, the cap is 3. A factor of
                    // 0.02 would give 0.12, which is raised to the 0.15 floor.
                    float baseline = Mathf.Max(0.15f, Mathf.Max(new[] { npc.BaseRunSpeed, npc.BaseWalkSpeed, npc._currentRunSpeed }) * pair.Value);
                    if (npc.Agent.speed > baseline + 0.01f) { npc.Agent.speed = baseline; lastCap[npc] = baseline; }
                }
                catch (Exception) { }
            }
        }

        private void Scan()
        {
            HashSet<NpcBehaviour> inside = new HashSet<NpcBehaviour>();

            // With no zone active, nothing is collected, so every slowed NPC is released below.
            if (TrickRoom.AnyActive)
            foreach (NpcBehaviour npc in UnityEngine.Object.FindObjectsByType<NpcBehaviour>(FindObjectsSortMode.None))
            {
                if (npc == null || npc.IsKilled || !npc.gameObject.activeInHierarchy || Combat.IsFriendlyNpc(npc)) continue;
                float factor = TrickRoom.EnemyFactorAt(npc.transform.position);
                // A factor of 1 means no zone covers this NPC.
                if (factor >= 0.999f) continue;
                inside.Add(npc);
                float previous;
                if (!TrickRoom.Slowed.TryGetValue(npc, out previous) || Mathf.Abs(previous - factor) >= 0.001f)
                {
                    TrickRoom.Slowed[npc] = factor;                                  // a changed factor counts too
                    Refresh(npc);                                                    // -> the new speed applies now
                }
            }
            // Release removes entries from Slowed, so they are collected first to avoid changing
            // the dictionary while it is being enumerated.
            List<NpcBehaviour> gone = new List<NpcBehaviour>();
            foreach (NpcBehaviour npc in TrickRoom.Slowed.Keys) if (!inside.Contains(npc)) gone.Add(npc);
            foreach (NpcBehaviour npc in gone) Release(npc);
        }

        private void Release(NpcBehaviour npc)
        {
            // The NPC is removed from Slowed before Refresh, so the speed patch lets the unscaled
            // UpdateSpeed run.
            TrickRoom.Slowed.Remove(npc);
            if (npc == null) return;
            Refresh(npc);                                                           // make the game re-compute
            try { if (npc.Agent != null) npc.Agent.speed = npc.Speed; }              // hand the recomputed speed to the agent
            catch (Exception) { }
            // The agent speed is repaired for 12 s after release.
            repairUntil[npc] = Time.time + 12f;                                   // keep repairing the agent speed for a while
        }

        // YAP.NpcBehaviour.UpdateSpeed() recalculates the NPC's speed (scaled by TrickRoomSpeedPatch while slowed).
        private static void Refresh(NpcBehaviour npc)
        {
            try { if (npc != null) npc.UpdateSpeed(); } catch (Exception) { }
        }

        private void Clear()
        {
            // Release changes Slowed, so a copy of its keys is walked.
            foreach (NpcBehaviour npc in new List<NpcBehaviour>(TrickRoom.Slowed.Keys)) Release(npc);
        }

        private void OnDestroy()
        {
            Clear();
            // The static reference is only cleared if it still points at this driver.
            if (instance == this) instance = null;
        }
    }

    // Turning: the turn speed multiplier is scaled by the zone factor for the call and put back afterwards.
    [HarmonyPatch(typeof(NpcBehaviour), "UpdateTurnToTargetDirection")]
    internal static class TrickRoomTurnPatch
    {
        private static float saved;
        private static bool changed;

        private static void Prefix(NpcBehaviour __instance)
        {
            // The flag is reset first, so a flag left over from an earlier call is never undone
            // twice.
            changed = false;
            float factor;
            if (TrickRoom.Slowed.Count == 0 || !TrickRoom.Slowed.TryGetValue(__instance, out factor)) return;
            saved = __instance.TurnSpeedMultiplier;
            __instance.TurnSpeedMultiplier = saved * factor;
            changed = true;
        }

        /// <summary>
        /// A finalizer also runs when the original throws, so the multiplier is put back either
        /// way.
        /// </summary>
        private static void Finalizer(NpcBehaviour __instance)
        {
            if (!changed) return;
            changed = false;
            __instance.TurnSpeedMultiplier = saved;
        }
    }

    // Speed: while an NPC is slowed, UpdateSpeed is replaced by the same calculation scaled by the zone factor.
    [HarmonyPatch(typeof(NpcBehaviour), nameof(NpcBehaviour.UpdateSpeed))]
    internal static class TrickRoomSpeedPatch
    {
        private static bool Prefix(NpcBehaviour __instance)
        {
            float factor;
            // Returning true runs the game's own UpdateSpeed unchanged.
            if (TrickRoom.Slowed.Count == 0 || !TrickRoom.Slowed.TryGetValue(__instance, out factor)) return true;
            try
            {
            NpcBehaviour npc = __instance;
            float speed = npc.IsSprinting ? npc._currentRunSpeed : npc._currentWalkSpeed;
            if (npc.modifySpeedByLinearDamping && npc.rb != null && !npc.rb.isKinematic)
            {
                float extra = npc.rb.linearDamping - npc.originalLinearDamping;
                // The damping slowdown divides speed by at most 6. With extra damping 2, mass 1
                // and factor 1, speed is divided by 3.
                if (extra > 0f) speed /= 1f + Mathf.Min((extra / npc.rb.mass) * npc.modifySpeedLinearDampingFactor, 5f);
            }
            speed *= factor;                                                                       // zone factor
            // The written speed is recorded so Repair can recognise it.
            TrickRoom.SlowSpeed[npc] = speed;
            if (npc.Speed != speed) npc.Speed = speed;
            return false;
            }
            catch (Exception) { return true; }
        }
    }
}
