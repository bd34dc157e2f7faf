using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Pure planning for Hyper Beam's meteor storm: landing spots and landing times, with no scene
    /// needed. Meteors are spread evenly over <paramref name="seconds"/> with a little jitter.
    /// </summary>
    internal static class DragoniteMeteorPlan
    {
        /// <summary>Extra time, in seconds, added to every meteor's landing time for its fall.</summary>
        public const float Fall = 0.55f;

        /// <summary>
        /// Pairs of world position and when that meteor lands (in seconds from the start), for
        /// <paramref name="count"/> meteors scattered over a disc of <paramref name="area"/> metres
        /// around <paramref name="center"/>, each grounded on its own.
        /// </summary>
        /// <remarks>
        /// Meteor <c>i</c> of <c>count</c> lands at <c>seconds * i / (count - 1)</c>, plus up to 0.12s of
        /// jitter so they do not sound like an exact metronome, plus <see cref="Fall"/>.
        /// </remarks>
        public static List<KeyValuePair<Vector3, float>> Make(Vector3 center, float area, int count,
                                                              float seconds, int seed)
        {
            // A seeded System.Random, separate from UnityEngine.Random, so a seed reproduces the
            // same spots and times. The draws per meteor, in order, are angle, distance, then
            // jitter. Adding or reordering draws changes every plan for a given seed.
            System.Random r = new System.Random(seed);
            List<KeyValuePair<Vector3, float>> plan = new List<KeyValuePair<Vector3, float>>();
            // Count is clamped to 1–40 meteors.
            count = Mathf.Clamp(count, 1, 40);
            for (int i = 0; i < count; i++)
            {
                double a = r.NextDouble() * Math.PI * 2.0;
                // The square root spreads meteors evenly by area. Without it they would crowd the
                // centre.
                double d = Math.Sqrt(r.NextDouble()) * area;
                Vector3 at = center + new Vector3((float)(Math.Cos(a) * d), 0f, (float)(Math.Sin(a) * d));
                // The ground search starts 2.5 m above the scattered point.
                at = Combat.GroundBelow(at + Vector3.up * 2.5f, null, 8f);
                // With seconds = 4 and count = 5, leads are 0, 1, 2, 3 and 4 s plus jitter, then
                // Fall is added. A single meteor lands at Fall and draws no jitter.
                float lead = count == 1 ? 0f : seconds * i / (count - 1) + (float)r.NextDouble() * 0.12f;
                plan.Add(new KeyValuePair<Vector3, float>(at, lead + Fall));
            }
            return plan;
        }
    }

    /// <summary>
    /// A dash trail from <c>from</c> to <c>to</c> over <c>travel</c> seconds: two streaks stretching
    /// behind a small serpent head, with orange and teal sparks thrown back while it moves. It follows
    /// the caster when there is one and fades out half a second after arriving.
    /// </summary>
    internal class DragoniteRushFx : VenusaurTimedFx
    {
        private Pawn pawn;
        private Vector3 from, to;
        private float travel;
        private LineRenderer streak, streak2, head;
        private ParticleSystem sparks;

        public void Init(Pawn pawn, Vector3 from, Vector3 to, float travel)
        {
            this.pawn = pawn;
            this.from = from;
            this.to = to;
            // The clamp also keeps t / travel below from dividing by zero.
            this.travel = Mathf.Clamp(travel, 0.05f, 3f);
            // lingers half a second after arriving
            life = this.travel + 0.5f;
            streak = Line("streak", 2);
            streak2 = Line("streak2", 2);
            head = Line("head", 25);
            sparks = Fx.NewParticles(transform, "sparks", 250, 0f);
        }

        private Vector3 Where()
        {
            // With a pawn, the head tracks the pawn and from/to only shape the tail and heading.
            return pawn != null ? pawn.transform.position + Vector3.up * 1f
                                : Vector3.Lerp(from, to, Mathf.Clamp01(t / travel)) + Vector3.up * 1f;
        }

        protected override void Tick(float k)
        {
            Vector3 head3 = Where();
            bool onStation = t >= travel;
            // The fade goes from 1 to 0 over the half second after arrival, matching the extra 0.5
            // s in life.
            float onStationFade = onStation ? 1f - Mathf.Clamp01((t - travel) / 0.5f) : 1f;

            // the trail stretches out behind the head as it sweeps on, then stops
            Vector3 tail1 = from + Vector3.up * 1f;
            // Both tails creep toward the head over the full life and reach it as life ends.
            // streak2 starts halfway along.
            streak.SetPosition(0, Vector3.Lerp(tail1, head3, Mathf.Clamp01(t / (travel + 0.5f))));
            streak.SetPosition(1, head3);
            streak2.SetPosition(0, Vector3.Lerp(tail1, head3, 0.5f + 0.5f * Mathf.Clamp01(t / (travel + 0.5f))));
            streak2.SetPosition(1, head3);
            Fx.SetLine(streak, Fx.DragoniteOrange, onStationFade * 0.6f, 1.1f);
            Fx.SetLine(streak2, Fx.DragoniteTeal, onStationFade * 0.8f, 0.5f);

            // a little serpent head at the nose: a cross-section of the run, along its motion
            Vector3 dir = to - from; dir.y = 0f;
            // When from and to coincide horizontally, forward is used instead of normalizing a
            // zero vector.
            Vector3 tangent = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
            Vector3 right = Vector3.Cross(Vector3.up, tangent);
            int count = head.positionCount;
            for (int i = 0; i < count; i++)
            {
                // u runs from -1 to 1 across the points. The middle point sits 0.9 m ahead and the
                // ends sit 0.8 m to each side, forming a V.
                float u = i / (float)(count - 1) * 2f - 1f;
                head.SetPosition(i, head3 + tangent * (0.9f - Mathf.Abs(u) * 0.9f) + right * u * 0.8f
                                     + Vector3.up * Mathf.Sin(t * 30f + u * 3f) * 0.05f);
            }
            Fx.SetLine(head, Fx.DragoniteOrange, onStationFade, 0.12f);

            // sparks left in its wake, orange or teal
            if (!onStation) for (int i = 0; i < 4; i++)
            {
                Fx.Emit(sparks, head3 + UnityEngine.Random.insideUnitSphere * 0.6f,
                    -tangent * UnityEngine.Random.Range(2f, 6f) + UnityEngine.Random.insideUnitSphere,
                    UnityEngine.Random.Range(0.06f, 0.14f), 0.4f,
                    UnityEngine.Random.value < 0.5f ? Fx.DragoniteOrange : Fx.DragoniteTeal);
            }
        }
    }

    /// <summary>
    /// A spiralling column of dark wind bands around a point for <paramref name="seconds"/>, with dust
    /// and tinted leaves thrown around the whole disc.
    /// </summary>
    internal class DragoniteHurricaneFx : VenusaurTimedFx
    {
        private readonly LineRenderer[] bands = new LineRenderer[7];
        private Vector3 at;
        private float radius;
        private ParticleSystem dust;

        public void Init(Vector3 at, float radius, float seconds)
        {
            this.at = at;
            this.radius = Mathf.Clamp(radius, 1f, 20f);
            life = Mathf.Clamp(seconds, 0.5f, 30f) + 0.5f;
            for (int i = 0; i < bands.Length; i++) bands[i] = Line("band" + i, 40);
            dust = Fx.NewParticles(transform, "dust", 500, 0f);
        }

        protected override void Tick(float k)
        {
            float fade = Envelope(k, 0.08f, 0.1f);
            float height = 4.5f;   // spirals up this far, wider as it climbs
            for (int b = 0; b < bands.Length; b++)
            {
                LineRenderer lr = bands[b];
                // Band b starts at b / 7 × 4.5 m, from 0 for the first band up to about 3.86 m for
                // the last.
                float band = b / (float)bands.Length * height;
                int pts = lr.positionCount;
                // The base radius runs from 0.5 at the bottom to 0.55 × radius at the top. The
                // clamp to radius ≥ 1 means it always widens as it climbs.
                float baseY = Mathf.Lerp(0.5f, radius * 0.55f, band / height);
                for (int i = 0; i < pts; i++)
                {
                    float a = i / (float)(pts - 1);
                    // each band turns at its own speed and phase
                    float theta = a * Mathf.PI * 1.6f + t * (6f - b * 0.4f) + b * 1.3f;
                    // Each band rises 1.5 band spacings (about 0.96 m), so neighbouring bands
                    // overlap.
                    float y = band + a * height / bands.Length * 1.5f;
                    float r = baseY * (0.85f + 0.15f * Mathf.Sin(a * 7f + t * 3f));
                    lr.SetPosition(i, at + new Vector3(Mathf.Cos(theta) * r, y, Mathf.Sin(theta) * r));
                }
                Fx.SetLine(lr, Fx.DragoniteWind, fade * 0.55f, 0.07f + 0.03f * (b % 2));
            }

            // leaves and grit flung around across the whole disc, a touch of leaf colour riding
            // along with the dark wind
            for (int i = 0; i < 5; i++)
            {
                float theta = UnityEngine.Random.value * Mathf.PI * 2f;
                float r = UnityEngine.Random.Range(0.4f, radius);
                Vector3 p = at + new Vector3(Mathf.Cos(theta) * r, UnityEngine.Random.Range(0.1f, 2.5f), Mathf.Sin(theta) * r);
                // The tangent follows increasing theta, the same way the bands turn. Speed is 6
                // m/s around, 2.4 m/s up, plus 2 m/s toward the centre.
                Vector3 vel = new Vector3(-Mathf.Sin(theta), 0.4f, Mathf.Cos(theta)) * 6f + (at - p).normalized * 2f;
                Fx.Emit(dust, p, vel, UnityEngine.Random.Range(0.08f, 0.2f), 0.6f,
                    UnityEngine.Random.value < 0.8f ? Fx.DustColor : Fx.VenusaurLeaf);
            }
        }
    }

    /// <summary>
    /// A resting heal: feathers drift down around the caster and a healing ring rises off them
    /// repeatedly for the duration.
    /// </summary>
    internal class DragoniteRoostFx : VenusaurTimedFx
    {
        private Pawn pawn;
        private ParticleSystem feathers;
        private LineRenderer ring;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            life = Mathf.Clamp(seconds, 0.3f, 20f) + 0.6f;
            feathers = Fx.NewParticles(transform, "feathers", 200, 0.05f);
            ring = Line("ring", 33);
            // Init reads pawn without a check, so it needs a non-null pawn. These 24 feathers are
            // the opening burst.
            for (int i = 0; i < 24; i++)
            {
                Fx.Emit(feathers, pawn.transform.position + Vector3.up * UnityEngine.Random.Range(2f, 3f)
                        + UnityEngine.Random.insideUnitSphere * 1.2f,
                    new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), -0.6f, UnityEngine.Random.Range(-0.3f, 0.3f)),
                    UnityEngine.Random.Range(0.1f, 0.18f), UnityEngine.Random.Range(2f, 3f), Fx.DragoniteFeather);
            }
        }

        protected override void Tick(float k)
        {
            if (pawn == null) { Kill(); return; }
            Vector3 o = pawn.transform.position + Vector3.up * 0.05f;
            // The ring repeats every 1.25 s. It rises 0 → 1.8 m, shrinks 0.7 → 0.45 m and fades
            // out at the top.
            float grow = Mathf.Repeat(t * 0.8f, 1f);
            Ring(ring, o + Vector3.up * grow * 1.8f, Vector3.right, Vector3.forward, 0.7f - grow * 0.25f, 0.03f, t * 4f);
            Fx.SetLine(ring, Fx.HealColor, Envelope(k, 0.1f, 0.25f) * (1f - grow), 0.06f);

            // About 30% of frames drop a feather, so the rate follows frame rate.
            if (UnityEngine.Random.value < 0.3f)
            {
                Fx.Emit(feathers, o + Vector3.up * 2.6f + UnityEngine.Random.insideUnitSphere * 1f,
                    Vector3.down * 0.5f, UnityEngine.Random.Range(0.1f, 0.16f), 2f, Fx.DragoniteFeather);
            }
        }
    }
}
