/*
 * Sends a wind wall from 1.2 above the pawn toward an end point. Init builds a frame (a, b) across
 * the travel line and creates five looped 28-point rings and eight two-point streaks. It then
 * fires a flash and burst and starts a 0.7 run. Each Tick moves every ring along start→end with a
 * staggered front, widening it as it goes. The streaks slide along a fixed circle of offsets.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>detroit smash: a wax-blue wind wall that marches forward in shells, each shell a ring of chasing streaks.</summary>
    internal class AllMightWindFx : HeroAnim
    {
        private Vector3 start;
        private Vector3 end;
        private float width;
        /// <summary>
        /// Unit vectors across the travel direction; cos/sin combinations of them trace the
        /// circles.
        /// </summary>
        private Vector3 a, b;
        private readonly List<LineRenderer> rings = new List<LineRenderer>();
        private readonly List<LineRenderer> streaks = new List<LineRenderer>();

        public void Init(Pawn p, Vector3 end, float width)
        {
            start = p.transform.position + Vector3.up * 1.2f;
            this.end = end;
            this.width = width;

            // If end coincides with start, the pawn's facing is used as the travel direction.
            Vector3 fwd = (end - start).sqrMagnitude > 0.0001f ? (end - start).normalized : p.transform.forward;
            a = Vector3.Cross(fwd, Vector3.up).normalized;
            // A vertical fwd makes the cross product zero, so world right stands in.
            if (a.sqrMagnitude < 0.0001f) a = Vector3.right;
            b = Vector3.Cross(a, fwd).normalized;

            const int shells = 5;
            for (int i = 0; i < shells; i++)
            {
                var r = Line("ring" + i, 28, true);
                r.loop = true;
                rings.Add(r);
            }

            const int arcs = 8;
            for (int i = 0; i < arcs; i++)
                streaks.Add(Line("streak" + i, 2, true));

            HeroDraw.Burst(start + fwd * 0.6f, Fx.MightGold, 24, 4f, 0.12f, 0.4f, 0f, Fx.MightWhite);
            HeroDraw.Shape(PrimitiveType.Sphere, start + fwd * 0.7f, Quaternion.identity, Vector3.one * 0.3f, Vector3.one * 1.4f, new Color(1f, 0.9f, 0.5f, 0.7f), 0.25f, 0.2f);

            Begin(0.7f);
        }

        protected override void Tick(float k)
        {
            Vector3 axis = end - start;

            for (int i = 0; i < rings.Count; i++)
            {
                // Each shell lags the previous by 0.12. At k = 0.5, shell 0 is at 0.8 and shell 4
                // at 0.32; shell 4 arrives at k = 1.48 / 1.6 = 0.925.
                float front = Mathf.Clamp01(k * 1.6f - i * 0.12f);
                Vector3 c = start + axis * front;
                // Radius grows from 0.6 × width at the start to 1.3 × width at the end.
                float size = width * (0.6f + front * 0.7f);
                LineRenderer r = rings[i];
                for (int j = 0; j < r.positionCount; j++)
                {
                    // Dividing by positionCount rather than count − 1 leaves the last point short
                    // of the first, and loop closes the gap.
                    float an = j / (float)r.positionCount * Mathf.PI * 2f;
                    r.SetPosition(j, c + (a * Mathf.Cos(an) + b * Mathf.Sin(an)) * size);
                }
                // A shell is invisible before launch (front 0) and after arrival (front 1); in
                // between its alpha is 0.8 × (1 − front).
                Fx.SetLine(r, Fx.MightWind, front > 0f && front < 1f ? (1f - front) * 0.8f : 0f, 0.1f);
            }

            for (int i = 0; i < streaks.Count; i++)
            {
                float an = i / (float)streaks.Count * Mathf.PI * 2f;
                Vector3 off = (a * Mathf.Cos(an) + b * Mathf.Sin(an)) * width * 0.8f;
                float f = Mathf.Clamp01(k * 1.4f);
                // The tail trails the head by 0.35 of the axis; f reaches 1 at k ≈ 0.714.
                streaks[i].SetPosition(0, start + off + axis * Mathf.Max(0f, f - 0.35f));
                streaks[i].SetPosition(1, start + off + axis * f);
                Fx.SetLine(streaks[i], Fx.MightWind, 0.6f * (1f - k), 0.06f);
            }
        }
    }
}
