/*
 * One object on the server drives one Exploding Wave cast. The front grows over time, and each
 * object inside a flat cone is hit at most once. Update advances the runner's own clock and, every
 * 0.05 s, asks KisameWater.WaveFront for the current radius and sweeps out to it. The object is
 * destroyed 0.45 s after the wave's duration, or right away if the server stops. Sweep gathers
 * candidates in a sphere, filters them by horizontal distance, height band and cone, marks each
 * one as done, checks for a blocking wall, and then applies damage and push.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class KisameWaveRunner : MonoBehaviour
    {
        public void Init(NetworkIdentity caster, Vector3 center, Vector3 fwd, float range, float angle, float seconds)
        {
            this.caster = caster;
            this.center = center;
            this.fwd = fwd;
            this.range = range;
            // The configured angle is the full cone width, so half is the angle allowed on each
            // side. For example, 90 gives 45 degrees either side of fwd.
            half = angle * 0.5f;
            this.seconds = seconds;
        }

        void Update()
        {
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }

            t += Time.deltaTime;
            if (t < nextTick)
            {
                return;
            }

            // The sweep runs at most 20 times per second of the runner's own time.
            nextTick = t + 0.05f;

            try
            {
                float front = KisameWater.WaveFront(t, range, seconds);
                if (front > 0.05f)
                {
                    Sweep(front);
                }
            }
            catch (Exception error)
            {
                Plugin.Log.LogError("Exploding Wave failed: " + error);
                // After an error, t is moved past the end time, so the check below destroys the
                // runner this frame.
                t = 0.3f + seconds + 1f;
            }

            // The runner lives for 0.3 + seconds + 0.15. For example, with 2 seconds it is
            // destroyed once t reaches 2.45.
            if (t >= 0.3f + seconds + 0.15f)
            {
                Plugin.Log.LogInfo(string.Format("Exploding Wave: {0} hit(s).", hits));
                Destroy(gameObject);
            }
        }

        void Sweep(float front)
        {
            int enemyDamage = Mathf.Max(0, Cfg.KisameWaveEnemyDamage.Value);
            int playerDamage = Mathf.Max(0, Cfg.KisameWavePlayerDamage.Value);
            int propDamage = Mathf.Max(0, Cfg.KisameWavePropDamage.Value);
            float push = Mathf.Clamp(Cfg.KisameWaveForce.Value, 0f, 80f);
            Transform own = caster != null ? caster.transform : null;
            // The wall check is made from a point 0.8 units above the wave's center.
            Vector3 eye = center + Vector3.up * 0.8f;

            // The gather sphere is slightly larger (front + 0.6) than the horizontal cutoff below
            // (front + 0.3).
            List<Combat.Victim> found = Combat.GatherSphere(caster, center + Vector3.up, front + 0.6f, Combat.BreakValuables);
            foreach (Combat.Victim v in found)
            {
                UnityEngine.Object key = v.Key;
                if (key == null || done.Contains(key))
                {
                    continue;
                }

                Vector3 rel = v.Point - center;
                rel.y = 0f;
                float dist = rel.magnitude;

                // Only points from 3 units below to 4.5 units above the center count.
                if (dist > front + 0.3f || v.Point.y > center.y + 4.5f || v.Point.y < center.y - 3f)
                {
                    continue;
                }

                // Beyond 1.2 units, a point must lie within the half-angle plus 4 degrees. Closer
                // in, any point not clearly behind is accepted: the dot with the unit forward must
                // be at least -0.2.
                bool inCone = dist > 1.2f
                    ? Vector3.Angle(rel, fwd) <= half + 4f
                    : Vector3.Dot(rel, fwd) >= -0.2f;

                if (!inCone)
                {
                    continue;
                }

                // A victim is marked before the wall check, so one that is blocked when the front
                // first reaches it is never hit later by this wave.
                done.Add(key);

                if (Combat.BlockedByWall(eye, v.Point, own, v.Root))
                {
                    continue;
                }

                Vector3 swept = dist > 0.05f ? rel / dist : fwd;
                // The push points horizontally away from the center and is tilted up by 0.35
                // before normalizing. A victim almost at the center is pushed along fwd instead.
                Vector3 shove = (swept + Vector3.up * 0.35f).normalized;

                // Players are hit only with friendly fire on and player damage above 0; everything
                // else goes through Strike, and a hit counts only when Strike returns true.
                if (v.Player != null)
                {
                    if (Cfg.FriendlyFire.Value && playerDamage > 0)
                    {
                        Combat.HitPlayer(v.Player, playerDamage, push, shove, caster, true);
                        hits++;
                    }
                }
                else if (Combat.Strike(v, caster, shove, enemyDamage, playerDamage, propDamage, push))
                {
                    hits++;
                }
            }
        }

        NetworkIdentity caster;

        Vector3 center;

        Vector3 fwd;

        float range;

        float half;

        float seconds;

        float t;

        float nextTick;

        int hits;

        readonly HashSet<UnityEngine.Object> done = new HashSet<UnityEngine.Object>();
    }
}
