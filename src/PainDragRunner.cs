using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    /// <summary>Moves one living thing to a point along a short arc. While it
    /// moves it is held (nobody steers it), and once it lands it stays held,
    /// dazed, for a while before it can wander again.</summary>
    internal class PainDragRunner : MonoBehaviour
    {
        private NpcBehaviour npc;
        private string key;
        private Vector3 start;
        private Vector3 dest;
        private float time;
        private float arc;
        private float daze;
        private int firstFrame;
        private bool landed;
        private float landedAt;
        private float began = -1f;

        /// <summary>Server only. Timed so it reaches dest at time seconds;
        /// arc raises the middle of the road above [start, dest]; daze keeps it
        /// still once it landed.</summary>
        public static bool Begin(NpcBehaviour npc, Vector3 dest, float time, float arc, float daze)
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc)) return false;
            // Targets closer than 0.3 m are refused, so nothing is held for a zero-length move.
            if ((dest - npc.transform.position).sqrMagnitude < 0.09f) return false;
            var r = new GameObject("MOD_PainDrag").AddComponent<PainDragRunner>();
            r.key = "PainDrag" + r.GetInstanceID();
            // The hold covers the flight, the daze and 0.5 s more. If the hold cannot be taken,
            // the new runner is removed and Begin fails.
            if (!NpcHold.Add(npc, r.key, time + daze + 0.5f)) { Destroy(r.gameObject); return false; }
            r.npc = npc;
            r.start = npc.transform.position;
            r.dest = dest;
            r.time = Mathf.Max(0.05f, time);
            r.arc = arc;
            r.daze = Mathf.Max(0f, daze);
            r.firstFrame = Time.frameCount + 1;
            return true;
        }

        private void Update()
        {
            if (!NetworkServer.active || npc == null) { Destroy(gameObject); return; }
            try
            {
                if (Time.frameCount < firstFrame) return;   // Begin ran before this component's first Update
                if (began < 0f) began = Time.time;          // the lift starts when the component does
                if (landed)
                {
                    if (Time.time >= landedAt + daze) Destroy(gameObject);
                    return;
                }
                // A monster that dies mid-flight is snapped to the destination, not left in the
                // air.
                if (npc.IsKilled) { Move(dest); Destroy(gameObject); return; }
                var u = Mathf.Clamp01((Time.time - began) / time);
                var s = u * u * (3f - 2f * u);
                // Sin(s·π) is 0 at both ends and peaks mid-path. Example: arc 2 lifts the monster
                // 2 m above the straight line halfway along.
                Move(Vector3.Lerp(start, dest, s) + Vector3.up * arc * Mathf.Sin(s * Mathf.PI));
                if (u >= 1f) { Move(dest); landed = true; landedAt = Time.time; }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Pain: moving a monster failed: " + e.Message); Destroy(gameObject); }
        }

        private void Move(Vector3 p)
        {
            PainPlanetaryRunner.Place(npc, p);
        }

        private void OnDestroy()
        {
            if (npc != null) NpcHold.Release(npc, key);
        }
    }

    /// <summary>Tosses loose objects a short way out from the caster on a quick
    /// ballistic lift with a little spin, then damps them where they land.</summary>
    internal class PainLobRunner : MonoBehaviour
    {
        private class Lob
        {
            public Rigidbody Body;
            public Vector3 Spot;
            public bool Done;
        }

        private readonly List<Lob> lobs = new List<Lob>();
        private const float Flight = 0.6f;
        private float t;

        public static int Begin(List<Rigidbody> bodies, Transform caster, float scale)
        {
            var r = new GameObject("MOD_PainLob").AddComponent<PainLobRunner>();
            var center = caster.position;
            foreach (var b in bodies)
            {
                // Kinematic bodies would ignore the set velocity, so they are skipped.
                if (b == null || b.isKinematic) continue;
                var auto = b.position - center; auto.y = 0f;
                var away = auto.sqrMagnitude > 0.01f ? auto.normalized : Random.insideUnitSphere;
                away.y = 0f;
                away = (Quaternion.Euler(0f, Random.Range(-20f, 20f), 0f) * away.normalized);
                var spot = center + away * Random.Range(1.3f, 2.1f) * scale;
                var land = PainHelpers.Reachable(b.position, spot, caster, b.transform) + Vector3.up * 0.3f;
                var vel = (land - b.position) / Flight;
                // Adding g·t/2 to the vertical speed cancels the gravity drop over Flight.
                // Example: with g 9.81 and Flight 0.6, that is +2.94 m/s.
                vel.y += 0.5f * Physics.gravity.magnitude * Flight; // ballistic: arrives at its spot
                b.linearVelocity = Vector3.ClampMagnitude(vel, 22f);
                b.angularVelocity = Random.insideUnitSphere * 3f;
                r.lobs.Add(new Lob { Body = b, Spot = land });
            }
            if (r.lobs.Count == 0) Destroy(r.gameObject);
            return r.lobs.Count;
        }

        private void FixedUpdate()
        {
            t += Time.fixedDeltaTime;
            bool any = false;
            foreach (var l in lobs)
            {
                if (l.Done) continue;
                if (l.Body == null || l.Body.isKinematic) { l.Done = true; continue; }
                var p = l.Body.position - l.Spot; p.y = 0f;
                // A body still more than 0.9 m from its spot keeps flying until 0.85 s have
                // passed; after that it is damped wherever it is.
                if (p.magnitude > 0.9f && t < 0.85f) { any = true; continue; }
                var v = l.Body.linearVelocity;
                l.Body.linearVelocity = new Vector3(v.x * 0.15f, Mathf.Min(v.y, 0f), v.z * 0.15f);
                l.Body.angularVelocity *= 0.3f;
                l.Done = true;
            }
            // The runner ends when every lob has settled, after 1.6 s at most, or when it is no
            // longer on the server.
            if (!any || t > 1.6f || !NetworkServer.active) Destroy(gameObject);
        }
    }
}
