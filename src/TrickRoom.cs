/*
 * Keeps timed, box-shaped Trick Room zones that slow enemies and speed up allies, and clears them
 * at every round start and end. Add creates a zone or extends one with the same id. The query
 * methods combine all live zones that contain a point, using the strongest slow and the biggest
 * boost. RoundEvents lets other systems hook the same round boundaries, and the Harmony postfixes
 * on GameManager drive both.
 */
using HarmonyLib;
using UnityEngine;
using YAPYAP;
namespace JujutsuWand
{
    internal static class TrickRoom
    {
        public class Zone
        {
            public int Id;
            public Vector3 Center;
            public float Radius;
            public float Height;
            public float Until;
            public float EnemyFactor;
            public float FriendlyMultiplier;
        }
        public static readonly System.Collections.Generic.List<Zone> Zones = new System.Collections.Generic.List<Zone>();
        private static int nextId = 1;
        public static int NewId()
        {
            // Ids start at 1 and only increase, until Clear or restart.
            return nextId++;
        }
        public static Zone Add(int id, Vector3 center, float radius, float height, float duration, float enemyFactor, float friendlyMultiplier)
        {
            Prune();
            foreach (Zone z in Zones)
            {
                if (z.Id != id) continue;
                // An existing zone keeps its centre and size and only gets the later of its two
                // end times.
                z.Until = Mathf.Max(z.Until, Time.time + duration);
                return z;
            }
            Zone zone = new Zone
            {
                Id = id,
                Center = center,
                Radius = Mathf.Max(0f, radius),
                Height = Mathf.Max(2f, height),
                Until = Time.time + duration,
                EnemyFactor = Mathf.Clamp(enemyFactor, 0.02f, 1f),
                FriendlyMultiplier = Mathf.Clamp(friendlyMultiplier, 1f, 5f)
            };
            Zones.Add(zone);
            return zone;
        }
        public static void Prune()
        {
            Zones.RemoveAll(z => Time.time >= z.Until);
        }
        public static bool Inside(Zone z, Vector3 p)
        {
            // A radius of 0 or less makes the zone cover every point.
            if (z.Radius <= 0f) return true;
            Vector3 d = p - z.Center;
            // The footprint is a square, not a circle. With radius 5, an offset (4, 0, -4.9) is
            // inside at about 6.3 m. Vertically the zone reaches from 3 m below the centre to 1 m
            // above its height.
            return Mathf.Abs(d.x) <= z.Radius && Mathf.Abs(d.z) <= z.Radius && d.y >= -3f && d.y <= z.Height + 1f;
        }
        public static float EnemyFactorAt(Vector3 p)
        {
            float f = 1f;
            foreach (Zone z in Zones)
                if (Time.time < z.Until && Inside(z, p)) f = Mathf.Min(f, z.EnemyFactor);
            return f;
        }
        public static float FriendlyMultiplierAt(Vector3 p)
        {
            float f = 1f;
            foreach (Zone z in Zones)
                if (Time.time < z.Until && Inside(z, p)) f = Mathf.Max(f, z.FriendlyMultiplier);
            return f;
        }
        public static bool AnyActive
        {
            get
            {
                Prune();
                return Zones.Count > 0;
            }
        }
        public static void Clear()
        {
            Zones.Clear();
            // Also releases whatever TrickRoomServer is holding, so clearing zones alone is not a
            // full reset.
            TrickRoomServer.ReleaseAll();
        }
        public static readonly System.Collections.Generic.Dictionary<YAPYAP.NpcBehaviour, float> Slowed = new System.Collections.Generic.Dictionary<YAPYAP.NpcBehaviour, float>();
        public static readonly System.Collections.Generic.Dictionary<YAPYAP.NpcBehaviour, float> SlowSpeed = new System.Collections.Generic.Dictionary<YAPYAP.NpcBehaviour, float>();
    }

    internal static class RoundEvents
    {
        public static event System.Action Started;
        public static event System.Action Ended;

        public static void RaiseStarted() { Raise(Started, "round start"); }
        public static void RaiseEnded() { Raise(Ended, "round end"); }

        private static void Raise(System.Action handlers, string what)
        {
            if (handlers == null) return;
            // Each handler runs on its own, so one that throws is logged and the rest still run.
            foreach (System.Action h in handlers.GetInvocationList())
            {
                try { h(); }
                catch (System.Exception ex) { Plugin.Log.LogWarning("Clean-up at " + what + " failed: " + ex.Message); }
            }
        }
    }

    [HarmonyPatch(typeof(GameManager), "UserCode_RpcOnRoundStarted")]
    internal static class TrickRoomRoundStartPatch
    {
        private static void Postfix()
        {
            // Zones are cleared before the round event handlers run.
            TrickRoom.Clear();
            RoundEvents.RaiseStarted();
        }
    }

    [HarmonyPatch(typeof(GameManager), "OnRoundEndClosed")]
    internal static class TrickRoomRoundEndPatch
    {
        private static void Postfix()
        {
            TrickRoom.Clear();
            RoundEvents.RaiseEnded();
        }
    }
}
