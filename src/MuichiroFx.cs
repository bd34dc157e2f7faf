/*
 * Draws the mist-sword visuals as SanjiKitFx components. Each Init clamps its inputs and calls
 * Hook with an explicit lifetime, then creates its lines and particle systems. Each Tick redraws
 * from the elapsed time t. The haze, sweep and mist ticks always return true. The cloak's tick
 * returns false when its pawn is gone or dead, and once its extra second has passed. Shapes come
 * from the SanjiKit helpers, colours from MuichiroColors, and particles are emitted through
 * Fx.Emit.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using YAPYAP;
using FMODUnity;
using Vector3 = UnityEngine.Vector3;
using Color = UnityEngine.Color;
using Random = UnityEngine.Random;
using Quaternion = UnityEngine.Quaternion;
using Mathf = UnityEngine.Mathf;

namespace JujutsuWand
{
    // Palette of the mist-sword effects: white cores, teal rims and pale cyan mist.
    internal static class MuichiroColors
    {
        public static readonly Color Core = new Color(0.95f, 1f, 1f, 1f);       // white core
        public static readonly Color Edge = new Color(0.45f, 0.9f, 0.85f, 1f);  // teal rim
        public static readonly Color Mist = new Color(0.82f, 0.95f, 0.95f, 1f); // pale cyan mist
        public static readonly Color DeepMist = new Color(0.62f, 0.78f, 0.8f, 1f); // deeper mist
    }

    // A flurry of cuts around a point: pale mist fills the volume and pairs of bright arcs flash through it.
    internal class MuichiroHazeFx : SanjiKitFx
    {
        private Vector3 center;
        /// <summary>
        /// radius bounds the volume; every is the spacing in seconds between cuts.
        /// </summary>
        private float radius, every;
        /// <summary>
        /// cuts is the total number of cuts to play; shown counts those already started.
        /// </summary>
        private int cuts, shown;
        /// <summary>
        /// Eight arcs are reused round-robin, and born holds each arc's start time. An initial −10
        /// keeps unused arcs invisible, because their age is far past 0.28 s.
        /// </summary>
        private readonly List<LineRenderer> arcs = new List<LineRenderer>();
        private readonly List<float> born = new List<float>();
        private ParticleSystem haze;

        public void Init(Vector3 center, float radius, int cuts, float every)
        {
            this.center = center;
            this.radius = Mathf.Max(0.5f, radius);
            this.cuts = Mathf.Max(1, cuts);
            this.every = Mathf.Max(0.05f, every);
            transform.position = center;
            // The lifetime covers a 0.2 s lead-in, every·cuts of cutting, and 0.9 s for the last
            // arcs to fade. For example, 6 cuts every 0.1 s gives 1.7 s.
            Hook(0.2f + this.every * this.cuts + 0.9f);
            haze = Particles("haze", 260, -0.02f);
            for (int i = 0; i < 8; i++) { arcs.Add(Line("cut" + i, 14, false)); born.Add(-10f); }
            for (int i = 0; i < 40; i++) Puff(true); // the mist is up before the first cut
        }

        private void Puff(bool burst)
        {
            // spawn inside the volume and glide on the tangent - mist roiling, not erupting
            var pos = center + Random.insideUnitSphere * radius * (burst ? 0.4f : 0.9f);
            // The velocity is horizontal and perpendicular to the offset from the centre, at
            // 1–2.5, so puffs circle the vertical axis.
            var tangent = Vector3.Cross(Vector3.up, pos - center).normalized * Random.Range(1f, 2.5f);
            // Size grows with radius up to a cap reached at radius 4, and alpha is cut to 0.45.
            Fx.Emit(haze, pos, tangent + Random.insideUnitSphere * 0.4f,
                Random.Range(0.6f, 1.3f) * Mathf.Min(1.6f, radius * 0.4f), Random.Range(0.6f, 1.2f),
                Color.Lerp(MuichiroColors.Mist, MuichiroColors.DeepMist, Random.value) * new Color(1f, 1f, 1f, 0.45f));
        }

        private void Cut()
        {
            for (int i = 0; i < 2; i++) // two strikes cross near each other
            {
                // Cut n uses arcs 2n and 2n+1 modulo eight, so the fifth cut reuses arcs 0 and 1.
                int idx = (shown * 2 + i) % arcs.Count;
                var lr = arcs[idx];
                Vector3 axis1, axis2;
                // Each strike lies in a random plane through a point near the centre. It spans
                // 1.6–2.6 rad of a circle 0.6–1 times radius across.
                SanjiKit.Axes(Random.onUnitSphere, out axis1, out axis2);
                float lead = radius * Random.Range(0.6f, 1f);
                float a0 = Random.Range(0f, Mathf.PI * 2f);
                var at = center + Random.insideUnitSphere * radius * 0.25f;
                SanjiKit.Arc(lr, at, lead, axis1, axis2, a0, a0 + Random.Range(1.6f, 2.6f));
                born[idx] = t;
            }
        }

        protected override bool Tick(float k, float dt)
        {
            float end = 0.2f + every * cuts;
            // Mist is topped up, with an 80% chance each frame, only while cuts are still due.
            if (t < end && Random.value < 0.8f) Puff(false);
            // The while loop catches up when one frame covers several cut times. With every 0.1, a
            // frame landing at t = 0.45 starts cuts 0, 1 and 2 together.
            while (shown < cuts && t >= 0.2f + shown * every) { Cut(); shown++; }
            for (int i = 0; i < arcs.Count; i++)
            {
                float age = t - born[i];
                // An arc is fully bright at birth and fades linearly to 0 at 0.28 s, widening from
                // 0.07 as it ages. Even indices are white and odd ones teal.
                float a = age < 0.28f ? 1f - age / 0.28f : 0f;
                Fx.SetLine(arcs[i], i % 2 == 0 ? MuichiroColors.Core : MuichiroColors.Edge, a, 0.07f * (1f + age * 2f));
            }
            return true;
        }
    }

    // A single sweeping slash across the cone in front of the caster, drawn over 0.16 s and then fading.
    internal class MuichiroSweepFx : SanjiKitFx
    {
        private Vector3 origin, fwd;
        private float reach, arc;
        private LineRenderer blade, glow;
        private ParticleSystem wisps;

        public void Init(Vector3 origin, Vector3 dir, float reach, float arc)
        {
            // The arcs are drawn 0.15 m below the passed origin, while the transform stays at the
            // origin itself.
            this.origin = origin - Vector3.up * 0.15f;
            this.fwd = SanjiKit.Flat(dir);
            this.reach = Mathf.Max(1f, reach);
            // arc is clamped to 20–360° and then converted to radians.
            this.arc = Mathf.Clamp(arc, 20f, 360f) * Mathf.Deg2Rad;
            transform.position = origin;
            Hook(0.55f);
            glow = Line("glow", 24, false);
            blade = Line("blade", 24, false);
            wisps = Particles("wisps", 120, -0.05f);
        }

        protected override bool Tick(float k, float dt)
        {
            const float sweepT = 0.16f; // the sword stroke
            // Despite its name, fade is the stroke's progress, rising from 0 to 1 over sweepT.
            float fade = Mathf.Clamp01(t / sweepT);
            var tangent = Vector3.Cross(Vector3.up, fwd).normalized; // crescent side
            // Angles are measured from tangent toward fwd, so π/2 points straight ahead. With an
            // arc of 90°, the sweep runs from 135° to 45°.
            float a0 = Mathf.PI / 2f + arc * 0.5f; // start at the cone's left edge
            float a1 = a0 - arc * fade; // sweep right, across the body
            SanjiKit.Arc(blade, origin, reach * 0.95f, tangent, fwd, a0, a1);
            SanjiKit.Arc(glow, origin, reach * 0.85f, tangent, fwd, a0, a1);
            // Strength stays full while the slash draws, then fades linearly over 0.35 s and
            // reaches 0 at 0.51 s, inside Hook's 0.55 s.
            float fadeOut = fade < 1f ? 1f : 1f - Mathf.Clamp01((t - sweepT) / 0.35f);
            Fx.SetLine(blade, MuichiroColors.Core, fadeOut, 0.08f);
            // The glow sits inside the blade, four times wider and at 60% strength.
            Fx.SetLine(glow, MuichiroColors.Edge, fadeOut * 0.6f, 0.35f);
            if (fade < 1f) // wisps off the moving edge - the slash draws itself
            {
                // The tip is the moving end at angle a1, at 0.9·reach, between the glow and blade
                // radii.
                var tip = origin + (tangent * Mathf.Cos(a1) + fwd * Mathf.Sin(a1)) * reach * 0.9f;
                for (int i = 0; i < 3; i++)
                    Fx.Emit(wisps, tip + Random.insideUnitSphere * 0.2f, Random.insideUnitSphere * 0.5f + Vector3.up * 0.2f,
                        Random.Range(0.25f, 0.5f), 0.6f, MuichiroColors.Mist * new Color(1f, 1f, 1f, 0.5f));
            }
            return true;
        }
    }

    // A mist cloud over an area: an opening burst, then kept topped up for its duration with a faint rim,
    // fading out afterwards.
    internal class MuichiroMistFx : SanjiKitFx
    {
        private Vector3 center;
        private float radius, seconds;
        private bool dense;
        private ParticleSystem mist;
        private LineRenderer rim;

        public void Init(Vector3 center, float radius, float seconds, bool dense)
        {
            this.center = center;
            this.radius = Mathf.Max(1f, radius);
            this.seconds = Mathf.Max(0.5f, seconds);
            this.dense = dense;
            transform.position = center;
            // The lifetime runs two seconds past the duration, which leaves room for the rim's 1.5
            // s fade.
            Hook(this.seconds + 2f);
            mist = Particles("mist", dense ? 900 : 400, -0.01f);
            rim = Line("rim", 48, true);
            // Opening wave fills the volume immediately, then the maintained cloud.
            int burst = dense ? 120 : 50;
            for (int i = 0; i < burst; i++) Puff();
        }

        // Mist hangs low and drifts slowly.
        private void Puff()
        {
            // Positions are uniform over a disc of the given radius. Dense mist stacks up to 3.2 m
            // high, while light mist stays under 1.4 m.
            var h = Random.insideUnitCircle * radius;
            float hang = dense ? Random.Range(0.2f, 3.2f) : Random.Range(0.1f, 1.4f);
            var pos = center + new Vector3(h.x, hang, h.y);
            var drift = new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(0f, 0.12f), Random.Range(-0.4f, 0.4f));
            // Size scales with radius/6, clamped to 0.6–1.6, so a radius-6 cloud uses the base
            // sizes.
            float size = (dense ? Random.Range(1.6f, 3f) : Random.Range(1f, 2f)) * Mathf.Clamp(radius / 6f, 0.6f, 1.6f);
            var col = Color.Lerp(MuichiroColors.Mist, MuichiroColors.DeepMist, Random.value);
            col.a = dense ? 0.55f : 0.35f;
            Fx.Emit(mist, pos, drift, size, Random.Range(1.8f, 2.8f), col);
        }

        protected override bool Tick(float k, float dt)
        {
            if (t < seconds)
            {
                // rate is in puffs per second, scaled by radius/6 within 0.5–2.5.
                float rate = (dense ? 140f : 55f) * Mathf.Clamp(radius / 6f, 0.5f, 2.5f);
                // Adding Random.value before flooring dithers the fraction. At 55 per second and
                // 60 fps, that is 0.92 per frame, so a puff spawns on about 92% of frames. The cap
                // of 40 limits bursts after long frames.
                int spawn = Mathf.Min(40, Mathf.FloorToInt(rate * dt + Random.value));
                for (int i = 0; i < spawn; i++) Puff();
            }
            // The rim fades in over 0.5 s, holds, then fades out over 1.5 s after seconds.
            float alive = t < seconds ? Mathf.Clamp01(t * 2f) : 1f - Mathf.Clamp01((t - seconds) / 1.5f);
            SanjiKit.Circle(rim, center + Vector3.up * 0.08f, radius, Vector3.right, Vector3.forward, t * 0.3f, 0.04f, 7);
            Fx.SetLine(rim, MuichiroColors.Edge, alive * 0.35f, 0.06f);
            return true;
        }
    }

    // Mist wisps orbiting the pawn's body for the given duration.
    internal class MuichiroCloakFx : SanjiKitFx
    {
        private Pawn pawn;
        private float seconds;
        private ParticleSystem wisps;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // The duration is floored at 0.5 s, and the hook runs one second longer.
            this.seconds = Mathf.Max(0.5f, seconds);
            Hook(this.seconds + 1f);
            wisps = Particles("wisps", 220, -0.03f);
        }

        protected override bool Tick(float k, float dt)
        {
            if (pawn == null || pawn.IsDead) return false;
            transform.position = pawn.transform.position;
            if (t < seconds)
            {
                // swirl around the body, three wisps a frame
                for (int i = 0; i < 3; i++)
                {
                    float a = Random.Range(0f, Mathf.PI * 2f);
                    // Each wisp starts 0.35–0.8 m out on a random bearing and 0.1–1.9 m above the
                    // pawn's pivot.
                    var at = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * Random.Range(0.35f, 0.8f) + Vector3.up * Random.Range(0.1f, 1.9f);
                    // A horizontal tangent velocity of 0.9 sends each wisp circling the body.
                    var vel = Vector3.Cross(Vector3.up, at).normalized * 0.9f; // orbit
                    var col = MuichiroColors.Mist;
                    col.a = 0.4f;
                    Fx.Emit(wisps, pawn.transform.position + at, vel, Random.Range(0.3f, 0.7f), 0.9f, col);
                }
            }
            // No wisps spawn after seconds, but the tick keeps returning true for one more second,
            // matching the hook length.
            return t < seconds + 1f;
        }
    }
}
