/*
 * Shared colours and two dark effects built on NoelleFxBase. Each Init stores its parameters, sets
 * the base's life, creates its lines and particles, and then calls Hook. Tick then redraws
 * everything from the base class's t. YamiCrescentsFx sweeps three staggered arcs forward along
 * one direction, and YamiHoleFx grows a pulsing sphere ringed by two circles and pulls motes
 * inward.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    internal static class YamiColors
    {
        /// <summary>
        /// Dark fills shapes and smoke, Edge outlines arcs and the inner ring and tints some motes,
        /// and Pale is the faint outer ring.
        /// </summary>
        public static readonly Color Dark = new Color(0.04f, 0.02f, 0.07f, 1f);
        public static readonly Color Edge = new Color(0.55f, 0.35f, 0.85f, 1f);
        public static readonly Color Pale = new Color(0.92f, 0.88f, 1f, 1f);
    }

    /// <summary>Three dark crescent arcs, a fraction apart in time and leaning a touch differently, each one dragging smoke behind it.</summary>
    internal class YamiCrescentsFx : NoelleFxBase
    {
        private readonly List<LineRenderer> cores = new List<LineRenderer>();
        private readonly List<LineRenderer> edges = new List<LineRenderer>();
        /// <summary>
        /// Arc a leans tilts[a] degrees about the travel direction and starts delays[a] seconds
        /// late.
        /// </summary>
        private readonly float[] tilts = { -25f, 0f, 22f };
        private readonly float[] delays = { 0f, 0.06f, 0.12f };
        private Vector3 start;
        private Vector3 dir;
        private float reach;
        private float width;
        private ParticleSystem smoke;
        /// <summary>
        /// Each arc covers the full reach in 0.3 s and then fades over 0.35 s; the last ends at
        /// 0.12 + 0.3 + 0.35 = 0.77 s, inside the 0.92 s life.
        /// </summary>
        private const float Flight = 0.3f;

        public void Init(Vector3 start, Vector3 dir, float reach, float width)
        {
            this.start = start;
            // A near-zero direction falls back to world forward.
            this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
            this.reach = reach;
            this.width = width;
            life = 0.92f;
            for (int i = 0; i < 3; i++)
            {
                cores.Add(NoelleKit.Line(transform, "core" + i, 15, false, false));
                edges.Add(NoelleKit.Line(transform, "edge" + i, 15, false, true));
            }
            smoke = Fx.NewParticles(transform, "smoke", 160, -0.1f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // The chord is horizontal and at right angles to the flattened direction; it spans the
            // arc side to side.
            Vector3 chord = Vector3.Cross(Vector3.up, NoelleKit.Flat(dir));
            for (int a = 0; a < 3; a++)
            {
                float p = Mathf.Clamp01((t - delays[a]) / Flight);
                float age = t - delays[a];
                // Opacity is 0 before the arc's delay, full while flying, then falls linearly to 0
                // over 0.35 s.
                float fade = age < 0f ? 0f : p < 1f ? 1f : Mathf.Clamp01(1f - (age - Flight) / 0.35f);
                Quaternion tilt = Quaternion.AngleAxis(tilts[a], dir);
                Vector3 c = tilt * chord;
                Vector3 up = tilt * Vector3.up;
                // The three arcs sit 0.15 m below, level with and above the path, as a goes from 0
                // to 2.
                Vector3 center = start + dir * (reach * p) + up * (a - 1) * 0.15f;
                int n = cores[a].positionCount;
                for (int i = 0; i < n; i++)
                {
                    float u = (float)i / (n - 1) * 2f - 1f; // -1 .. 1 along the arc
                    // The ends bend back by u² × width × 0.35: with width 2, the tips sit 1 m to
                    // each side and 0.7 m behind the centre, so the arc bows forward, with a small
                    // vertical jitter.
                    Vector3 point = center + c * (u * width * 0.5f) - dir * (u * u * width * 0.35f) + up * Random.Range(-0.03f, 0.03f);
                    cores[a].SetPosition(i, point);
                    // The edge line runs 0.07 m ahead of the core along the direction of travel.
                    edges[a].SetPosition(i, point + dir * 0.07f);
                }
                cores[a].widthCurve = new AnimationCurve(new Keyframe(0f, 0.02f), new Keyframe(0.5f, 0.28f), new Keyframe(1f, 0.02f));
                Fx.SetLine(cores[a], YamiColors.Dark, 0.92f * fade, 1f);
                Fx.SetLine(edges[a], YamiColors.Edge, 0.9f * fade, 0.05f);
                // While an arc is in flight, each tick has an 80% chance of leaving a smoke puff
                // drifting backwards at 1.5 m/s.
                if (p > 0f && p < 1f && smoke != null && Random.value < 0.8f)
                    Fx.Emit(smoke, center + c * Random.Range(-width * 0.5f, width * 0.5f), -dir * 1.5f + Random.insideUnitSphere * 0.4f,
                        Random.Range(0.2f, 0.45f), 0.7f, new Color(0.06f, 0.03f, 0.1f, 0.6f));
            }
        }
    }

    /// <summary>A dark sphere that opens, pulses and closes again, ringed by two turning circles, with darkness drawn inward from all round.</summary>
    internal class YamiHoleFx : NoelleFxBase
    {
        private Vector3 center;
        private float radius;
        private GameObject sphere;
        private LineRenderer ring;
        private LineRenderer ring2;
        private ParticleSystem motes;

        public void Init(Vector3 center, float radius, float seconds)
        {
            this.center = center;
            this.radius = radius;
            // Life is the requested time, clamped to 0.3–30 s, plus 0.4 s for closing.
            life = Mathf.Clamp(seconds, 0.3f, 30f) + 0.4f;
            transform.position = center;
            sphere = NoelleKit.Shape(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.05f, new Color(0.02f, 0.01f, 0.04f, 0.97f), mats);
            ring = NoelleKit.Line(transform, "ring", 48, true, true);
            ring2 = NoelleKit.Line(transform, "ring2", 48, true, true);
            motes = Fx.NewParticles(transform, "motes", 220, 0f);
            Hook();
        }

        protected override void Tick(float k)
        {
            float open = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.4f));
            float close = Mathf.Clamp01((life - t) / 0.4f);
            // open eases in over the first 0.4 s and close falls linearly over the last 0.4 s;
            // their product scales everything.
            float present = open * close;
            // The sphere peaks at 1.1 m, pulsing ±4%, whatever the radius argument; radius only
            // shapes the motes.
            float r = 1.1f * present * (1f + Mathf.Sin(t * 9f) * 0.04f);
            sphere.transform.localScale = Vector3.one * Mathf.Max(0.01f, r);
            // Both ring axes are tilted 18 degrees and turn about the vertical at 20 degrees per
            // second.
            Vector3 axis1 = Quaternion.Euler(18f, t * 20f, 0f) * Vector3.right;
            Vector3 axis2 = Quaternion.Euler(18f, t * 20f, 0f) * Vector3.forward;
            NoelleKit.Circle(ring, center, r * 1.6f, axis1, axis2, t * 6f, 0.07f, 5);
            NoelleKit.Circle(ring2, center, r * 2.1f, axis2, -axis1, -t * 4f, 0.1f, 3);
            Fx.SetLine(ring, YamiColors.Edge, 0.85f * present, 0.12f);
            Fx.SetLine(ring2, YamiColors.Pale, 0.4f * present, 0.05f);
            if (motes == null || present <= 0.05f) return;
            for (int i = 0; i < 3; i++) // motes slide in from all round, falling inward and coming around
            {
                Vector3 p = Random.onUnitSphere * radius * Random.Range(0.6f, 1f);
                Vector3 tangent = Vector3.Cross(p, Vector3.up).normalized;
                // Motes start 0.6–1 × radius out and move inward plus sideways around the
                // vertical: at radius 2, a point 2 m out gets (−1.8 inward + 1.2 sideways) / 1.1
                // m/s.
                Vector3 vel = (-p * 0.9f + tangent * radius * 0.6f) / 1.1f;
                Fx.Emit(motes, center + p, vel, Random.Range(0.06f, 0.16f), 1f,
                    Random.value < 0.7f ? new Color(0.1f, 0.05f, 0.18f, 0.8f) : YamiColors.Edge);
            }
        }
    }
}
