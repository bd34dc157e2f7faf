/*
 * Builds four fire effects on NoelleFxBase: a lion figure that runs along a heading and bursts at
 * the end of its travel, staggered rings with a spray of sparks, a ring with embers that follows a
 * Pawn, and waves of lava rings over radial cracks. Each Init stores its inputs, sets life,
 * creates its line renderers and particle systems under the effect's transform, and calls Hook()
 * last, after every child exists. The per-frame shaping happens in the Tick override. Colors come
 * from MereoleonaColors, and impact sounds arrive as FMOD event references.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// A charging flame lion running straight ahead over its travel distance and
    /// bursting where it ends.
    /// </summary>
    internal class MereoleonaLionFx : NoelleFxBase
    {
        /// <summary>
        /// Path of the run: the lion ends at start + dir * travel, and dir is unit length after
        /// Init.
        /// </summary>
        Vector3 start, dir;
        float travel, speed;
        FMODUnity.EventReference impact;
        Transform lion, head;
        LineRenderer tail, mane;
        ParticleSystem fire;
        /// <summary>
        /// Four legs: indices 0 and 1 are the front pair (i &lt; 2), and even indices sit on the
        /// same side (i % 2 == 0).
        /// </summary>
        readonly List<LineRenderer> legs = new List<LineRenderer>();
        /// <summary>
        /// Latches once the run has covered travel; from then on Tick returns straight after the
        /// end check.
        /// </summary>
        bool done;

        public void Init(Vector3 start, Vector3 dir, float travel, float speed, FMODUnity.EventReference impact)
        {
            this.start = start;
            // A near-zero direction falls back to world forward, so dir is always unit length and
            // LookRotation in Tick has a valid axis.
            this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
            this.travel = travel;
            // The 0.5 floor keeps travel / speed finite; a speed of 0 with travel 10 gives a life
            // of 10 / 0.5 + 0.7 = 20.7.
            this.speed = Mathf.Max(0.5f, speed);
            this.impact = impact;
            // Run time plus 0.7 for the burst; travel 12 at speed 8 gives 1.5 + 0.7 = 2.2.
            life = travel / this.speed + 0.7f;

            lion = new GameObject("lion").transform;
            lion.SetParent(transform, false);
            var core = new Color(1f, 0.5f, 0.1f, 0.75f);
            var glow = new Color(1f, 0.85f, 0.4f, 0.85f);
            // The body is stretched along local z (1.9), which the rotation in Tick turns toward
            // dir.
            NoelleKit.Shape(lion, PrimitiveType.Sphere, new Vector3(0f, 1.1f, 0f), new Vector3(0.9f, 0.85f, 1.9f), core, mats);
            // Kept as a Transform because Tick reads its world position to centre the mane.
            head = NoelleKit.Shape(lion, PrimitiveType.Sphere, new Vector3(0f, 1.55f, 1.05f), new Vector3(0.6f, 0.6f, 0.7f), glow, mats).transform;
            NoelleKit.Shape(head, PrimitiveType.Sphere, new Vector3(0f, -0.15f, 0.45f), new Vector3(0.55f, 0.4f, 0.5f), glow, mats);
            // Legs, tail and mane hang off the effect root rather than the lion, so deactivating
            // the lion at the end does not affect them; Tick passes each one zero values
            // separately.
            for (int i = 0; i < 4; i++) legs.Add(NoelleKit.Line(transform, "leg" + i, 3));
            tail = NoelleKit.Line(transform, "tail", 10);
            mane = NoelleKit.Line(transform, "mane", 24, loop: true);
            fire = Fx.NewParticles(transform, "fire", 400, -0.5f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // Distance covered, capped at travel so the body never moves past the end point.
            float d = Mathf.Min(travel, t * speed);
            // Runs once: deactivates the lion, gives every line zero values and fires
            // MereoleonaColors.Burst one unit above the end point with the impact event.
            if (t * speed >= travel && !done)
            {
                done = true;
                lion.gameObject.SetActive(false);
                foreach (var leg in legs) Fx.SetLine(leg, MereoleonaColors.Flame, 0f, 0f);
                Fx.SetLine(tail, MereoleonaColors.Flame, 0f, 0f);
                Fx.SetLine(mane, MereoleonaColors.Flame, 0f, 0f);
                MereoleonaColors.Burst(start + dir * travel + Vector3.up, 2f, impact);
            }
            if (done) return;

            // Gait phase; the bob uses half its rate under Abs, so the body rises twice per sine
            // cycle, up to 0.35 above the path.
            float g = t * 14f;
            float bob = Mathf.Abs(Mathf.Sin(g * 0.5f)) * 0.35f;
            Vector3 b = start + dir * d + Vector3.up * bob;
            lion.position = b;
            // The same half-rate sine rocks the pitch by up to 6 degrees either way.
            lion.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(Mathf.Sin(g * 0.5f) * 6f, 0f, 0f);

            // Right-hand axis for the legs; its length equals the horizontal part of dir.
            Vector3 side = Vector3.Cross(Vector3.up, dir);
            for (int i = 0; i < 4; i++)
            {
                float fz = i < 2 ? 0.65f : -0.6f;
                float lat = i % 2 == 0 ? 0.3f : -0.3f;
                // The hind pair is offset by PI so it swings opposite the front pair, and odd legs
                // lag a further 0.6 rad; leg 3 uses g + PI + 0.6.
                float sw = Mathf.Sin(g + (i < 2 ? 0f : Mathf.PI) + (i % 2) * 0.6f) * 0.45f;
                Vector3 hip = b + Vector3.up * 1f + dir * fz + side * lat;
                // Each leg has three points: a hip one unit above the body, a knee 0.5 below it
                // shifted by half the swing, and a planted foot.
                Vector3 foot = hip + Vector3.down * 0.5f + dir * sw * 0.5f;
                // Feet stay at start.y + 0.05 whatever the bob; the ground height is not sampled
                // along the way.
                Vector3 plant = new Vector3(hip.x, start.y + 0.05f, hip.z) + dir * sw;
                legs[i].SetPosition(0, hip);
                legs[i].SetPosition(1, foot);
                legs[i].SetPosition(2, plant);
                Fx.SetLine(legs[i], MereoleonaColors.Flame, 0.85f, 0.22f);
            }

            int n = tail.positionCount;
            for (int i = 0; i < n; i++)
            {
                // Runs 0 to 1 along the tail; with the 10 points set in Init, step i = 9 gives u =
                // 1.
                float u = (float)i / (n - 1);
                // The root sits 1.2 up and 0.95 behind; the tip sits 1.6 up and 2.05 behind,
                // waving sideways by up to 0.2.
                tail.SetPosition(i, b + Vector3.up * (1.2f + u * 0.4f) - dir * (0.95f + u * 1.1f) + side * Mathf.Sin(u * 4f + t * 10f) * 0.2f);
            }
            // Rebuilt each frame, from 0.15 at the root to 0.3 at the tip.
            tail.widthCurve = AnimationCurve.Linear(0f, 0.15f, 1f, 0.3f);
            Fx.SetLine(tail, MereoleonaColors.Flame, 0.8f, 1f);

            Vector3 hd = head.position;
            NoelleKit.Axes(dir, out var r, out var u2);
            // The mane circle has radius 0.6 and sits 0.15 behind the head, spinning with t * 6.
            NoelleKit.Circle(mane, hd - dir * 0.15f, 0.6f, r, u2, t * 6f, 0.25f, 9);
            Fx.SetLine(mane, MereoleonaColors.Core, 0.9f, 0.2f);

            // When fire is null, emission is skipped and the figure still animates.
            if (fire != null)
            {
                for (int i = 0; i < 6; i++)
                {
                    Vector3 pos = b + Vector3.up * Random.Range(0.6f, 1.7f) + dir * Random.Range(-1f, 1.2f)
                                  + side * Random.Range(-0.4f, 0.4f);
                    // Six particles per frame in a box around the body, each moving up and
                    // backward by 15% of speed; speed 8 gives 1.2 of backward drift.
                    Fx.Emit(fire, pos, Vector3.up * Random.Range(1f, 2.5f) - dir * speed * 0.15f, Random.Range(0.18f, 0.4f),
                        Random.Range(0.3f, 0.6f), MereoleonaColors.Random3());
                }
                // On about 40% of frames a slow particle is also left at ground level under the
                // body.
                if (Random.value < 0.4f)
                    Fx.Emit(fire, new Vector3(b.x, start.y + 0.05f, b.z), Vector3.up * 0.3f, 0.35f, 1.2f, MereoleonaColors.Deep);
            }
        }
    }

    /// <summary>
    /// The lion's landing roar: spreading flame rings and a spray of ember sparks.
    /// </summary>
    internal class MereoleonaRoarFx : NoelleFxBase
    {
        Vector3 at, dir;
        float radius;
        ParticleSystem sparks;
        readonly List<LineRenderer> rings = new List<LineRenderer>();

        public void Init(Vector3 at, Vector3 dir, float radius)
        {
            this.at = at;
            this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
            this.radius = radius;
            // Fixed one-second life whatever the radius.
            life = 1f;
            for (int k = 0; k < 3; k++) rings.Add(NoelleKit.Line(transform, "ring" + k, 48, loop: true));
            sparks = Fx.NewParticles(transform, "sparks", 120, 0.2f);
            // All 60 sparks are emitted once, here in Init; y is scaled by 0.3 before normalizing,
            // so the spray flattens toward the horizontal, and speeds run 0.6 to 1.3 times the
            // radius.
            for (int i = 0; i < 60; i++)
            {
                Vector3 dirOut = Random.onUnitSphere;
                dirOut.y *= 0.3f;
                Fx.Emit(sparks, at, dirOut.normalized * Random.Range(radius * 0.6f, radius * 1.3f),
                    Random.Range(0.05f, 0.12f), 0.8f, MereoleonaColors.Random3());
            }
            Fx.Shake(at, radius * 2f, 0.45f);
            Hook();
        }

        protected override void Tick(float k)
        {
            for (int i = 0; i < rings.Count; i++)
            {
                // Rings start in a stagger: ring i begins once k * 1.4 passes i * 0.15; ring 0 is
                // full at k ≈ 0.71 and ring 2 at (1 + 0.3) / 1.4 ≈ 0.93.
                float p = Mathf.Clamp01(k * 1.4f - i * 0.15f);
                Vector3 r = Vector3.right, u = Vector3.forward;
                if (i == 1) NoelleKit.Axes(dir, out r, out u);
                // Rings 0 and 2 lie flat on world right and forward, with ring 2 sitting 0.9 below
                // the point; ring 1 stands on axes built from dir and slides up to 2 units
                // forward.
                Vector3 origin = at + (i == 1 ? dir * p * 2f : Vector3.down * 0.9f * (i == 2 ? 1f : 0f));
                // The radius grows with sqrt(p), fast at first: p = 0.25 already gives half the
                // radius.
                NoelleKit.Circle(rings[i], origin, radius * Mathf.Sqrt(p), r, u, p * 2f, 0.06f, 11);
                // Alpha and width both shrink as p rises; the width never drops below 0.03.
                Fx.SetLine(rings[i], i == 1 ? MereoleonaColors.Core : MereoleonaColors.Flame,
                    0.8f * (1f - p), 0.15f * (1f - p) + 0.03f);
            }
        }
    }

    /// <summary>
    /// A flame aura ringing its host for a set time, with rising embers.
    /// </summary>
    internal class MereoleonaZoneFx : NoelleFxBase
    {
        Pawn pawn;
        float radius;
        LineRenderer ring;
        ParticleSystem fire;

        public void Init(Pawn pawn, float seconds, float radius)
        {
            this.pawn = pawn;
            this.radius = radius;
            // Host time is clamped to between 0.5 and 600 seconds.
            life = Mathf.Clamp(seconds, 0.5f, 600f);
            ring = NoelleKit.Line(transform, "ring", 40, loop: true);
            fire = Fx.NewParticles(transform, "fire", 300, -0.6f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // Calls Kill and stops when the pawn is missing or dead, even before life runs out.
            if (pawn == null || pawn.IsDead) { Kill(); return; }
            // Fades in over 0.4 and out over the last 0.8; with life 5, t = 4.6 gives 1 * 0.5 =
            // 0.5.
            float fade = Mathf.Clamp01(t / 0.4f) * Mathf.Clamp01((life - t) / 0.8f);
            Vector3 p = pawn.transform.position;
            // The ring sits 0.08 above the pawn, and its radius pulses by 5% either way.
            NoelleKit.Circle(ring, p + Vector3.up * 0.08f, radius * (0.95f + Mathf.Sin(t * 5f) * 0.05f),
                Vector3.right, Vector3.forward, t * 2f, 0.12f, 8);
            Fx.SetLine(ring, MereoleonaColors.Flame, 0.6f * fade, 0.12f);
            if (fire == null) return;
            // Three embers per frame, 0.25 to 0.55 out from the pawn and up to 1.4 high, with
            // alpha scaled by fade.
            for (int i = 0; i < 3; i++)
            {
                float a = Random.value * Mathf.PI * 2f;
                float rr = Random.Range(0.25f, 0.55f);
                Vector3 pos = p + new Vector3(Mathf.Cos(a) * rr, Random.Range(0f, 1.4f), Mathf.Sin(a) * rr);
                Color c = MereoleonaColors.Random3();
                c.a *= 0.8f * fade;
                Fx.Emit(fire, pos, Vector3.up * Random.Range(1f, 2.2f), Random.Range(0.1f, 0.26f), Random.Range(0.3f, 0.6f), c);
            }
        }
    }

    /// <summary>
    /// Eruption: lava rings spreading outward wave by wave over cracked ground,
    /// each wave landing with a shake and a burst of lava.
    /// </summary>
    internal class MereoleonaVolcanoFx : NoelleFxBase
    {
        Vector3 center;
        int waves;
        float width, every;
        FMODUnity.EventReference impact;
        readonly List<LineRenderer> rings = new List<LineRenderer>(), cracks = new List<LineRenderer>();
        ParticleSystem lava;
        int fired;

        public void Init(Vector3 center, int waves, float width, float every, FMODUnity.EventReference impact)
        {
            this.center = center;
            // Waves are clamped to between 1 and 12, and the clamped count sizes both the rings
            // and the life.
            this.waves = Mathf.Clamp(waves, 1, 12);
            this.width = width;
            this.every = every;
            this.impact = impact;
            // A 0.2 lead, one interval per wave and a 1.2 tail; 4 waves every 0.5 give 0.2 + 2 +
            // 1.2 = 3.4.
            life = 0.2f + every * this.waves + 1.2f;

            for (int i = 0; i < this.waves; i++) rings.Add(NoelleKit.Line(transform, "ring" + i, 64, loop: true));
            // The outer reach of the last wave, which is also the length of each crack.
            float span = width * this.waves;
            for (int i = 0; i < 10; i++)
            {
                var lr = NoelleKit.Line(transform, "crack" + i, 8, false, false);
                // Ten cracks at even angles, each jittered by up to 0.2 rad.
                float a = i / 10f * Mathf.PI * 2f + Random.Range(-0.2f, 0.2f);
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Vector3 p = center + Vector3.up * 0.05f;
                for (int j = 0; j < lr.positionCount; j++)
                {
                    lr.SetPosition(j, p);
                    // Each of the 8 steps advances span / 8 along the base heading turned by a
                    // fresh ±30 degrees, so a crack wanders but keeps its overall heading.
                    p += Quaternion.Euler(0f, Random.Range(-30f, 30f), 0f) * dir * (span / lr.positionCount);
                }
                cracks.Add(lr);
            }
            lava = Fx.NewParticles(transform, "lava", 600, 1.4f);
            Fx.Shake(center, span * 2f, 0.5f);
            Hook();
        }

        protected override void Tick(float k)
        {
            float fade = Mathf.Clamp01(t / 0.3f) * Mathf.Clamp01((life - t) / 0.8f);
            // Crack width oscillates between 0.06 and 0.10.
            foreach (var c in cracks) Fx.SetLine(c, MereoleonaColors.Ember, 0.8f * fade, 0.08f + Mathf.Sin(t * 8f) * 0.02f);

            for (int i = 0; i < rings.Count; i++)
            {
                // Ring i starts at 0.2 + i * every, the same moment its wave fires below, and p
                // reaches 1 after 0.7 more.
                float local = 0.2f + i * every;
                float p = (t - local) / 0.7f;
                // Until its start time, the ring gets zero values.
                if (p < 0f) { Fx.SetLine(rings[i], MereoleonaColors.Flame, 0f, 0f); continue; }
                // The radius grows from width * (i + 0.5) to width * (i + 1); with width 2, ring 1
                // goes from 3 to 4.
                float radius = width * (i + 0.5f + Mathf.Clamp01(p) * 0.5f);
                NoelleKit.Circle(rings[i], center + Vector3.up * 0.15f, radius, Vector3.right, Vector3.forward, p, 0.06f, 13);
                // Alpha falls to 0 as p reaches 1 and stays 0 after that.
                Fx.SetLine(rings[i], i % 2 == 0 ? MereoleonaColors.Flame : MereoleonaColors.Core,
                    0.9f * Mathf.Clamp01(1f - p), 0.4f);
            }

            // The wave's moment of impact: sound, shake, and a burst of lava at its radius.
            while (fired < waves && t >= 0.2f + fired * every)
            {
                // The burst radius lies midway in the ring's growth; width 2 for wave 0 gives 1.5.
                float radius = width * (fired + 0.75f);
                // Sound plays only on the first and last wave, so a single wave plays it once.
                if (fired == 0 || fired == waves - 1) Fx.PlaySound(impact, center);
                Fx.Shake(center, width * waves * 2f, 0.3f);
                if (lava != null)
                {
                    // Ten particles per unit of radius, clamped to 20–120; a radius of 1.5 gives
                    // 15, which is raised to 20.
                    int count = Mathf.Clamp(Mathf.RoundToInt(radius * 10f), 20, 120);
                    for (int i = 0; i < count; i++)
                    {
                        float a = Random.value * Mathf.PI * 2f;
                        // Each lava particle is scattered by up to 40% of width inside or outside
                        // the wave's radius.
                        Vector3 pos = center + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * (radius + Random.Range(-width * 0.4f, width * 0.4f));
                        Fx.Emit(lava, pos + Vector3.up * 0.1f, Vector3.up * Random.Range(3f, 7.5f) + Random.insideUnitSphere * 1f,
                            Random.Range(0.12f, 0.32f), Random.Range(0.6f, 1.1f), MereoleonaColors.Random3());
                    }
                }
                // The loop is a while rather than an if, so several waves that fall due within one
                // frame all fire in order.
                fired++;
            }
        }
    }
}
