using System;
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// The scroll laid out in the air: a paper strip much wider than it stands, with a roller at each end that moves
    /// apart as it opens and closes again at the end. On the page the strokes of the chosen style are drawn one after
    /// another, and the ink lifts off in drops when the technique closes.
    /// </summary>
    internal class SaiScrollFx : MonoBehaviour
    {
        private readonly List<LineRenderer> strokes = new List<LineRenderer>();
        private readonly List<Vector3[]> shapes = new List<Vector3[]>();
        private readonly List<Material> mats = new List<Material>();

        private float duration;
        private float t;
        private Transform paper;
        private Transform leftRoll, rightRoll;
        private Transform ink;
        private ParticleSystem drops;
        private bool lifted;

        // THE STRIP, FLAT BESIDE ITSELF — PAPER RUNS ACROSS, THE WRITING UP THE LENGTH.
        private const float Length = 1.5f;
        private const float Width = 0.38f;

        public void Init(Vector3 center, float yaw, int style, float duration, int count)
        {
            this.duration = duration;
            transform.position = center;

            // THE STRIP IS TILTED SLIGHTLY TOWARD THE VIEWER. THE ROLLERS RUN ALONG IT.
            transform.rotation = Quaternion.Euler(-12f, yaw, 0f);
            Material paperMat = Fx.Solid(Fx.SaiPaper, 0.06f);
            Material woodMat = Fx.Solid(new Color(0.32f, 0.2f, 0.11f, 1f), 0.04f);
            Material capMat = Fx.Solid(new Color(0.55f, 0.12f, 0.1f, 1f), 0.05f);
            mats.Add(paperMat); mats.Add(woodMat); mats.Add(capMat);

            paper = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero,
                new Vector3(0.01f, 0.008f, Width), Vector3.zero, paperMat).transform;
            leftRoll = Roller(woodMat, capMat);
            rightRoll = Roller(woodMat, capMat);

            // THE INK LAYER THE STROKES HANG FROM, AND THE DROPS THAT FALL WHEN THE TECHNIQUE CLOSES.
            ink = new GameObject("ink").transform;
            ink.SetParent(transform, false);
            ink.localPosition = new Vector3(0f, 0.006f, 0f);
            drops = Fx.NewParticles(transform, "drops", 200, 0.6f);

            Draw(style, count);
            Place(0f);
        }

        /// <summary>
        /// THE ROLLER — A WOODEN ROD ACROSS THE PAPER'S WIDTH WITH A CAP AT EACH END.
        /// </summary>
        private Transform Roller(Material wood, Material cap)
        {
            Transform r = new GameObject("roller").transform;
            r.SetParent(transform, false);
            Fx.Part(r, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.045f, 0.2356f, 0.045f), new Vector3(90f, 0f, 0f), wood);
            Fx.Part(r, PrimitiveType.Cylinder, new Vector3(0f, 0f, 0.2394f), new Vector3(0.06f, 0.02f, 0.06f), new Vector3(90f, 0f, 0f), cap);
            Fx.Part(r, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.2394f), new Vector3(0.06f, 0.02f, 0.06f), new Vector3(90f, 0f, 0f), cap);
            return r;
        }

        /// <summary>
        /// THE CHARACTER, AS A TRACE ON THE PLANE. EVERY POINT IS KEPT WITHIN THE PAPER; A SHAPE LARGER THAN THE PAPER WOULD
        /// SPILL OUT THE END AND READ AS A DRAWING GONE WRONG, WHICH IS WHY THE SPIRAL IS TIGHT.
        /// </summary>
        private void Draw(int style, int count)
        {
            switch (style)
            {
                case 0: // WATER — drops of it in a line: two spirals and the tail, then the next run of it
                {
                    for (int i = 0; i < count; i++)
                    {
                        // Writing units spread evenly over ±0.5625, which is Length × 0.75 / 2.
                        // With count 3 they sit at -0.5625, 0 and 0.5625. A count of 1 is centred,
                        // and a count of 0 draws nothing.
                        float cx = (count == 1 ? 0f : Mathf.Lerp(-0.5f, 0.5f, i / (float)(count - 1))) * Length * 0.75f;
                        // At the outer units the spiral reaches 0.16 past cx, for example -0.7225,
                        // and Shape clamps that to the edge at -0.705.
                        Shape(Spiral(new Vector2(cx - 0.07f, 0.04f), 0.09f, 2.2f, 26));
                        Shape(Arc(new Vector2(cx + 0.06f, 0f), 0.12f, 200f, 340f, 14));
                        Shape(Line(new Vector2(cx + 0.00f, -0.05f), new Vector2(cx - 0.02f, -0.14f)));
                        Shape(Line(new Vector2(cx + 0.13f, -0.04f), new Vector2(cx + 0.15f, -0.14f)));
                    }
                }
                break;
                case 1: // FURYAKU — three waving strings running along the strip
                {
                    for (int i = 0; i < 3; i++)
                    {
                        List<Vector2> string2 = new List<Vector2>();
                        for (int k = 0; k <= 30; k++)
                        {
                            float f = k / 30f;
                            // The strings run to ±0.72 along the strip, past the ±0.705 limit, so
                            // their ends are clamped. The rows sit at -0.1, 0 and 0.1 with a 0.04
                            // swing, inside the ±0.171 across.
                            string2.Add(new Vector2(Mathf.Lerp(-0.6f, 0.6f, f) * Length * 0.8f,
                                (i - 1) * 0.10f + Mathf.Sin(f * Mathf.PI * 3f + i) * 0.04f));
                        }
                        Shape(string2.ToArray());
                    }
                }
                break;
                case 2: // HAKU — small circles with a tail each, strewn across the whole paper
                {
                    for (int i = 0; i < 16; i++)
                    {
                        Vector2 c = new Vector2(UnityEngine.Random.Range(-0.45f, 0.45f) * Length, UnityEngine.Random.Range(-0.12f, 0.12f));
                        Shape(Arc(c, 0.03f, 0f, 360f, 10));
                        Shape(Line(c + new Vector2(-0.03f, 0f), c + new Vector2(-0.08f, UnityEngine.Random.Range(-0.03f, 0.03f))));
                    }
                }
                break;
                // Style 3 and any value outside 0 to 2 land here.
                default: // WAKI — two horns over a head, and a stroke below it
                {
                    Shape(Arc(new Vector2(-0.25f, 0.02f), 0.28f, 20f, 160f, 16));
                    Shape(Arc(new Vector2(0.25f, 0.02f), 0.28f, 20f, 160f, 16));
                    Shape(Arc(new Vector2(0f, -0.02f), 0.07f, 0f, 360f, 14));
                    Shape(Line(new Vector2(0f, -0.09f), new Vector2(0f, -0.16f)));
                }
                break;
            }
        }

        /// <summary>
        /// n must be at least 2, since each step divides by n - 1. The radius grows from a fifth of
        /// r at the first point to r at the last.
        /// </summary>
        private static Vector2[] Spiral(Vector2 c, float r, float turns, int n)
        {
            Vector2[] arr = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                float k = i / (float)(n - 1);
                float a = k * turns * Mathf.PI * 2f;
                arr[i] = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r * (0.2f + 0.8f * k);
            }
            return arr;
        }

        /// <summary>
        /// The same n rule as Spiral applies. Angles are in degrees and run from fromDeg to toDeg
        /// inclusive.
        /// </summary>
        private static Vector2[] Arc(Vector2 c, float r, float fromDeg, float toDeg, int n)
        {
            Vector2[] arr = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                float a = Mathf.Lerp(fromDeg, toDeg, i / (float)(n - 1)) * Mathf.Deg2Rad;
                arr[i] = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
            }
            return arr;
        }

        private static Vector2[] Line(Vector2 a, Vector2 b)
        {
            return new[] { a, Vector2.Lerp(a, b, 0.5f), b };
        }

        /// <summary>
        /// ONE STROKE BECOMES ONE LINE RENDERER, AND THE WIDTH RISES TO 1 EARLY IN THE STROKE AND FALLS AGAIN: A BRUSH COMES
        /// DOWN HEAVILY BEFORE THE ARM LIFTS.
        /// </summary>
        private void Shape(Vector2[] pts2)
        {
            Vector3[] pts = new Vector3[pts2.Length];
            for (int i = 0; i < pts.Length; i++)
            {
                // Points outside the paper are pressed onto its edge rather than dropped. x stays
                // within ±0.705, and the across value stays within ±0.171 of the 0.38 width.
                float px = Mathf.Clamp(pts2[i].x, -(Length / 2f - 0.045f), Length / 2f - 0.045f);
                float pz = Mathf.Clamp(pts2[i].y, -(Width / 2f - 0.019f), Width / 2f - 0.019f);
                // The 2D y becomes local z, across the strip, since the paper lies in the X–Z
                // plane.
                pts[i] = new Vector3(px, 0f, pz);
            }
            LineRenderer lr = Fx.NewLine(ink, "stroke");
            lr.useWorldSpace = false;
            // With TransformZ and the 90° turn about X, the ribbon faces along the paper's normal,
            // so strokes lie flat on the page instead of standing edge-on.
            lr.alignment = LineAlignment.TransformZ;
            lr.positionCount = 0;
            lr.widthMultiplier = 0.018f;
            lr.widthCurve = new AnimationCurve(
                new Keyframe(0f, 0.6f), new Keyframe(0.3f, 1.0f), new Keyframe(1f, 0.35f));
            lr.startColor = Fx.SaiInkColor;
            lr.endColor = Fx.SaiInkColor;
            lr.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);

            // THE RENDERER READS ITS POINTS IN THE COORDINATES OF ITS OWN TRANSFORM, AND THIS ONE'S TRANSFORM IS TURNED
            // TO LIE ON THE PAPER, SO THE POINTS ARE TURNED BACK BY THE SAME AMOUNT.
            Quaternion back = Quaternion.Inverse(lr.transform.localRotation);
            for (int i = 0; i < pts.Length; i++) pts[i] = back * pts[i];

            strokes.Add(lr);
            // strokes and shapes share their index; Update reads shapes[s] for strokes[s].
            shapes.Add(pts);
        }

        // ---------------------------------------------------------------- RUN

        /// <summary>
        /// THE ROLLERS MOVE APART ALONG THE STRIP, THE INK UNDER THEM SHRINKING IN THE MIDDLE — THAT IS THE PAPER
        /// REALLY OPENING RATHER THAN THE MODEL GROWING.
        /// </summary>
        private void Place(float open)
        {
            // OPEN 1 PUTS EACH ROLLER EXACTLY 0.75 FROM THE CENTRE, AT THE PAPER'S EDGE.
            float span = 0.75f * Mathf.Max(0.02f, open);
            // The 0.02 floor keeps the scale above zero. When shut, the paper is 0.03 long with
            // the rollers at ±0.015. The ink takes the same x scale, so the strokes stay squeezed
            // inside the paper.
            paper.localScale = new Vector3(Length * Mathf.Max(0.02f, open), 0.008f, Width);
            leftRoll.localPosition = new Vector3(-span, 0.03f, 0f);
            rightRoll.localPosition = new Vector3(span, 0.03f, 0f);
            leftRoll.localRotation = Quaternion.Euler(0f, 0f, open * 400f);
            rightRoll.localRotation = Quaternion.Euler(0f, 0f, -open * 400f);
            ink.localScale = new Vector3(Mathf.Max(0.02f, open), 1f, 1f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            float total = duration + 0.35f;
            if (t >= total) { Destroy(gameObject); return; }

            // THE ROLLERS MOVE APART, THE WRITING TAKES, THEN THE SCROLL ROLLS UP.
            float open = t < 0.22f ? Smooth(t / 0.22f) : (t > duration ? 1f - Smooth((t - duration) / 0.35f) : 1f);
            Place(open);

            // THE STROKES COME IN ONE AFTER ANOTHER, NOT ALL AT ONCE — THE BODY IS BUILT UP IN FRONT OF THE WATCHER.
            float draw = Mathf.Clamp01((t - 0.15f) / Mathf.Max(0.1f, duration * 0.75f - 0.15f));
            float share = 1f / Mathf.Max(1, strokes.Count);
            for (int s = 0; s < strokes.Count; s++)
            {
                LineRenderer lr = strokes[s];
                if (lr == null) continue;
                // Each stroke starts at s × share × 0.6 of the drawing and takes share × 1.4, so
                // neighbours overlap. With 4 strokes share is 0.25: stroke 2 runs from 0.3 to
                // 0.65, and the last ends at 0.8.
                float f = Mathf.Clamp01((draw - s * share * 0.6f) / Mathf.Max(0.05f, share * 1.4f));
                Vector3[] whole = shapes[s];
                int want = Mathf.Clamp(Mathf.CeilToInt(whole.Length * f), 0, whole.Length);
                if (lifted) want = 0;
                // Points are rewritten only when the visible count changes.
                if (lr.positionCount != want)
                {
                    lr.positionCount = want;
                    for (int i = 0; i < want; i++) lr.SetPosition(i, whole[i]);
                }
            }

            // THE INSTANT THE TECHNIQUE CLOSES IS THE INSTANT THE INK LIFTS OFF — AFTER THAT THERE IS NOTHING TO KEEP IT.
            if (!lifted && t >= duration - 0.05f)
            {
                // The lift happens 0.05 s before duration, ahead of the roll-up, and runs once.
                // From the next frame the lifted check empties every stroke.
                lifted = true;
                for (int i = 0; i < 40; i++)
                {
                    Vector3 at = transform.TransformPoint(new Vector3(
                        UnityEngine.Random.Range(-0.45f, 0.45f) * Length, 0.02f, UnityEngine.Random.Range(-0.15f, 0.15f)));
                    Fx.Emit(drops, at, Vector3.up * UnityEngine.Random.Range(0.8f, 2.4f) + transform.forward * UnityEngine.Random.Range(0.3f, 1.6f)
                        + UnityEngine.Random.insideUnitSphere * 0.4f, UnityEngine.Random.Range(0.03f, 0.08f), UnityEngine.Random.Range(0.4f, 0.8f), Fx.SaiInkColor);
                }
            }
        }

        private static float Smooth(float x) { x = Mathf.Clamp01(x); return x * x * (3f - 2f * x); }

        private void OnDestroy()
        {
            foreach (Material m in mats) if (m != null) Destroy(m);
        }
    }
}
