/*
 * Builds short-lived visual effects: a cloud of cubes that spirals into a point and bursts, rocks
 * that rise, hover, fall and shrink away, a pulsing ring with particles that follows a transform,
 * and a widening circular field with rising motes. UraharaReformFx runs on its own timer, ends
 * itself when a round starts or ends, and destroys its material on the way out. The other three
 * classes build their lines or particles in Init and then pass a duration to Begin. Their Tick
 * methods then read the elapsed time t and the total life, which come from HeroAnim.
 */
using System;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Fourteen cubes start spread around the origin, swirl about the vertical axis and pull into
    /// the center. When Life runs out it emits one burst and destroys itself.
    /// </summary>
    internal class UraharaReformFx : MonoBehaviour
    {
        /// <summary>
        /// Lifetime in seconds; the final burst fires once t reaches it.
        /// </summary>
        private const float Life = 0.9f;
        /// <summary>
        /// Parallel to starts: index i in both lists refers to the same cube.
        /// </summary>
        private readonly System.Collections.Generic.List<Transform> blocks = new System.Collections.Generic.List<Transform>();
        /// <summary>
        /// Each cube's initial local offset, kept so every frame is computed from the start rather
        /// than from the previous frame.
        /// </summary>
        private readonly System.Collections.Generic.List<Vector3> starts = new System.Collections.Generic.List<Vector3>();
        private Material mat;
        private Color c;
        private float t;

        public void Init(Vector3 at, Color c)
        {
            this.c = c;
            transform.position = at;
            mat = SoulReaperDraw.Mat(c);
            // Each cube gets a random direction at a distance of 1 to 1.8, an edge size of 0.06 to
            // 0.14 and a random rotation, and all of them share one material.
            for (int i = 0; i < 14; i++)
            {
                Vector3 r = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(1f, 1.8f);
                Transform b = SoulReaperDraw.Piece(transform, PrimitiveType.Cube, r, Vector3.one * UnityEngine.Random.Range(0.06f, 0.14f), UnityEngine.Random.insideUnitSphere * 180f, mat);
                blocks.Add(b);
                starts.Add(r);
            }
            // Round boundaries kill the effect early; OnDestroy removes both handlers again.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>
        /// Unity's overloaded null check makes a late event on an already destroyed component do
        /// nothing.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life)
            {
                SoulReaperDraw.Burst(transform.position, c, 12, 1.5f, 0.08f, 0.4f);
                Destroy(gameObject);
                return;
            }
            // f is progress from 0 to 1, and e = f² makes the pull-in start slowly and finish
            // fast. At t = 0.45 s, f = 0.5 and e = 0.25, so a cube sits at 75% of its swirled
            // start distance.
            float f = t / Life;
            float e = f * f;
            for (int i = 0; i < blocks.Count; i++)
            {
                Vector3 s = starts[i];
                // The start offset turns about the vertical axis by up to 270 degrees over the
                // lifetime.
                Vector3 u = Quaternion.Euler(0f, f * 270f, 0f) * s;
                blocks[i].localPosition = Vector3.Lerp(u, Vector3.zero, e);
                blocks[i].Rotate(Vector3.one * 400f * Time.deltaTime);
            }
            // Alpha rises from 0.3 and is clamped to 1 from f = 0.7 on.
            if (mat != null) Fx.SetColor(mat, new Color(c.r, c.g, c.b, Mathf.Clamp01(0.3f + f)));
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (mat != null) Destroy(mat);
        }
    }
    /// <summary>
    /// Each rock from the rubble plan rises to a hover height, falls at its own time and bursts on
    /// landing. It then shrinks out of view.
    /// </summary>
    internal class UrarakaMeteorFx : HeroAnim
    {
        private UnityEngine.Vector3 center;
        private float height;
        private FMODUnity.EventReference impact;
        private readonly System.Collections.Generic.List<Piece> pieces = new System.Collections.Generic.List<Piece>();
        private UnityEngine.ParticleSystem sparkle;
        private int sounds;

        public void Init(UnityEngine.Vector3 center, float radius, float seconds, int seed, int rocks, float height, FMODUnity.EventReference impact)
        {
            this.center = center;
            this.height = height;
            this.impact = impact;
            base.transform.position = center;

            // The plan supplies each rock's Offset, Size, Drops and Lands times.
            var plan = UrarakaRubble.Plan(seed, rocks, radius, seconds, height);
            float end = 0f;
            var shared = Solid(Fx.UrarakaRock, 0.02f);
            // A separate generator seeded from seed makes shapes, proportions, rotations and spins
            // repeat for the same seed.
            var rng = new System.Random(seed + 7);
            foreach (var rock in plan)
            {
                UnityEngine.PrimitiveType shape = rng.NextDouble() < 0.5 ? UnityEngine.PrimitiveType.Cube : UnityEngine.PrimitiveType.Sphere;
                var obj = UnityEngine.GameObject.CreatePrimitive(shape);
                var col = obj.GetComponent<UnityEngine.Collider>();
                // The collider is removed so the rocks are purely visual.
                if (col != null) UnityEngine.Object.Destroy(col);
                obj.transform.SetParent(base.transform, false);
                // Width is Size, height is 0.7 to 1.2 times Size and depth is 0.8 to 1.2 times
                // Size.
                obj.transform.localScale = new UnityEngine.Vector3(rock.Size, rock.Size * (0.7f + (float)rng.NextDouble() * 0.5f), rock.Size * (0.8f + (float)rng.NextDouble() * 0.4f));
                obj.transform.rotation = UnityEngine.Quaternion.Euler((float)rng.NextDouble() * 360f, (float)rng.NextDouble() * 360f, 0f);
                obj.GetComponent<UnityEngine.Renderer>().sharedMaterial = shared;
                pieces.Add(new Piece { T = obj.transform, R = rock, Spin = new UnityEngine.Vector3((float)rng.NextDouble() * 200f, (float)rng.NextDouble() * 200f, 0f) });
                // end tracks the latest landing across all rocks.
                end = UnityEngine.Mathf.Max(end, rock.Lands);
            }
            sparkle = Fx.NewParticles(base.transform, "sparkle", 200, -0.3f);
            // Life covers the last landing plus 1.2 s, which includes the 0.5 s hold and 0.5 s
            // shrink that Tick applies after a rock lands.
            Begin(end + 1.2f);
        }

        protected override void Tick(float k)
        {
            foreach (var p in pieces)
            {
                if (p.T == null) continue;
                // up is the hover point above the rock's offset, and ground rests the rock with
                // 0.4 of its size above the center height.
                UnityEngine.Vector3 up = center + p.R.Offset + UnityEngine.Vector3.up * height;
                UnityEngine.Vector3 ground = center + p.R.Offset + UnityEngine.Vector3.up * p.R.Size * 0.4f;

                if (t < p.R.Drops)
                {
                    // The rise always takes 0.5 s from the effect's start, not from each rock's
                    // own time, and eases out. At t = 0.25, f = 0.5 gives e = 0.75. A sine bob of
                    // 0.06, phased by Spin.x, is added on top.
                    float f = UnityEngine.Mathf.Clamp01(t / (0.5f));
                    float e = 1f - (1f - f) * (1f - f);
                    p.T.position = UnityEngine.Vector3.Lerp(ground, up, e) + UnityEngine.Vector3.up * UnityEngine.Mathf.Sin(t * 3f + p.Spin.x) * 0.06f;
                    p.T.Rotate(p.Spin * UnityEngine.Time.deltaTime * 0.2f);
                    // Each hovering rock emits a sparkle on about a quarter of frames.
                    if (sparkle != null && UnityEngine.Random.value < 0.25f)
                        Fx.Emit(sparkle, p.T.position + UnityEngine.Random.insideUnitSphere * p.R.Size,
                            UnityEngine.Random.insideUnitSphere * 0.3f, 0.07f, 0.5f,
                            UnityEngine.Random.value < 0.5f ? Fx.UrarakaPink : Fx.UrarakaPale);
                }
                else if (t < p.R.Lands)
                {
                    // The span is floored at 0.05 s, so Drops equal to Lands cannot divide by
                    // zero. The f² term makes the fall speed up.
                    float f = UnityEngine.Mathf.Clamp01((t - p.R.Drops) / UnityEngine.Mathf.Max(0.05f, p.R.Lands - p.R.Drops));
                    p.T.position = UnityEngine.Vector3.Lerp(up, ground, f * f);
                    p.T.Rotate(p.Spin * UnityEngine.Time.deltaTime);
                }
                else
                {
                    // Landed makes the burst, ring and sound happen only once per rock.
                    if (!p.Landed)
                    {
                        p.Landed = true;
                        p.LandedAt = t;
                        p.T.position = ground;
                        HeroDraw.Burst(ground, new UnityEngine.Color(0.6f, 0.55f, 0.5f, 0.8f), 10, 2.2f, 0.14f, 0.5f, 2f);
                        HeroDraw.Ring(ground - UnityEngine.Vector3.up * p.R.Size * 0.35f, UnityEngine.Vector3.up, 0.1f, 1.1f,
                            Fx.UrarakaPink, 0.06f, 0.35f);
                        // Only every third landing plays the sound: counts 0, 3 and 6 are the
                        // first, fourth and seventh landings.
                        if (sounds++ % 3 == 0) Fx.PlaySound(impact, ground);
                    }
                    // a stays 1 for 0.5 s after landing and then drops to 0 over the next 0.5 s.
                    // For example, 0.75 s after landing gives a = 0.5.
                    float a = UnityEngine.Mathf.Clamp01(1f - (t - p.LandedAt - 0.5f) / 0.5f);
                    // The normalized current scale keeps the rock's proportions while its
                    // magnitude shrinks, floored at 0.001.
                    p.T.localScale = p.T.localScale.normalized * UnityEngine.Mathf.Max(0.001f, p.R.Size * 1.2f * a);
                }
            }
        }

        /// <summary>
        /// Per-rock state: its transform, its planned timings and whether and when it landed.
        /// </summary>
        private class Piece
        {
            public UnityEngine.Transform T;
            public UrarakaRubble.Rock R;
            public UnityEngine.Vector3 Spin;
            public bool Landed;
            public float LandedAt;
        }
    }
    /// <summary>
    /// A ring at foot level and rising particles follow the target, fading in and out, and the
    /// effect ends early if the target is destroyed.
    /// </summary>
    internal class UrarakaGlowFx : HeroAnim
    {
        private UnityEngine.Transform target;
        private float size;
        private UnityEngine.LineRenderer ring;
        private UnityEngine.ParticleSystem ps;

        public void Init(UnityEngine.Transform target, float seconds, float size)
        {
            this.target = target;
            this.size = size;
            ps = Fx.NewParticles(base.transform, "glow", 120, -0.2f);
            ring = Line("ring", 32, true);
            ring.loop = true;
            // The duration is kept between 0.3 and 120 s.
            Begin(UnityEngine.Mathf.Clamp(seconds, 0.3f, 120f));
        }

        protected override void Tick(float k)
        {
            if (target == null) { UnityEngine.Object.Destroy(base.gameObject); return; }
            UnityEngine.Vector3 c = target.position;
            // Fades in over the first 0.3 s and out over the last 0.6 s, and the product keeps
            // whichever fade is lower.
            float show = UnityEngine.Mathf.Clamp01((life - t) / 0.6f) * UnityEngine.Mathf.Clamp01(t / 0.3f);

            // The radius is 0.55 times size and wobbles by ±0.05.
            float r = 0.55f * size + UnityEngine.Mathf.Sin(t * 4f) * 0.05f;
            for (int i = 0; i < ring.positionCount; i++)
            {
                // Evenly spaced angles, with loop closing the last point back to the first.
                float a = (float)i / ring.positionCount * UnityEngine.Mathf.PI * 2f;
                ring.SetPosition(i, c + new UnityEngine.Vector3(UnityEngine.Mathf.Cos(a) * r, 0.08f, UnityEngine.Mathf.Sin(a) * r));
            }
            Fx.SetLine(ring, Fx.UrarakaPink, 0.7f * show, 0.05f);

            // The chance of emitting this frame falls with show, from at most one in two.
            if (ps != null && UnityEngine.Random.value < 0.5f * show)
            {
                UnityEngine.Vector3 p = c + new UnityEngine.Vector3(
                    UnityEngine.Random.Range(-0.5f, 0.5f) * size,
                    UnityEngine.Random.Range(0f, 1.8f) * size,
                    UnityEngine.Random.Range(-0.5f, 0.5f) * size);
                Fx.Emit(ps, p, UnityEngine.Vector3.up * UnityEngine.Random.Range(0.2f, 0.6f), UnityEngine.Random.Range(0.04f, 0.09f), 0.9f,
                    UnityEngine.Random.value < 0.5f ? Fx.UrarakaPink : Fx.UrarakaPale);
            }
        }
    }
    /// <summary>
    /// A ring grows out to radius with an inner ring sweeping outward repeatedly, while motes rise
    /// inside the disk.
    /// </summary>
    internal class UrarakaFieldFx : HeroAnim
    {
        private UnityEngine.Vector3 center;
        private float radius;
        private UnityEngine.LineRenderer edge;
        private UnityEngine.LineRenderer inner;
        private UnityEngine.ParticleSystem motes;

        public void Init(UnityEngine.Vector3 center, float radius, float seconds)
        {
            this.center = center;
            this.radius = radius;
            base.transform.position = center;
            edge = Line("edge", 64, true);
            edge.loop = true;
            inner = Line("inner", 64, true);
            inner.loop = true;
            motes = Fx.NewParticles(base.transform, "motes", 400, -0.25f);
            HeroDraw.Burst(center + UnityEngine.Vector3.up, Fx.UrarakaPink, 40, 4f, 0.12f, 0.8f, -0.5f, Fx.UrarakaPale);
            // The extra 0.5 s matches the fade window used in Tick.
            Begin(seconds + 0.5f);
        }

        protected override void Tick(float k)
        {
            float open = UnityEngine.Mathf.Clamp01(t / 0.6f);
            float fade = UnityEngine.Mathf.Clamp01((life - t) / 0.5f);
            // The edge opens over 0.6 s with an ease-out; at t = 0.3, open = 0.5 and R = 0.75 ×
            // radius.
            float R = radius * (1f - (1f - open) * (1f - open));

            Circle(edge, R, 0.06f);
            // The inner ring sweeps from half to the full R every 2.5 s, and its alpha below falls
            // as it grows.
            Circle(inner, R * (0.5f + 0.5f * UnityEngine.Mathf.Repeat(t * 0.4f, 1f)), 0.06f);
            Fx.SetLine(edge, Fx.UrarakaPink, 0.8f * fade, 0.09f);
            Fx.SetLine(inner, Fx.UrarakaPale, 0.4f * fade * (1f - UnityEngine.Mathf.Repeat(t * 0.4f, 1f)), 0.05f);

            if (motes == null) return;
            // Up to 6 motes per frame, dropping toward none as fade reaches 0.
            int n = UnityEngine.Mathf.RoundToInt(6f * fade);
            for (int i = 0; i < n; i++)
            {
                // A random point inside the current disk, lifted 0.1 to 2.5 above the center.
                UnityEngine.Vector2 ring = UnityEngine.Random.insideUnitCircle * R;
                UnityEngine.Vector3 p = center + new UnityEngine.Vector3(ring.x, UnityEngine.Random.Range(0.1f, 2.5f), ring.y);
                Fx.Emit(motes, p, UnityEngine.Vector3.up * UnityEngine.Random.Range(0.3f, 0.9f), UnityEngine.Random.Range(0.04f, 0.1f),
                    UnityEngine.Random.Range(0.8f, 1.6f), UnityEngine.Random.value < 0.6f ? Fx.UrarakaPink : Fx.UrarakaPale);
            }
        }

        /// <summary>
        /// Writes evenly spaced points on a horizontal circle around the stored center at height y.
        /// </summary>
        private void Circle(UnityEngine.LineRenderer lr, float r, float y)
        {
            for (int i = 0; i < lr.positionCount; i++)
            {
                float a = (float)i / lr.positionCount * UnityEngine.Mathf.PI * 2f;
                lr.SetPosition(i, center + new UnityEngine.Vector3(UnityEngine.Mathf.Cos(a) * r, y, UnityEngine.Mathf.Sin(a) * r));
            }
        }
    }
}
