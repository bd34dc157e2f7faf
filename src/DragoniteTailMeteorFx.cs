/*
 * Two timed effects: a tail swing and a meteor shower. The swing sweeps a curved pair of lines
 * around the start point, sends a short streak toward the end point and bursts dust once the
 * streak arrives. The shower drops one glowing rock per planned impact and explodes each rock on
 * landing. Both build their visuals and set life in Init, then redraw everything from the elapsed
 * time t in each Tick, so Init must run before the first Tick. Each rock keeps its own Hit flag,
 * so its burst, shake and sound fire once.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class DragoniteTailFx : VenusaurTimedFx
    {
        private Vector3 from;
        private Vector3 to;
        private Vector3 swipe;
        private LineRenderer arc;
        private LineRenderer arc2;
        private LineRenderer trail;
        private ParticleSystem dust;
        private bool landed;

        public void Init(Vector3 from, Vector3 to, Vector3 swipe)
        {
            this.from = from;
            this.to = to;
            // A near-zero swipe cannot be normalized, so the swing falls back to world forward.
            this.swipe = swipe.sqrMagnitude > 0.0001f ? swipe.normalized : Vector3.forward;
            life = 0.9f;
            arc = Line("arc", 24);
            arc2 = Line("arc2", 24);
            trail = Line("trail", 2);
            dust = Fx.NewParticles(transform, "dust", 120, 0.6f);
        }

        protected override void Tick(float k)
        {
            // side is horizontal and perpendicular to the swipe, and the arc is laid out in the
            // plane of side and swipe around from.
            Vector3 side = Vector3.Cross(Vector3.up, swipe).normalized;
            float sweep = Mathf.Clamp01(t / 0.18f);
            int count = arc.positionCount;
            for (int i = 0; i < count; i++)
            {
                float p = i / (float)(count - 1);
                // Angles run from -1.2 to 1.2 radians and open fully over the first 0.18 of t. At
                // a = 0 a point sits 1.6 behind from along the swipe; at a = 1.2 it is about 1.49
                // to the side and 0.58 behind.
                float a = Mathf.Lerp(-1.2f, 1.2f, p * sweep);
                Vector3 pos = from + Vector3.up * 0.2f
                    + (side * Mathf.Sin(a) - swipe * Mathf.Cos(a)) * 1.6f;
                arc.SetPosition(i, pos);
                arc2.SetPosition(i, pos + Vector3.up * 0.15f);
            }
            // The arcs stay at full strength until t = 0.2 and reach zero at t = 0.6.
            float fade = 1f - Mathf.Clamp01((t - 0.2f) / 0.4f);
            Fx.SetLine(arc, Fx.DragoniteOrange, fade, 0.35f);
            Fx.SetLine(arc2, Fx.DragoniteTeal, fade * 0.7f, 0.12f);

            // d runs from 0 to 1 between t = 0.12 and t = 0.42. The trail's back end lags 0.35 of
            // the path, so at d = 0.5 it spans 0.15 to 0.5 of the way from from to to.
            float d = Mathf.Clamp01((t - 0.12f) / 0.30f);
            trail.SetPosition(0, Vector3.Lerp(from, to, Mathf.Max(0f, d - 0.35f)) + Vector3.up);
            trail.SetPosition(1, Vector3.Lerp(from, to, d) + Vector3.up);
            Fx.SetLine(trail, Fx.DragoniteOrange, (1f - k) * 0.8f, 0.5f);

            // landed limits the 30-particle dust burst to the first tick on which d reaches 1.
            if (!landed && d >= 1f)
            {
                landed = true;
                for (int i = 0; i < 30; i++)
                    Fx.Emit(dust, to + Vector3.up * 0.3f,
                        UnityEngine.Random.insideUnitSphere * 3f + Vector3.up * 2f,
                        UnityEngine.Random.Range(0.1f, 0.25f), 0.7f, Fx.DustColor);
            }
        }
    }

    internal class DragoniteMeteorFx : VenusaurTimedFx
    {
        private class Rock
        {
            public Vector3 Land;
            public Vector3 Start;
            public float At;
            public Transform Body;
            public LineRenderer Tail;
            public bool Hit;
        }

        private readonly List<Rock> rocks = new List<Rock>();
        private ParticleSystem bits;
        private float blast;
        private FMODUnity.EventReference impact;

        public void Init(Vector3 center, float area, int count, float seconds, int seed, float blast, FMODUnity.EventReference impact)
        {
            this.blast = Mathf.Clamp(blast, 0.5f, 8f);
            this.impact = impact;
            bits = Fx.NewParticles(transform, "bits", 800, 0.8f);
            Material core = Mat(Fx.DragoniteMeteorCore);
            float last = 0f;
            // XOR with a fixed constant gives the drift generator a seed that differs from seed
            // but can still be reproduced from it.
            System.Random fallRng = new System.Random(seed ^ 0x5F3759DF);
            // Each plan entry pairs a landing point with its impact time.
            foreach (KeyValuePair<Vector3, float> shot in DragoniteMeteorPlan.Make(center, area, count, seconds, seed))
            {
                Rock r = new Rock { Land = shot.Key, At = shot.Value };
                Vector3 drift = new Vector3((float)fallRng.NextDouble() - 0.5f, 0f, (float)fallRng.NextDouble() - 0.5f) * 10f;
                // Rocks start 22 units up, plus up to 5 units of sideways drift on x and z, so
                // they fall at a slant.
                r.Start = r.Land + Vector3.up * 22f + drift;
                Transform body = new GameObject("rock").transform;
                body.SetParent(transform, false);
                Fx.Part(body, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.7f, Vector3.zero, core);
                r.Body = body;
                // The rock stays hidden until its fall begins in Tick.
                body.gameObject.SetActive(false);
                r.Tail = Line("tail", 2);
                rocks.Add(r);
                if (r.At > last) last = r.At;
            }
            // life covers the latest impact plus 1.2, which leaves time for the final burst to
            // play.
            life = last + 1.2f;
        }

        protected override void Tick(float k)
        {
            foreach (Rock r in rocks)
            {
                // f goes from 0 to 1 over the 0.55 before At. For At = 1.0, f is 0 at t = 0.45 and
                // 1 at t = 1.0.
                float f = (t - (r.At - 0.55f)) / 0.55f;
                if (f < 0f || r.Body == null) continue;
                if (f < 1f)
                {
                    r.Body.gameObject.SetActive(true);
                    // Squaring f makes the rock speed up as it falls; at f = 0.5 it has covered a
                    // quarter of the path.
                    Vector3 pos = Vector3.Lerp(r.Start, r.Land, f * f);
                    r.Body.position = pos;
                    // The tail's back end trails 0.25 of the squared progress behind the rock and
                    // is clamped at the start point.
                    r.Tail.SetPosition(0, Vector3.Lerp(r.Start, r.Land, Mathf.Max(0f, f * f - 0.25f)));
                    r.Tail.SetPosition(1, pos);
                    Fx.SetLine(r.Tail, Fx.DragoniteMeteorGlow, 0.85f, 0.55f);
                    Fx.Emit(bits, pos, UnityEngine.Random.insideUnitSphere,
                        UnityEngine.Random.Range(0.1f, 0.2f), 0.35f, Fx.DragoniteMeteorGlow);
                }
                else if (!r.Hit)
                {
                    r.Hit = true;
                    r.Body.gameObject.SetActive(false);
                    Fx.SetLine(r.Tail, Fx.DragoniteMeteorGlow, 0f, 0f);
                    // Burst speed ranges from 2 to 2 + 2 × blast, plus a fixed upward push of 2;
                    // with blast 3 the range is 2 to 8.
                    for (int p = 0; p < 40; p++)
                        Fx.Emit(bits, r.Land + Vector3.up * 0.3f,
                            UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 2f + blast * 2f) + Vector3.up * 2f,
                            UnityEngine.Random.Range(0.12f, 0.3f), UnityEngine.Random.Range(0.4f, 0.8f),
                            UnityEngine.Random.value < 0.5f ? Fx.DragoniteMeteorCore : Fx.DragoniteMeteorGlow);
                    // When Fx.GamePoof returns false, 20 dust particles are emitted at the landing
                    // point instead.
                    if (!Fx.GamePoof(r.Land + Vector3.up * 0.4f, blast * 0.6f))
                        for (int p = 0; p < 20; p++)
                            Fx.Emit(bits, r.Land, UnityEngine.Random.insideUnitSphere * 2f + Vector3.up, 0.4f, 0.8f, Fx.DustColor);
                    Fx.Shake(r.Land, 16f, 0.12f);
                    Fx.PlaySound(impact, r.Land);
                }
            }
        }
    }
}
