/*
 * Marks a heavy impact on the floor. Init lifts the point 0.05, throws 50 mostly upward shards and
 * 40 dust puffs spread over the radius, and starts a 1.4 run. It also lays seven jagged five-point
 * cracks spaced evenly around a circle with random jitter. Tick grows two flat rings on an
 * ease-out curve and fades the rings and cracks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>rending blow: shards snapping up off the floor, a crater, and ink cracks racing out from under the feet.</summary>
    internal class AstaImpactFx : MayuriAnim
    {
        private readonly List<LineRenderer> cracks = new List<LineRenderer>();
        private Vector3 floor;
        private float radius;
        private LineRenderer ring;
        private LineRenderer ring2;

        public void Init(Vector3 floor, float radius)
        {
            // All rings, cracks and particles use this lifted point.
            this.floor = floor + Vector3.up * 0.05f;
            this.radius = radius;

            ring = Line("ring", 48, null);
            ring2 = Line("ring2", 48, null);

            var shards = Particles("shards", 120, 1.5f);
            var dust = Particles("dust", 120, -0.02f);

            for (int i = 0; i < 50; i++)
            {
                // Velocity is straight up plus up to 0.6 sideways jitter, scaled by 3–9.
                Vector3 v = (Random.insideUnitSphere * 0.6f + Vector3.up) * Random.Range(3f, 9f);
                Fx.Emit(shards, this.floor, v, Random.Range(0.08f, 0.2f), 1f, i % 3 == 0 ? Fx.AstaEdge : Fx.AstaInk);
            }

            for (int i = 0; i < 40; i++)
            {
                // The normalised direction is rescaled so dust starts between 0.3 and 1 radius
                // out.
                Vector2 o = Random.insideUnitCircle.normalized * radius * Random.Range(0.3f, 1f);
                Fx.Emit(dust, this.floor + new Vector3(o.x, 0.2f, o.y), new Vector3(o.x, 0.5f, o.y) * 0.5f, Random.Range(0.5f, 1f), 1.2f, new Color(0.45f, 0.40f, 0.35f, 0.4f));
            }

            const int n = 7;
            for (int i = 0; i < n; i++)
            {
                // Each crack gets its own Mat of the ink colour.
                var crack = Line("crack" + i, 5, Mat(Fx.AstaInk));
                // The base angle is i/7 of a turn, jittered by up to ±0.3 radians.
                float an = i / (float)n * Mathf.PI * 2f + Random.Range(-0.3f, 0.3f);
                Vector3 dir = new Vector3(Mathf.Cos(an), 0f, Mathf.Sin(an));
                Vector3 side = Vector3.Cross(Vector3.up, dir);

                for (int p = 0; p < 5; p++)
                    crack.SetPosition(p, this.floor + dir * radius * (p / 4f) + side * Random.Range(-0.25f, 0.25f) * (p > 0 ? 1f : 0f));

                cracks.Add(crack);
            }

            Begin(1.4f);
        }

        protected override bool Tick(float k, float dt)
        {
            // An ease-out 1 − (1 − x)² with x = 2.5k: at k = 0.2, x = 0.5 and r = 0.75. Full
            // radius is reached at k = 0.4.
            float r = 1f - (1f - Mathf.Clamp01(k * 2.5f)) * (1f - Mathf.Clamp01(k * 2.5f));
            Ring(ring, floor, Vector3.right, Vector3.forward, radius * r);
            Ring(ring2, floor + Vector3.up * 0.3f, Vector3.right, Vector3.forward, radius * 0.7f * r);

            Fx.SetLine(ring, Fx.AstaInk, 1f - k, 0.35f);
            Fx.SetLine(ring2, Fx.AstaEdge, (1f - k) * 0.6f, 0.12f);
            // Crack alpha 1.5 − 1.5k stays clamped at 1 until k = 1/3, then falls linearly to 0 at
            // k = 1.
            foreach (var c in cracks) Fx.SetLine(c, Fx.AstaInk, Mathf.Clamp01(1.5f - k * 1.5f), 0.08f);
            return true;
        }
    }
}
