/*
 * Builds the client-side visuals for the mob techniques. Each static method in MobFx returns early
 * when Fx.LineMaterial is null; otherwise it creates a named GameObject, adds one effect component
 * and calls its Init with the technique's parameters. Every component derives from JinwooKitFx,
 * builds its lines, particles or primitives in Init, calls Hook() last, and redraws each frame in
 * its Tick override from the elapsed time t and the k the base passes in. Crush and the pawn-bound
 * effects re-read their anchor every tick, so they follow a moving target. Crush and Barrier play
 * a closing burst from OnDestroy, guarded by a flag so it fires once.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Effects for the mob techniques, drawn from the mod's own lines, particles and primitives.
    internal static class MobFx
    {
        /// <summary>
        /// Two shared tints: Psy, a pale cyan, and Edge, a violet. The effects below alternate them
        /// across rings, arcs and bursts.
        /// </summary>
        public static readonly Color Psy = new Color(0.75f, 0.95f, 1f, 1f);
        public static readonly Color Edge = new Color(0.62f, 0.45f, 1f, 1f);

        /// <summary>
        /// Gives a fully bright, 0.55-saturated colour for any hue. Mathf.Repeat wraps h into
        /// [0,1), so h = 1.3 gives the same colour as 0.3, and callers can pass an ever-growing
        /// time value.
        /// </summary>
        public static Color Hue(float h)
        {
            return Color.HSVToRGB(Mathf.Repeat(h, 1f), 0.55f, 1f);
        }

        /// <summary>
        /// Resolves a network id to a transform. An id of 0 means no target and returns null. The
        /// client spawn table is checked first, then the server table when a server is active, so a
        /// host finds objects either way. An unknown or destroyed identity also returns null, which
        /// lets callers fall back to a fixed point.
        /// </summary>
        public static Transform TargetOf(uint id)
        {
            if (id == 0) return null;
            NetworkIdentity ni;
            if (NetworkClient.spawned.TryGetValue(id, out ni) && ni != null) return ni.transform;
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(id, out ni) && ni != null)
                return ni.transform;
            return null;
        }

        // Crush: rotating rings contracting on the target (or on the fixed point); they burst at the release.
        public static void Crush(uint id, Vector3 at, float delay, EventReference impact)
        {
            if (Fx.LineMaterial == null) return;
            var go = new GameObject("MOD_MobCrush");
            go.AddComponent<MobCrushFx>().Init(id, at, delay, impact);
        }

        // Push: a forward wall of arcs and dust along the cone.
        public static void Push(Vector3 at, Vector3 flat, float range, float width)
        {
            if (Fx.LineMaterial == null) return;
            var go = new GameObject("MOD_MobPush");
            go.AddComponent<MobPushFx>().Init(at, flat, range, width);
        }

        /// <summary>
        /// Pawn-bound factories hand over only the pawn and a duration; the component follows the
        /// pawn itself from then on.
        /// </summary>
        public static void Levitate(Pawn pawn, float seconds)
        {
            if (Fx.LineMaterial == null) return;
            var go = new GameObject("MOD_MobLevitate");
            go.AddComponent<MobLevitateFx>().Init(pawn, seconds);
        }

        public static void Barrier(Pawn pawn, float seconds)
        {
            if (Fx.LineMaterial == null) return;
            var go = new GameObject("MOD_MobBarrier");
            go.AddComponent<MobBarrierFx>().Init(pawn, seconds);
        }

        public static void HundredCharge(Pawn pawn, float seconds)
        {
            if (Fx.LineMaterial == null) return;
            var go = new GameObject("MOD_MobCharge");
            go.AddComponent<MobChargeFx>().Init(pawn, seconds);
        }

        /// <summary>
        /// Blast fixes its own 1.1 s lifetime, so radius only scales the shell, the rings and the
        /// spark speed.
        /// </summary>
        public static void HundredBlast(Vector3 at, float radius)
        {
            if (Fx.LineMaterial == null) return;
            var go = new GameObject("MOD_MobBlast");
            go.AddComponent<MobBlastFx>().Init(at, radius);
        }
    }

    // ---------------- Crush ----------------

    internal class MobCrushFx : JinwooKitFx
    {
        /// <summary>
        /// Network id of the target. When it is 0 or cannot be resolved, the rings stay on the
        /// fixed point in at.
        /// </summary>
        private uint id;
        private Vector3 at;
        private float delay;
        private EventReference impact;
        private readonly List<LineRenderer> rings = new List<LineRenderer>();
        private ParticleSystem motes;
        /// <summary>
        /// Time.time before which no new mote is emitted. This limits motes to one per 0.03 s and
        /// at most one per frame.
        /// </summary>
        private float nextMote;
        /// <summary>
        /// Set once the release has played, so OnDestroy emits it only a single time.
        /// </summary>
        private bool done;

        public void Init(uint id, Vector3 at, float delay, EventReference impact)
        {
            this.id = id;
            this.at = at;
            // delay is floored at 0.1 s so the ease division in Tick never divides by zero; life
            // is set 0.05 s past it.
            this.delay = Mathf.Max(0.1f, delay);
            this.impact = impact;
            this.life = this.delay + 0.05f;
            for (int i = 0; i < 3; i++) rings.Add(Line("ring" + i, 36, true));
            motes = Fx.NewParticles(transform, "motes", 80, 0f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // The target is re-resolved every tick so the rings track it. If it vanishes, at keeps
            // the last known position, and that is also where the release plays.
            var t = MobFx.TargetOf(id);
            if (t != null)
            {
                var npc = t.GetComponent<NpcBehaviour>();
                // NPCs are aimed at their CenterPosition; any other object is aimed 0.6 m above
                // its pivot.
                at = npc != null ? npc.CenterPosition : t.position + Vector3.up * 0.6f;
            }
            transform.position = at;
            // ease runs from 0 to 1 over delay, and squaring it makes the contraction start slowly
            // and then speed up. Halfway through delay, ease² = 0.25, which gives r = 1.7 −
            // 1.35·0.25 ≈ 1.36.
            float ease = Mathf.Clamp01(this.t / delay);
            float r = Mathf.Lerp(1.7f, 0.35f, ease * ease);
            Vector3[] axes = { Vector3.right, Vector3.up, Vector3.forward };
            for (int i = 0; i < rings.Count; i++)
            {
                // Each ring spins at its own rates: ring 0 at 90°/s and 60°/s, ring 1 at 130 and
                // 130, ring 2 at 170 and 200. Each uses a different pair of rotated axes, so the
                // three tumble independently.
                var q = Quaternion.Euler(this.t * (90f + i * 40f), this.t * (60f + i * 70f), i * 60f);
                JinwooKitFx.Ring(rings[i], at, q * axes[i], q * axes[(i + 1) % 3], r, 0f);
                // Ring 1 is violet and the others cyan. Strength grows from 0.4 to 0.9 and width
                // from 0.03 to 0.08 as the rings close in.
                Fx.SetLine(rings[i], i == 1 ? MobFx.Edge : MobFx.Psy, 0.4f + 0.5f * ease, 0.03f + 0.05f * ease);
            }
            if (motes != null && Time.time >= nextMote)
            {
                nextMote = Time.time + 0.03f;
                // Motes start on a shell 1.3 times the current ring radius and move inward at 2.5
                // times their offset, so their speed is 3.25·r and drops as the rings shrink.
                var off = UnityEngine.Random.onUnitSphere * r * 1.3f;
                Fx.Emit(motes, at + off, -off * 2.5f, UnityEngine.Random.Range(0.03f, 0.07f), 0.35f,
                    UnityEngine.Random.value < 0.5f ? MobFx.Psy : MobFx.Edge);
            }
        }

        protected override void OnDestroy()
        {
            // The burst and impact sound play at the last resolved position, whenever the object
            // is destroyed.
            if (!done)
            {
                done = true;
                // The release: a burst and the impact sound.
                JinwooKitBurstFx.Play(at, 1.2f, MobFx.Edge, MobFx.Psy, 26, false);
                Fx.PlaySound(impact, at);
            }
            base.OnDestroy();
        }
    }

    // ---------------- Push ----------------

    // A forward wall of arcs rolling out along the cone, with dust thrown off the ground.
    internal class MobPushFx : JinwooKitFx
    {
        /// <summary>
        /// at is the blast origin; flat is the horizontal heading the cone faces.
        /// </summary>
        private Vector3 at, flat;
        private float range, width;
        private readonly List<LineRenderer> arcs = new List<LineRenderer>();
        private ParticleSystem dust;

        public void Init(Vector3 at, Vector3 flat, float range, float width)
        {
            this.at = at;
            // A near-zero direction falls back to world forward, so the cone always has a heading.
            this.flat = flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.forward;
            this.range = range;
            // width is a half-angle in degrees, clamped to 10–90, so the arcs span at most 180°.
            // For example, width 30 spreads the dust and arcs from −30° to +30° around flat.
            this.width = Mathf.Clamp(width, 10f, 90f);
            life = 0.55f;
            transform.position = at;
            for (int i = 0; i < 5; i++) arcs.Add(Line("arc" + i, 20, false));
            dust = Fx.NewParticles(transform, "dust", 60, 0.2f);
            for (int i = 0; i < 40 && dust != null; i++)
            {
                // crescent along the blast face
                Vector3 face = Quaternion.AngleAxis(UnityEngine.Random.Range(-this.width, this.width),
                    Vector3.up) * this.flat;
                // Dust starts 0.9 m below the origin and 0.5–2 m out along a random heading inside
                // the cone. It is thrown outward at 6–14 with an upward kick of up to 1.5.
                Fx.Emit(dust, at - Vector3.up * 0.9f + face * UnityEngine.Random.Range(0.5f, 2f),
                    face * UnityEngine.Random.Range(6f, 14f) + Vector3.up * UnityEngine.Random.Range(0f, 1.5f),
                    UnityEngine.Random.Range(0.08f, 0.2f), UnityEngine.Random.Range(0.4f, 0.8f),
                    new Color(0.8f, 0.8f, 0.85f, 0.6f));
            }
            Hook();
        }

        protected override void Tick(float k)
        {
            // The wall rolls out over 400 ms, each arc starting a little later at its own height.
            for (int i = 0; i < arcs.Count; i++)
            {
                // Arc i starts i·0.06 s late, so arc 4 begins at 0.24 s. Until its start, r is
                // clamped to 0.
                float delay = i * 0.06f;
                float r = Mathf.Clamp01((t - delay) / 0.4f);
                // 1 − (1 − r)² eases out. At r = 0.5 an arc has already covered 75% of the way
                // from 0.6 to range.
                float reach = Mathf.Lerp(0.6f, range, 1f - (1f - r) * (1f - r)); // ease out
                // Heights step from −0.7 for arc 0 to +0.7 for arc 4, centred on arc 2.
                float lift = (i - 2) * 0.35f;
                var lr = arcs[i];
                for (int s = 0; s < lr.positionCount; s++)
                {
                    // Points spread evenly from −width to +width degrees about flat. Dividing by
                    // positionCount − 1 lands the last point exactly on +width.
                    float f = Mathf.Lerp(-width, width, s / (float)(lr.positionCount - 1));
                    var dir = Quaternion.AngleAxis(f, Vector3.up) * flat;
                    lr.SetPosition(s, at + dir * reach + Vector3.up * lift);
                }
                // Arcs alternate cyan and violet. An arc is invisible before it starts (r = 0) and
                // fades to nothing as it reaches full range (r = 1).
                Fx.SetLine(lr, i % 2 == 0 ? MobFx.Psy : MobFx.Edge, r > 0f ? 0.7f * (1f - r) : 0f, 0.08f);
            }
        }
    }

    // ---------------- Levitate / barrier / charge / blast ----------------

    // Stones orbiting the levitating pawn, with a ring at its feet that fades out over the last second.
    internal class MobLevitateFx : JinwooKitFx
    {
        private Pawn pawn;
        private readonly List<Transform> stones = new List<Transform>();
        private LineRenderer ring;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // The effect lives one second past the levitation. fade stays at 1 until t reaches
            // seconds, then falls to 0 over that extra second.
            life = seconds + 1f;
            var mat = Solid(new Color(0.42f, 0.4f, 0.38f, 1f), 0f);
            for (int i = 0; i < 8; i++)
            {
                // Each stone gets a random size of 0.07–0.16 with a slightly flattened height. It
                // is created at the origin and placed every tick.
                float big = UnityEngine.Random.Range(0.07f, 0.16f);
                stones.Add(Part(transform, PrimitiveType.Cube, Vector3.zero,
                    new Vector3(big, big * 0.8f, big), UnityEngine.Random.rotation.eulerAngles, mat));
            }
            ring = Line("ring", 32, true);
            Hook();
        }

        protected override void Tick(float k)
        {
            // The effect ends as soon as the pawn is missing or dead.
            if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            var at = pawn.transform.position;
            transform.position = at;
            float fade = Mathf.Clamp01((life - t) / 1f);
            for (int i = 0; i < stones.Count; i++)
            {
                // each stone orbits with its own phase and speed, bobbing at its own height
                float speed = 0.8f + i * 0.07f;
                // Stone i orbits 0.9 m out at 0.8 + 0.07·i rad/s with a phase of 0.8·i. The speeds
                // differ, so the stones drift apart over time.
                float a = t * speed + i * 0.8f;
                // Heights cycle through four tiers by i % 4 (0.4, 0.75, 1.1 and 1.45 m), each
                // bobbing ±0.1.
                float h = 0.4f + (i % 4) * 0.35f + Mathf.Sin(t * 2f + i) * 0.1f;
                stones[i].position = at + new Vector3(Mathf.Cos(a) * 0.9f, h, Mathf.Sin(a) * 0.9f);
                // The self-spin uses Time.deltaTime, so it turns at the same rate at any frame
                // rate.
                stones[i].Rotate(30f * Time.deltaTime, 50f * Time.deltaTime, 0f);
            }
            // The ring sits 5 cm above the pawn's pivot, and its radius pulses between 0.55 and
            // 0.65.
            JinwooKitFx.Ring(ring, at + Vector3.up * 0.05f, Vector3.right, Vector3.forward,
                0.6f + Mathf.Sin(t * 3f) * 0.05f, t);
            Fx.SetLine(ring, MobFx.Psy, 0.45f * fade, 0.04f);
        }
    }

    // A translucent bubble around the pawn with two spinning rings; pops with a burst when it ends.
    internal class MobBarrierFx : JinwooKitFx
    {
        private Pawn pawn;
        private Transform bubble;
        private Material skin;
        private LineRenderer a, b;
        /// <summary>
        /// Keeps the pop burst to a single play.
        /// </summary>
        private bool popped;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            life = seconds;
            skin = Mat(new Color(MobFx.Psy.r, MobFx.Psy.g, MobFx.Psy.b, 0.16f));
            // The sphere starts at 0.1 scale and is rescaled every tick.
            bubble = Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f, Vector3.zero, skin);
            a = Line("a", 40, true);
            b = Line("b", 40, true);
            Hook();
        }

        protected override void Tick(float k)
        {
            // A dead or missing pawn destroys the effect. OnDestroy then pops the bubble only if
            // the pawn object still exists.
            if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            var c = pawn.transform.position + Vector3.up * 0.95f;
            transform.position = c;
            float grow = Mathf.Clamp01(t / 0.25f); // balloons out over a quarter second
            // Unity's primitive sphere has a diameter of 1, so the scale is 2·rad. At t = 0.125 s,
            // grow is 0.5 and the bubble is 1.15 across.
            float rad = 1.15f * grow;
            bubble.localScale = Vector3.one * rad * 2f;
            // A shimmer on the bubble's opacity.
            float fade = 0.16f + Mathf.Sin(t * 13f) * 0.03f;
            // Only the alpha shimmers, between 0.13 and 0.19; the RGB stays the Psy tint.
            Fx.SetColor(skin, new Color(MobFx.Psy.r, MobFx.Psy.g, MobFx.Psy.b, fade));
            // Ring a is tilted 20° and spins about the vertical at 60°/s. Ring b tumbles about the
            // x axis at 40°/s. Both use the bubble's radius, so they trace its surface.
            var q = Quaternion.Euler(0f, t * 60f, 20f);
            JinwooKitFx.Ring(a, c, q * Vector3.right, q * Vector3.forward, rad, 0f);
            JinwooKitFx.Ring(b, c, Quaternion.Euler(t * 40f, 0f, 0f) * Vector3.up, Vector3.right, rad, 0f);
            Fx.SetLine(a, MobFx.Psy, 0.6f, 0.035f);
            Fx.SetLine(b, MobFx.Edge, 0.5f, 0.03f);
        }

        protected override void OnDestroy()
        {
            // The burst is centred 1 m above the pawn's pivot.
            if (!popped && pawn != null)
            {
                popped = true;
                JinwooKitBurstFx.Play(pawn.transform.position + Vector3.up, 1.2f,
                    MobFx.Psy, MobFx.Edge, 12, false);
            }
            base.OnDestroy();
        }
    }

    // Charge: 10 colored streaks spiral up around the pawn, tightening and stretching as the charge grows,
    // with a ground ring and motes drawn inward.
    internal class MobChargeFx : JinwooKitFx
    {
        private Pawn pawn;
        private readonly List<LineRenderer> streaks = new List<LineRenderer>();
        private LineRenderer ring;
        private ParticleSystem motes;
        private float nextMote;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // The lifetime is floored at 0.2 s.
            life = Mathf.Max(0.2f, seconds);
            // Each streak is a two-point segment, rebuilt every tick.
            for (int i = 0; i < 10; i++) streaks.Add(Line("streak" + i, 2, false));
            ring = Line("ring", 48, true);
            motes = Fx.NewParticles(transform, "motes", 150, 0f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // Only a missing pawn ends this effect early; unlike levitate and barrier, a dead pawn
            // keeps it running.
            if (pawn == null) { Destroy(gameObject); return; }
            var at = pawn.transform.position;
            transform.position = at;
            for (int i = 0; i < streaks.Count; i++)
            {
                // The ten streaks sit 36° apart and all rotate together at 2.5 rad/s.
                float baseA = (i / (float)streaks.Count) * Mathf.PI * 2f + t * 2.5f;
                float radius = Mathf.Lerp(1.4f, 0.6f, k); // the spiral draws in
                // Each streak climbs from 0 to 2.2 m three times a second and then wraps back.
                // Neighbours are offset by 0.37 of a cycle, so they do not rise in step.
                float climb = Mathf.Repeat(t * 3f + i * 0.37f, 1f) * 2.2f; // they rise toward the head
                var p = at + new Vector3(Mathf.Cos(baseA) * radius, climb, Mathf.Sin(baseA) * radius);
                streaks[i].SetPosition(0, p);
                streaks[i].SetPosition(1, p + Vector3.up * (0.4f + k * 0.8f)); // stretched streaks
                // The hue drifts with time and steps 0.1 per streak, so the ten streaks span the
                // whole colour wheel.
                Fx.SetLine(streaks[i], MobFx.Hue(t * 0.8f + i * 0.1f), 0.5f + 0.5f * k, 0.03f + k * 0.05f);
            }
            // The ground ring trembles at 30 rad/s with an amplitude of 0.05·k, so it shakes
            // harder as k grows.
            JinwooKitFx.Ring(ring, at + Vector3.up * 0.05f, Vector3.right, Vector3.forward,
                1.2f + Mathf.Sin(t * 30f) * 0.05f * k, t);
            Fx.SetLine(ring, MobFx.Hue(t), 0.7f, 0.06f + 0.06f * k);
            if (motes != null && Time.time >= nextMote)
            {
                nextMote = Time.time + 0.02f;
                // Motes start on a radius-3 hemisphere around a point 1 m above the pawn. A
                // negative y is mirrored upward. They fly back toward that point at three times
                // their offset.
                var p = UnityEngine.Random.onUnitSphere * 3f;
                p.y = Mathf.Abs(p.y);
                Fx.Emit(motes, at + Vector3.up + p, -p * 3f, UnityEngine.Random.Range(0.04f, 0.1f), 0.33f,
                    MobFx.Hue(UnityEngine.Random.value));
            }
            // Fx.HoldShake is called only on the local player's own pawn, with 0.3·k.
            if (pawn.isLocalPlayer) Fx.HoldShake(0.3f * k);
        }
    }

    // Blast: an expanding shell and rings, with a spray of colored sparks.
    internal class MobBlastFx : JinwooKitFx
    {
        private Vector3 at;
        private float radius;
        private readonly List<LineRenderer> rings = new List<LineRenderer>();
        private Transform shell;
        private Material shellMat;

        public void Init(Vector3 at, float radius)
        {
            this.at = at;
            this.radius = radius;
            life = 1.1f;
            transform.position = at;
            shellMat = Mat(new Color(1f, 1f, 1f, 0.35f));
            shell = Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f, Vector3.zero, shellMat);
            for (int i = 0; i < 6; i++) rings.Add(Line("ring" + i, 56, true));
            // Sparks leave the centre at 0.8–2.2 times radius, so a larger blast throws them
            // farther.
            var sparks = Fx.NewParticles(transform, "sparks", 200, 0.5f);
            for (int i = 0; i < 160 && sparks != null; i++)
            {
                var d = UnityEngine.Random.onUnitSphere;
                Fx.Emit(sparks, at, d * radius * UnityEngine.Random.Range(0.8f, 2.2f),
                    UnityEngine.Random.Range(0.06f, 0.18f), UnityEngine.Random.Range(0.5f, 1.1f),
                    MobFx.Hue(UnityEngine.Random.value));
            }
            Fx.GamePoof(at, 1.5f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // This is a cubic ease-out. At k = 0.5, ease = 0.875, so the shell reaches most of its
            // size early.
            float ease = 1f - (1f - k) * (1f - k) * (1f - k);
            // A sphere scale of 2·radius·ease makes the shell's radius equal radius once ease
            // reaches 1.
            shell.localScale = Vector3.one * radius * 2f * ease;
            // The shell goes from translucent white to a fully transparent violet as k rises.
            Fx.SetColor(shellMat, Color.Lerp(new Color(1f, 1f, 1f, 0.4f), new Color(MobFx.Edge.r, MobFx.Edge.g, MobFx.Edge.b, 0f), k));
            for (int i = 0; i < rings.Count; i++)
            {
                // Each ring has a fixed tilt of i·30° and i·47°. Ring radii run from 0.7 to 1.0
                // times the shell's.
                var q = Quaternion.Euler(i * 30f, i * 47f, 0f);
                JinwooKitFx.Ring(rings[i], at, q * Vector3.right, q * Vector3.forward,
                    radius * ease * (0.7f + i * 0.06f), 0f);
                // Hues are offset by one sixth per ring and cycle with t. Strength and width
                // shrink with 1 − k, and width keeps a floor of 0.02.
                Fx.SetLine(rings[i], MobFx.Hue(i / 6f + t), 1f - k, 0.15f * (1f - k) + 0.02f);
            }
        }
    }
}
