/*
 * Animates a paper scroll with ink strokes drawn on it over time. Init builds the paper, two
 * rollers and an ink parent. It then fills the index-aligned strokes and shapes lists through Draw
 * and Shape, and starts the scroll closed with Place(0). Each frame Update sets how far the scroll
 * is open and reveals the strokes one after another. Near the end it hides the ink, throws drops,
 * and closes the scroll, and it destroys itself 0.35 s after duration. OnDestroy releases the
 * materials collected in mats.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // A scroll that unrolls while strokes are drawn onto it, then rolls up
    // again and throws off ink drops.
    internal class SaiScrollFx : MonoBehaviour
    {
        /// <summary>
        /// Length runs along local x and Width along local z; stroke coordinates and roller
        /// positions are measured against them.
        /// </summary>
        const float Length = 1.5f, Width = 0.38f;

        /// <summary>
        /// strokes[i] is revealed using the points in shapes[i]; both lists are appended together,
        /// only in Shape.
        /// </summary>
        readonly List<LineRenderer> strokes = new List<LineRenderer>();
        readonly List<Vector3[]> shapes = new List<Vector3[]>();
        readonly List<Material> mats = new List<Material>();
        float duration, t;
        Transform paper, leftRoll, rightRoll, ink;
        ParticleSystem drops;
        bool lifted;

        public void Init(Vector3 center, float yaw, int style, float duration, int count)
        {
            this.duration = duration;
            transform.position = center;
            // Tilted 12° about x so the sheet leans toward the viewer.
            transform.rotation = Quaternion.Euler(-12f, yaw, 0f);

            Material paperMat = Fx.Solid(Fx.SaiPaper, 0.06f);
            Material wood = Fx.Solid(new Color(0.32f, 0.2f, 0.11f), 0.04f);
            Material cap = Fx.Solid(new Color(0.55f, 0.12f, 0.1f), 0.05f);
            mats.Add(paperMat); mats.Add(wood); mats.Add(cap);

            // Starts almost zero-length; Place sets its x scale each frame.
            paper = Fx.Part(transform, PrimitiveType.Cube,
                Vector3.zero, new Vector3(0.01f, 0.008f, Width),
                Vector3.zero, paperMat).transform;
            leftRoll = Roller(wood, cap);
            rightRoll = Roller(wood, cap);

            // Parent of every stroke; Place scales its x with the opening so the ink squeezes
            // along with the paper.
            ink = new GameObject("ink").transform;
            ink.SetParent(transform, false);
            ink.localPosition = new Vector3(0f, 0.006f, 0f);

            drops = Fx.NewParticles(transform, "drops", 200, 0.6f);
            Draw(style, count);
            Place(0f);
        }

        Transform Roller(Material wood, Material cap)
        {
            var t = new GameObject("roller").transform;
            t.SetParent(transform, false);
            // The cylinder is turned 90° about x so its axis runs along z; Unity's 2-unit cylinder
            // at y-scale 0.2356 spans ±0.2356, and the caps at ±0.2394 sit just past its ends.
            Fx.Part(t, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.045f, 0.2356f, 0.045f),
                new Vector3(90f, 0f, 0f), wood);
            Fx.Part(t, PrimitiveType.Cylinder, new Vector3(0f, 0f, 0.2394f), new Vector3(0.06f, 0.02f, 0.06f),
                new Vector3(90f, 0f, 0f), cap);
            Fx.Part(t, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.2394f), new Vector3(0.06f, 0.02f, 0.06f),
                new Vector3(90f, 0f, 0f), cap);
            return t;
        }

        /// <summary>
        /// Points are 2D, with x along the length and y across the width, both centred on the
        /// paper; style 2 is random, and any style above 2 falls to the fixed default figure.
        /// </summary>
        void Draw(int style, int count)
        {
            switch (style)
            {
                case 0:
                    for (int i = 0; i < count; i++)
                    {
                        // Motifs are spread evenly over 75% of the length; count 1 centres at 0,
                        // count 3 gives x = −0.5625, 0 and 0.5625, and count ≤ 0 draws nothing.
                        float x = (count == 1 ? 0f : Mathf.Lerp(-0.5f, 0.5f, i / (float)(count - 1))) * Length * 0.75f;
                        Shape(Spiral(new Vector2(x - 0.07f, 0.04f), 0.09f, 2.2f, 26));
                        Shape(Arc(new Vector2(x + 0.06f, 0f), 0.12f, 200f, 340f, 14));
                        Shape(Line(new Vector2(x + 0f, -0.05f), new Vector2(x - 0.02f, -0.14f)));
                        Shape(Line(new Vector2(x + 0.13f, -0.04f), new Vector2(x + 0.15f, -0.14f)));
                    }
                    break;
                case 1: // three wavy horizontal lines
                    for (int i = 0; i < 3; i++)
                    {
                        var pts = new List<Vector2>();
                        for (int s = 0; s <= 30; s++)
                        {
                            float f = s / 30f;
                            // Rows sit at y = −0.1, 0 and 0.1; x reaches ±0.72, past the ±0.705
                            // limit in Shape, so the ends get clamped.
                            pts.Add(new Vector2(Mathf.Lerp(-0.6f, 0.6f, f) * Length * 0.8f,
                                (i - 1) * 0.1f + Mathf.Sin(f * Mathf.PI * 3f + i) * 0.04f));
                        }
                        Shape(pts.ToArray());
                    }
                    break;
                case 2: // small scattered forms
                    for (int i = 0; i < 16; i++)
                    {
                        // Centres fall within ±0.675 along the length and ±0.12 across it,
                        // different on each call.
                        var c = new Vector2(Random.Range(-0.45f, 0.45f) * Length, Random.Range(-0.12f, 0.12f));
                        Shape(Arc(c, 0.03f, 0f, 360f, 10));
                        Shape(Line(c + new Vector2(-0.03f, 0f), c + new Vector2(-0.08f, Random.Range(-0.03f, 0.03f))));
                    }
                    break;
                default: // two arcs, a circle and a line
                    Shape(Arc(new Vector2(-0.25f, 0.02f), 0.28f, 20f, 160f, 16));
                    Shape(Arc(new Vector2(0.25f, 0.02f), 0.28f, 20f, 160f, 16));
                    Shape(Arc(new Vector2(0f, -0.02f), 0.07f, 0f, 360f, 14));
                    Shape(Line(new Vector2(0f, -0.09f), new Vector2(0f, -0.16f)));
                    break;
            }
        }

        /// <summary>
        /// The radius grows from 0.2·r to r over the turns; n needs to be at least 2 so that i/(n −
        /// 1) is defined.
        /// </summary>
        static Vector2[] Spiral(Vector2 c, float r, float turns, int n)
        {
            var pts = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                float a = i / (float)(n - 1);
                float th = a * turns * Mathf.PI * 2f;
                pts[i] = c + new Vector2(Mathf.Cos(th), Mathf.Sin(th)) * r * (0.2f + 0.8f * a);
            }
            return pts;
        }

        /// <summary>
        /// Angles are in degrees, counterclockwise from +x, with n points from fromDeg to toDeg
        /// inclusive.
        /// </summary>
        static Vector2[] Arc(Vector2 c, float r, float fromDeg, float toDeg, int n)
        {
            var pts = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                float a = Mathf.Lerp(fromDeg, toDeg, i / (float)(n - 1)) * Mathf.Deg2Rad;
                pts[i] = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
            }
            return pts;
        }

        static Vector2[] Line(Vector2 a, Vector2 b)
        {
            // The midpoint gives a straight line three points, so the reveal can show it half
            // drawn.
            return new[] { a, Vector2.Lerp(a, b, 0.5f), b };
        }

        void Shape(Vector2[] pts2)
        {
            var pts = new Vector3[pts2.Length];
            for (int i = 0; i < pts.Length; i++)
            {
                // Keeps points inside the sheet: x within ±0.705 and y within ±0.171.
                float u = Mathf.Clamp(pts2[i].x, -Length / 2f + 0.045f, Length / 2f - 0.045f);
                float v = Mathf.Clamp(pts2[i].y, -Width / 2f + 0.019f, Width / 2f - 0.019f);
                pts[i] = new Vector3(u, 0f, v);
            }
            var ls = Fx.NewLine(ink, "stroke");
            ls.useWorldSpace = false;
            // With the line turned 90° about x and aligned to its own z, the ribbon lies flat on
            // the paper. Local positions are then rotated again, so each point is stored
            // pre-multiplied by the inverse and still lands at (u, 0, v) under ink.
            ls.alignment = LineAlignment.TransformZ;
            // Starts empty, so no stroke shows until Update reveals it.
            ls.positionCount = 0;
            ls.widthMultiplier = 0.018f;
            ls.widthCurve = new AnimationCurve(new Keyframe(0f, 0.6f), new Keyframe(0.3f, 1f), new Keyframe(1f, 0.35f));
            ls.startColor = Fx.SaiInkColor; ls.endColor = Fx.SaiInkColor;
            ls.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            var inv = Quaternion.Inverse(ls.transform.localRotation);
            for (int i = 0; i < pts.Length; i++) pts[i] = inv * pts[i];
            strokes.Add(ls);
            shapes.Add(pts);
        }

        /// <summary>
        /// open runs 0–1 with a floor of 0.02 so scales never reach zero; at open 0.5 the paper is
        /// 0.75 long, the rollers sit at ±0.375 and are turned ±200°.
        /// </summary>
        void Place(float open)
        {
            float rollX = Length / 2f * Mathf.Max(0.02f, open);
            paper.localScale = new Vector3(Length * Mathf.Max(0.02f, open), 0.008f, Width);
            leftRoll.localPosition = new Vector3(-rollX, 0.03f, 0f);
            rightRoll.localPosition = new Vector3(rollX, 0.03f, 0f);
            leftRoll.localRotation = Quaternion.Euler(0f, 0f, open * 400f);
            rightRoll.localRotation = Quaternion.Euler(0f, 0f, -open * 400f);
            ink.localScale = new Vector3(Mathf.Max(0.02f, open), 1f, 1f);
        }

        void Update()
        {
            t += Time.deltaTime;
            float total = duration + 0.35f;
            if (t >= total) { Destroy(gameObject); return; }

            // Smoothstep opening over 0.22 s, held fully open until duration, then smoothstep
            // closing over 0.35 s.
            float open = t < 0.22f ? Smooth(t / 0.22f)
                : t > duration ? 1f - Smooth((t - duration) / 0.35f) : 1f;
            Place(open);

            // draw rises from 0 at t = 0.15 to 1 at 0.75·duration, with the span floored at 0.1;
            // for duration 2 it completes at t = 1.5.
            float draw = Mathf.Clamp01((t - 0.15f) / Mathf.Max(0.1f, duration * 0.75f - 0.15f));
            float each = 1f / Mathf.Max(1, strokes.Count);
            for (int i = 0; i < strokes.Count; i++)
            {
                var ls = strokes[i];
                if (ls == null) continue;
                // Staggered reveal: stroke i starts when draw reaches 0.6·i·each and takes
                // 1.4·each; with 4 strokes (each = 0.25), stroke 2 runs from draw 0.3 to 0.65.
                float prog = Mathf.Clamp01((draw - i * each * 0.6f) / Mathf.Max(0.05f, each * 1.4f));
                var pts = shapes[i];
                // Rounding up means any progress above zero shows at least one point.
                int n = Mathf.Clamp(Mathf.CeilToInt(pts.Length * prog), 0, pts.Length);
                if (lifted) n = 0;
                // Positions are rewritten only when the visible count changes.
                if (ls.positionCount != n)
                {
                    ls.positionCount = n;
                    for (int k = 0; k < n; k++) ls.SetPosition(k, pts[k]);
                }
            }

            // Runs once, 0.05 s before closing starts; the flag hides every stroke from the next
            // frame and 40 drops are thrown up and forward from the sheet.
            if (!lifted && t >= duration - 0.05f)
            {
                lifted = true;
                for (int i = 0; i < 40; i++)
                {
                    var p = transform.TransformPoint(new Vector3(Random.Range(-0.45f, 0.45f) * Length,
                        0.02f, Random.Range(-Width / 2f + 0.04f, Width / 2f - 0.04f)));
                    Fx.Emit(drops, p, Vector3.up * Random.Range(0.8f, 2.4f) + transform.forward * Random.Range(0.3f, 1.6f)
                        + Random.insideUnitSphere * 0.4f, Random.Range(0.03f, 0.08f), Random.Range(0.4f, 0.8f), Fx.SaiInkColor);
                }
            }
        }

        /// <summary>
        /// Smoothstep with clamped input: 0 → 0, 0.5 → 0.5, 1 → 1, flat at both ends.
        /// </summary>
        static float Smooth(float x) { x = Mathf.Clamp01(x); return x * x * (3f - 2f * x); }

        void OnDestroy()
        {
            // Releases the paper, wood and cap materials that Init created and added to mats.
            foreach (var m in mats) if (m != null) Destroy(m);
        }
    }
}
