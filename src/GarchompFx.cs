/*
 * Plans the landing spots and times for a rock slide, and defines four timed ground effects built
 * on VenusaurTimedFx, each of which sets up in Init, sets life and animates in Tick.
 * GarchompSlideFx takes its boulder spots and landing times from GarchompSlidePlan.Make, so the
 * same seed gives the same layout before ground snapping. GarchompMoundFx keeps a static map from
 * each pawn to its one live mound; Begin replaces any existing mound, and OnDestroy clears only
 * its own entry. The quake and pop effects grow rings from a fixed centre and emit dust.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Where and when each stone of a rock slide lands: spread over a disc, one after another.
    internal static class GarchompSlidePlan
    {
        /// <summary>
        /// Fall is both the seconds each stone takes to drop and the earliest landing time, so the
        /// first stone starts falling between t = 0 and 0.08.
        /// </summary>
        public const float Fall = 0.45f;

        /// <summary>
        /// Stone i lands at Fall + 0.09·i plus up to 0.08, so each lands strictly after the one
        /// before; stone 3, for example, lands between 0.72 and 0.80. count is clamped to 1 to 30.
        /// </summary>
        public static List<KeyValuePair<Vector3, float>> Make(Vector3 center, float area, int count, int seed)
        {
            // A seeded System.Random makes the angles, distances and timing jitter repeat for the
            // same seed and count.
            var random = new System.Random(seed);
            var stones = new List<KeyValuePair<Vector3, float>>();
            count = Mathf.Clamp(count, 1, 30);
            for (int i = 0; i < count; i++)
            {
                double angle = random.NextDouble() * Math.PI * 2.0;
                // Taking the square root of a uniform value spreads the points evenly over the
                // disc instead of bunching them at the centre.
                double distance = Math.Sqrt(random.NextDouble()) * area;
                Vector3 land = center + new Vector3(
                    (float)(Math.Cos(angle) * distance),
                    0f,
                    (float)(Math.Sin(angle) * distance));
                land = Combat.GroundBelow(land + Vector3.up * 2f, null, 6f);
                stones.Add(new KeyValuePair<Vector3, float>(land, Fall + i * 0.09f + (float)random.NextDouble() * 0.08f));
            }
            return stones;
        }
    }

    // The ground shakes: rings spread out, cracks fade, dust rises at the edge.
    internal class GarchompQuakeFx : VenusaurTimedFx
    {
        private Vector3 at;
        private float radius;
        private readonly LineRenderer[] rings = new LineRenderer[3];
        private readonly List<LineRenderer> cracks = new List<LineRenderer>();
        private ParticleSystem dust;

        public void Init(Vector3 at, float radius)
        {
            // The centre is raised 0.05 so the lines sit just above the ground.
            this.at = at + Vector3.up * 0.05f;
            this.radius = Mathf.Clamp(radius, 1f, 30f);
            life = 1.4f;
            for (int i = 0; i < rings.Length; i++) rings[i] = Line("ring" + i, 49);
            dust = Fx.NewParticles(transform, "dust", 600, 0.8f);
            // Ten cracks run from the centre at evenly spaced angles, each jittered by ±0.2 rad,
            // and reach 0.8 of the radius. Their sideways wobble grows with distance, so every
            // crack starts exactly at the centre.
            int cracksN = 10;
            for (int i = 0; i < cracksN; i++)
            {
                LineRenderer c = Line("crack" + i, 8);
                float a = i / (float)cracksN * Mathf.PI * 2f + UnityEngine.Random.Range(-0.2f, 0.2f);
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Vector3 sideQ = Vector3.Cross(Vector3.up, dir);
                for (int j = 0; j < 8; j++)
                {
                    float t = j / 7f;
                    c.SetPosition(j, this.at + dir * t * this.radius * 0.8f + sideQ * UnityEngine.Random.Range(-0.3f, 0.3f) * t);
                }
                cracks.Add(c);
            }
            Fx.Shake(at, radius * 2.5f, 0.45f);
        }

        /// <summary>
        /// The rings start 0.15 apart in k and reach full radius at k = 0.625, 0.72 and 0.81,
        /// fading and thinning as they grow. The cracks fade linearly, and during the first half,
        /// dust rises just inside the leading ring.
        /// </summary>
        protected override void Tick(float k)
        {
            for (int i = 0; i < rings.Length; i++)
            {
                float t = Mathf.Clamp01(k * 1.6f - i * 0.15f);
                Ring(rings[i], at, Vector3.right, Vector3.forward, radius * t, 0.04f, i);
                Fx.SetLine(rings[i], Fx.DustColor, (1f - t) * 0.9f, 0.25f * (1f - t * 0.5f));
            }
            foreach (LineRenderer c in cracks) Fx.SetLine(c, Fx.CrackColor, 1f - k, 0.09f);
            if (k < 0.5f)
            {
                for (int i = 0; i < 10; i++)
                {
                    float a = UnityEngine.Random.value * Mathf.PI * 2f;
                    float r = radius * Mathf.Clamp01(k * 1.6f) * UnityEngine.Random.Range(0.8f, 1f);
                    Vector3 from = at + new Vector3(Mathf.Cos(a) * r, 0.1f, Mathf.Sin(a) * r);
                    Fx.Emit(dust, from, Vector3.up * UnityEngine.Random.Range(1f, 3f) + UnityEngine.Random.insideUnitSphere, UnityEngine.Random.Range(0.2f, 0.45f), 0.9f, Fx.DustColor);
                }
            }
        }
    }

    // Boulders fall from above and break into rubble and dust where they land.
    internal class GarchompSlideFx : VenusaurTimedFx
    {
        private readonly List<Rock> rocks = new List<Rock>();
        private ParticleSystem rubble;
        private float rockRadius;
        private EventReference impact;

        private class Rock
        {
            public Transform Body;
            public Vector3 Land;
            public Vector3 Start;
            public float At;
            public Vector3 Spin;
            public bool Hit;
        }

        public void Init(Vector3 center, float area, int count, int seed, float rockRadius, EventReference impact)
        {
            // rockRadius is clamped to 0.4 to 5 before it is used for boulder size and landing
            // height.
            this.rockRadius = Mathf.Clamp(rockRadius, 0.4f, 5f);
            this.impact = impact;
            rubble = Fx.NewParticles(transform, "rubble", 600, 1.2f);
            Material stone = Mat(Fx.GarchompStone), dark = Mat(Fx.GarchompDarkStone);
            float last = 0f;
            var plan = GarchompSlidePlan.Make(center, area, count, seed);
            foreach (KeyValuePair<Vector3, float> s in plan)
            {
                Rock r = new Rock();
                r.Body = new GameObject("boulder").transform;
                r.Body.SetParent(transform, false);
                // Each boulder is a sphere plus two tilted cubes under an empty parent, sized 0.45
                // to 0.65 of rockRadius, and is hidden until its fall starts.
                float size = this.rockRadius * UnityEngine.Random.Range(0.45f, 0.65f);
                Fx.Part(r.Body, PrimitiveType.Sphere, Vector3.zero, new Vector3(1f, 0.85f, 0.95f) * size * 2f, Vector3.zero, stone);
                Fx.Part(r.Body, PrimitiveType.Cube, new Vector3(0.3f, 0.25f, 0f) * size, Vector3.one * size * 0.9f, new Vector3(20f, 35f, 10f), dark);
                Fx.Part(r.Body, PrimitiveType.Cube, new Vector3(-0.25f, -0.1f, 0.3f) * size, Vector3.one * size * 0.7f, new Vector3(-15f, 60f, 25f), stone);
                r.Body.gameObject.SetActive(false);
                r.Land = s.Key;
                r.At = s.Value;
                r.Spin = UnityEngine.Random.onUnitSphere * 400f;
                // The boulder starts 7 above its landing spot, jittered by up to 1.5.
                r.Start = r.Land + Vector3.up * 7f + UnityEngine.Random.insideUnitSphere * 1.5f;
                rocks.Add(r);
                last = Mathf.Max(last, r.At);
            }
            // life runs one second past the last landing, so the rubble can play out.
            life = last + 1f;
        }

        protected override void Tick(float k)
        {
            foreach (Rock r in rocks)
            {
                if (r.Body == null) continue;
                // f is 0 when the fall starts (At - Fall) and 1 at landing. With At = 0.63, the
                // boulder drops from t = 0.18; at t = 0.405, f is 0.5 and it has covered f² = 25%
                // of the way, speeding up like a falling body.
                float f = (t - (r.At - GarchompSlidePlan.Fall)) / GarchompSlidePlan.Fall;
                if (f < 0f) continue;
                if (f < 1f)
                {
                    r.Body.gameObject.SetActive(true);
                    // The end point is raised by 0.4 × rockRadius, so the boulder does not finish
                    // sunk in the ground.
                    r.Body.position = Vector3.Lerp(r.Start, r.Land + Vector3.up * rockRadius * 0.4f, f * f);
                    r.Body.Rotate(r.Spin * UnityEngine.Time.deltaTime, Space.World);
                }
                else if (!r.Hit)
                {
                    // Hit makes the impact run once. The body is hidden, not destroyed, and stays
                    // in the list.
                    r.Hit = true;
                    r.Body.gameObject.SetActive(false);
                    for (int i = 0; i < 18; i++)
                    {
                        Fx.Emit(rubble, r.Land + Vector3.up * 0.3f, UnityEngine.Random.insideUnitSphere * 3f + Vector3.up * 3f, UnityEngine.Random.Range(0.12f, 0.28f), UnityEngine.Random.Range(0.6f, 1f), UnityEngine.Random.value < 0.5f ? Fx.GarchompStone : Fx.GarchompDarkStone);
                    }
                    for (int i = 0; i < 10; i++)
                        Fx.Emit(rubble, r.Land + Vector3.up * 0.2f, UnityEngine.Random.insideUnitSphere * 1.5f + Vector3.up, 0.5f, 0.8f, Fx.DustColor);
                    Fx.Shake(r.Land, 12f, 0.08f);
                    Fx.PlaySound(impact, r.Land);
                }
            }
        }
    }

    // A dirt mound that follows a pawn and turns with it until the timer runs out.
    internal class GarchompMoundFx : VenusaurTimedFx
    {
        /// <summary>
        /// Holds at most one live mound per pawn.
        /// </summary>
        private static readonly Dictionary<Pawn, GarchompMoundFx> Active = new Dictionary<Pawn, GarchompMoundFx>();
        private Pawn pawn;
        private Transform mound;
        private ParticleSystem dirt;

        public static void Begin(Pawn pawn, float seconds)
        {
            End(pawn);
            var fx = new GameObject("MOD_GarchompMound").AddComponent<GarchompMoundFx>();
            fx.Init(pawn, seconds);
            Active[pawn] = fx;
        }

        public static void End(Pawn pawn)
        {
            // Destroy is deferred, so the old mound's OnDestroy runs after Active already holds
            // the new one.
            if (pawn != null && Active.TryGetValue(pawn, out GarchompMoundFx fx) && fx != null) Destroy(fx.gameObject);
            if (pawn != null) Active.Remove(pawn);
        }

        private void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // The mound lasts the clamped seconds plus one more.
            life = Mathf.Clamp(seconds, 0.5f, 60f) + 1f;
            mound = new GameObject("mound").transform;
            mound.SetParent(transform, false);
            Material dirt = Mat(Fx.DirtColor);
            Fx.Part(mound, PrimitiveType.Sphere, Vector3.zero, new Vector3(1.3f, 0.5f, 1.6f), Vector3.zero, dirt);
            Fx.Part(mound, PrimitiveType.Sphere, new Vector3(0.3f, 0.1f, -0.5f), new Vector3(0.6f, 0.3f, 0.7f), Vector3.zero, dirt);
            Fx.Part(mound, PrimitiveType.Sphere, new Vector3(-0.35f, 0.05f, -0.8f), new Vector3(0.5f, 0.22f, 0.5f), Vector3.zero, dirt);
            this.dirt = Fx.NewParticles(transform, "dirt", 300, 1.2f);
        }

        protected override void Tick(float k)
        {
            // The mound ends early once its pawn is gone or dead.
            if (pawn == null || pawn.IsDead) { Kill(); return; }
            Vector3 at = pawn.transform.position;
            // The mound tracks the pawn's position with a 0.03 bob.
            mound.position = at + Vector3.up * (0.05f + Mathf.Sin(t * 14f) * 0.03f);
            Vector3 fwd = DomainHelpers.Flat(pawn.transform.forward);
            // Forward is flattened; when it is near vertical, the mound keeps its last rotation.
            if (fwd.sqrMagnitude > 0.0001f) mound.rotation = Quaternion.LookRotation(fwd.normalized);
            if (UnityEngine.Random.value < 0.7f)
                Fx.Emit(dirt, at + Vector3.up * 0.3f + UnityEngine.Random.insideUnitSphere * 0.4f, UnityEngine.Random.insideUnitSphere * 1.5f + Vector3.up * 1.5f, UnityEngine.Random.Range(0.08f, 0.16f), 0.6f, Fx.DirtColor);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The entry is removed only if it still points to this instance, so a replaced mound
            // does not unregister its successor.
            if (pawn != null && Active.TryGetValue(pawn, out GarchompMoundFx fx) && fx == this) Active.Remove(pawn);
        }
    }

    // Dirt bursts up from a point and a ring spreads out around it.
    internal class GarchompPopFx : VenusaurTimedFx
    {
        private Vector3 at;
        private float radius;
        private ParticleSystem burst;
        private LineRenderer ring;

        public void Init(Vector3 at, float radius)
        {
            this.at = at;
            this.radius = Mathf.Clamp(radius, 0.5f, 12f);
            life = 1f;
            burst = Fx.NewParticles(transform, "burst", 300, 1.4f);
            ring = Line("ring", 33);
            // All 60 particles fire at once, 60% of them dirt and the rest stone.
            for (int i = 0; i < 60; i++)
                Fx.Emit(burst, at + Vector3.up * 0.2f, UnityEngine.Random.insideUnitSphere * 4f + Vector3.up * UnityEngine.Random.Range(4f, 8f), UnityEngine.Random.Range(0.1f, 0.3f), UnityEngine.Random.Range(0.7f, 1.1f), UnityEngine.Random.value < 0.6f ? Fx.DirtColor : Fx.GarchompStone);
            Fx.Shake(at, 12f, 0.2f);
        }

        protected override void Tick(float k)
        {
            // Growing with √k makes the ring spread fast and then slow down: at k = 0.25 it is
            // already at half radius.
            Ring(ring, at + Vector3.up * 0.1f, Vector3.right, Vector3.forward, radius * Mathf.Sqrt(k), 0.05f, 0f);
            Fx.SetLine(ring, Fx.DustColor, 1f - k, 0.3f);
        }
    }
}
