/*
 * A short-lived server-side object deals a charge's damage. After the windup, each frame it sweeps
 * a capsule from the previous hip position to the current tip and strikes each object it touches.
 * It ends at endAt, or earlier on caster death, loss of server, or a round starting or ending.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class BlastoiseRamRunner : MonoBehaviour
    {
        /// <summary>
        /// Hits holds the per-spell tuning that the sweep passes to Combat.Strike.
        /// </summary>
        public class Hits
        {
            public float Radius;
            public int Npc, Player, Prop;
            public float Force;
            public bool Fling;   // Rapid Spin: launches victims radially
            public string Label;
        }

        private Pawn caster;
        private NetworkIdentity casterId;
        private Vector3 dir;
        private float startAt, endAt;
        private Hits hits;
        /// <summary>
        /// seen makes each object take at most one strike per run, however many frames it stays
        /// inside the capsule.
        /// </summary>
        private readonly HashSet<Object> seen = new HashSet<Object>();
        private Vector3 last;
        private bool started;
        private int count;

        public static void Begin(Pawn caster, NetworkIdentity casterId, Vector3 dir, float windup, float duration, Hits hits)
        {
            var r = new GameObject("MOD_BlastoiseRam").AddComponent<BlastoiseRamRunner>();
            r.caster = caster;
            r.casterId = casterId;
            r.dir = dir;
            r.startAt = Time.time + windup;
            // The hit window stays open 0.25 s past the nominal duration.
            r.endAt = r.startAt + duration + 0.25f;
            r.hits = hits;
            // Subscribing to the round events is balanced by OnDestroy, which unsubscribes.
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
        }

        /// <summary>
        /// this != null guards against the event firing after the Unity object is already
        /// destroyed.
        /// </summary>
        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active || caster == null || caster.IsDead)
            { Destroy(gameObject); return; }
            if (Time.time < startAt) return;

            Vector3 hip = caster.transform.position + Vector3.up * 0.9f;
            // On the first active frame the sweep starts from the current hip, so the capsule is
            // not stretched from an old position.
            if (!started) { started = true; last = hip; }
            try
            {
                // Fling mode is a body-level sweep (short, no forward push); ram is a capsule
                // out in front.
                Vector3 tip = hip + dir * (hits.Fling ? 0f : 0.6f);
                foreach (var v in Combat.GatherCapsule(casterId, last, tip, hits.Radius, Combat.BreakValuables))
                {
                    Object key = v.Key;
                    if (key == null || !seen.Add(key)) continue;
                    // Fling: radial from the spinner; ram: along its path.
                    Vector3 push = dir;
                    if (hits.Fling)
                    {
                        Vector3 radial = v.Point - hip;
                        radial.y = 0f;
                        // The radial push is flattened; a target within about 0.1 m of the centre
                        // falls back to dir.
                        push = radial.sqrMagnitude > 1e-2f ? radial.normalized : dir;
                    }
                    // The NPC's CollisionHitThisFrame flag is cleared before the strike.
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    // The push gets a 0.35 upward tilt before normalising, and count tracks only
                    // strikes that Combat.Strike reports as landed.
                    if (Combat.Strike(v, casterId, (push + Vector3.up * 0.35f).normalized, hits.Npc, hits.Player, hits.Prop, hits.Force))
                        count++;
                }
            }
            catch (System.Exception e) { Plugin.Log.LogWarning(hits.Label + " hit failed: " + e.Message); }

            last = hip;
            if (Time.time >= endAt) { Plugin.Log.LogInfo($"{hits.Label}: {count} hit(s)."); Destroy(gameObject); }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
