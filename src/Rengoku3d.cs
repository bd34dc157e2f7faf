/*
 * Flame-themed spell visuals. They use four shared fire colours, which RengokuColors picks from at
 * random for embers. The one-shot effects set their pieces up in Init, call Hook, and animate in
 * Tick using t and the normalized k. The two follow effects start through Begin and redraw around
 * a pawn in Emit each frame. Bursts and arcs for impacts are handed off to DemonSlayerBurst and
 * DemonSlayerArc.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand {
    internal static class RengokuColors {
        public static readonly Color Core = new Color(1f, 0.95f, 0.65f, 1f);
        public static readonly Color Gold = new Color(1f, 0.72f, 0.15f, 1f);
        public static readonly Color Flame = new Color(1f, 0.42f, 0.06f, 1f);
        public static readonly Color Crimson = new Color(0.85f, 0.12f, 0.04f, 1f);

        public static Color Any() {
            float r = UnityEngine.Random.value;
            // The odds are 20% Core, 35% Gold, 30% Flame and 15% Crimson.
            return r < 0.2f ? Core : r < 0.55f ? Gold : r < 0.85f ? Flame : Crimson;
        }
    }

    // bright core beam between two points with embers along it and a slash pop at the tip
    internal class RengokuStreakFx : DemonSlayerFx {
        private Vector3 a, b;
        private LineRenderer core, glow;
        private ParticleSystem ps;

        public void Init(Vector3 start, Vector3 end) {
            // Both ends are raised one unit so the beam runs at about body height rather than
            // along the ground.
            a = start + Vector3.up;
            b = end + Vector3.up;
            life = 1.2f;
            core = DemonSlayerKit.Line(transform, "core", 2, false, false);
            glow = DemonSlayerKit.Line(transform, "glow", 2, false, true);
            core.SetPosition(0, a); core.SetPosition(1, b);
            glow.SetPosition(0, a); glow.SetPosition(1, b);
            ps = Fx.NewParticles(transform, "embers", 220, -0.3f);
            float len = Vector3.Distance(a, b);
            // The ember count is ten per unit of beam length, clamped between 10 and 150. For
            // example, a 6-unit beam gives 60.
            for (int i = 0; i < Mathf.Clamp((int)(len * 10), 10, 150); i++) {
                Vector3 p = Vector3.Lerp(a, b, UnityEngine.Random.value) + UnityEngine.Random.insideUnitSphere * 0.35f;
                Fx.Emit(ps, p, Vector3.up * UnityEngine.Random.Range(0.3f, 1.6f) + UnityEngine.Random.insideUnitSphere * 0.4f,
                    UnityEngine.Random.Range(0.1f, 0.25f), UnityEngine.Random.Range(0.4f, 1f), RengokuColors.Any());
            }
            Vector3 dir = (b - a).sqrMagnitude > 0.0001f ? (b - a).normalized : Vector3.forward;
            // The slash arc faces along the beam. Its second axis is the beam crossed with up, and
            // it falls back to Vector3.right when the beam is vertical and that cross product
            // vanishes.
            DemonSlayerArc.Play(b, dir, Vector3.Cross(dir, Vector3.up).sqrMagnitude > 0.0001f ? Vector3.Cross(dir, Vector3.up) : Vector3.right,
                1.4f, 150f, RengokuColors.Flame, RengokuColors.Core, 0.4f, 0.4f);
            Fx.Shake(b, 8f, 0.2f);
            Hook();
        }

        protected override void Tick(float k) {
            // Both lines fade and thin as k runs from 0 to 1. The core goes from width 0.09 to
            // 0.01 and the glow from 0.55 to 0.05.
            float f = 1f - k;
            Fx.SetLine(core, RengokuColors.Core, f, 0.08f * f + 0.01f);
            Fx.SetLine(glow, RengokuColors.Flame, 0.7f * f, 0.5f * f + 0.05f);
        }
    }

    // a flame tiger bounds from the caster to the spot, trailing fire, then bursts
    internal class RengokuTigerFx : DemonSlayerFx {
        private Vector3 from, to;
        private float leap, radius;
        private FMODUnity.EventReference impact;
        private Transform cat;
        private LineRenderer tail;
        private ParticleSystem ps;
        private bool landed;
        private readonly List<Transform> legs = new List<Transform>();

        public void Init(Vector3 from, Vector3 to, float leap, float radius, FMODUnity.EventReference impact) {
            this.from = from; this.to = to; this.leap = Mathf.Max(0.1f, leap);
            this.radius = radius; this.impact = impact;
            // The leap has a floor of 0.1. Life adds 1.2 after landing so the burst has time to
            // play out.
            life = this.leap + 1.2f;

            cat = new GameObject("cat").transform;
            cat.SetParent(transform, false);
            Color fur = new Color(1f, 0.55f, 0.1f, 0.8f), stripe = new Color(1f, 0.85f, 0.4f, 0.85f);
            DemonSlayerKit.Shape(cat, PrimitiveType.Sphere, new Vector3(0f, 0f, 0f), new Vector3(0.7f, 0.6f, 1.5f), fur, mats);
            DemonSlayerKit.Shape(cat, PrimitiveType.Sphere, new Vector3(0f, 0.25f, 0.85f), new Vector3(0.55f, 0.5f, 0.55f), stripe, mats);
            DemonSlayerKit.Shape(cat, PrimitiveType.Sphere, new Vector3(0.18f, 0.55f, 0.85f), new Vector3(0.12f, 0.2f, 0.08f), fur, mats);
            DemonSlayerKit.Shape(cat, PrimitiveType.Sphere, new Vector3(-0.18f, 0.55f, 0.85f), new Vector3(0.12f, 0.2f, 0.08f), fur, mats);
            DemonSlayerKit.Shape(cat, PrimitiveType.Sphere, new Vector3(0f, 0.12f, 1.12f), new Vector3(0.3f, 0.22f, 0.25f), stripe, mats);
            for (int i = 0; i < 4; i++) {
                // The leg index picks the side (even is right, odd is left) and front or back (the
                // first two are front).
                Transform leg = DemonSlayerKit.Shape(cat, PrimitiveType.Capsule, new Vector3(i % 2 == 0 ? 0.22f : -0.22f, -0.4f, i < 2 ? 0.5f : -0.5f), new Vector3(0.16f, 0.3f, 0.16f), fur, mats).transform;
                legs.Add(leg);
            }
            tail = DemonSlayerKit.Line(transform, "tail", 10, false, true);
            ps = Fx.NewParticles(transform, "fire", 300, -0.5f);
            Hook();
        }

        protected override void Tick(float k) {
            float u = Mathf.Clamp01(t / leap);
            if (!landed) {
                Vector3 prog = to - from;
                // The hop height is a quarter of the leap distance, clamped between 1 and 4. An
                // 8-unit leap peaks 2 above the straight line.
                Vector3 hop = Vector3.up * Mathf.Sin(u * Mathf.PI) * Mathf.Clamp(prog.magnitude * 0.25f, 1f, 4f);
                Vector3 pos = Vector3.Lerp(from, to + Vector3.up * 0.6f, u) + hop;
                // This is the derivative of the path: the horizontal delta plus pi times h times
                // cos(u times pi) upward. The cat therefore faces up the arc on takeoff and down
                // it on landing.
                Vector3 launch = to - from + Vector3.up * Mathf.Cos(u * Mathf.PI) * Mathf.Clamp(prog.magnitude * 0.25f, 1f, 4f) * Mathf.PI;
                cat.position = pos;
                if (launch.sqrMagnitude > 0.0001f) cat.rotation = Quaternion.LookRotation(launch.normalized);
                // The cat grows from 0.4 to 1.1 during the first quarter of the leap.
                cat.localScale = Vector3.one * Mathf.Lerp(0.4f, 1.1f, Mathf.Clamp01(u * 4f));
                for (int i = 0; i < legs.Count; i++) {
                    if (legs[i] != null) legs[i].localRotation = Quaternion.Euler((i < 2 ? -1f : 1f) * Mathf.Lerp(10f, 60f, u), 0f, 0f);
                }
                for (int i = 0; i < tail.positionCount; i++) {
                    // F runs from 0 at the body to 1 at the tail tip. The sway and the height rise
                    // both grow toward the tip.
                    float f = i / (float)(tail.positionCount - 1);
                    tail.SetPosition(i, cat.TransformPoint(new Vector3(Mathf.Sin(t * 14f + f * 3f) * 0.25f * f, 0.1f + f * 0.4f, -0.75f - f * 1.1f)));
                }
                Fx.SetLine(tail, RengokuColors.Flame, 0.9f, 0.14f);
                for (int n = 0; n < 5; n++) {
                    Fx.Emit(ps, pos + UnityEngine.Random.insideUnitSphere * 0.6f, Vector3.up * UnityEngine.Random.Range(0.5f, 1.5f) - launch.normalized * 1.5f,
                        UnityEngine.Random.Range(0.15f, 0.35f), 0.4f, RengokuColors.Any());
                }
                // On landing the cat and its tail are hidden. Tick does nothing after that,
                // because the whole block is guarded by landed.
                if (u >= 1f) {
                    landed = true;
                    cat.gameObject.SetActive(false);
                    tail.enabled = false;
                    DemonSlayerBurst.Play(to + Vector3.up * 0.2f, radius, RengokuColors.Flame, RengokuColors.Gold, 90, 6f, -0.5f, 0.35f);
                    for (int i = 0; i < 3; i++) {
                        // Three arcs fan out at -25, 0 and +25 degrees around the leap heading,
                        // stacked 0.3 apart in height.
                        DemonSlayerArc.Play(to + Vector3.up * (0.6f + i * 0.3f), Quaternion.Euler(0f, i * 25f - 25f, 0f) * (to - from).normalized, Vector3.up, radius * 0.6f, 70f,
                            RengokuColors.Crimson, RengokuColors.Gold, 0.25f, 0.5f);
                    }
                    Fx.PlaySound(impact, to);
                    Fx.Shake(to, Mathf.Max(10f, radius * 4f), 0.35f);
                }
            }
        }
    }

    // a burning wheel spins in front of the master
    internal class RengokuWheelFx : DemonSlayerFollow {
        private LineRenderer rim, spokes;

        public void Init(Pawn pawn, float seconds) {
            Begin(pawn, seconds, 200, 0.6f);
            rim = DemonSlayerKit.Line(transform, "rim", 36, true, true);
            spokes = DemonSlayerKit.Line(transform, "spokes", 13, false, true);
        }

        protected override void Emit(Vector3 feet, float k) {
            Vector3 f = pawn.transform.forward;
            Vector3 flat = DemonSlayerKit.Flat(f), side = Vector3.Cross(Vector3.up, flat);
            // The wheel stands upright 1.1 above the feet and 0.9 in front, spanning the pawn's
            // side and up axes.
            Vector3 c = feet + Vector3.up * 1.1f + flat * 0.9f;
            // The radius opens to 0.85 within the first 1/6 of a second.
            float r = 0.85f * Mathf.Clamp01(t * 6f);
            DemonSlayerKit.Circle(rim, c, r, side, Vector3.up, -t * 14f, 0.08f, 9);
            for (int i = 0; i < spokes.positionCount; i++) {
                // Integer division pairs up the points. Even indices are the hub and odd ones are
                // rim ends, so the 13 points draw six spokes 60 degrees apart that spin with the
                // rim.
                float a = -t * 14f + i / 2 * Mathf.PI / 3f;
                spokes.SetPosition(i, i % 2 == 0 ? c : c + (side * Mathf.Cos(a) + Vector3.up * Mathf.Sin(a)) * r);
            }
            // The wheel stays fully visible until the last eighth of k, then fades to zero.
            float fade = Mathf.Clamp01((1f - k) * 8f);
            Fx.SetLine(rim, RengokuColors.Flame, 0.9f * fade, 0.2f);
            Fx.SetLine(spokes, RengokuColors.Gold, 0.5f * fade, 0.06f);
            for (int i = 0; i < 2; i++) {
                float a = UnityEngine.Random.value * Mathf.PI * 2f;
                Vector3 p = c + (side * Mathf.Cos(a) + Vector3.up * Mathf.Sin(a)) * r;
                // This is the derivative of the rim point with respect to the angle, so sparks
                // leave along the rim's tangent and trail slightly forward.
                Vector3 outward = -side * Mathf.Sin(a) + Vector3.up * Mathf.Cos(a);
                if (fade > 0.05f) Fx.Emit(ps, p, outward * -3f + flat * 0.5f, UnityEngine.Random.Range(0.06f, 0.14f), 0.35f, RengokuColors.Any());
            }
        }
    }

    // golden embers spiral up around the master
    internal class RengokuHeartFx : DemonSlayerFollow {
        public void Init(Pawn pawn, float seconds) {
            Begin(pawn, seconds, 160, -0.4f);
            DemonSlayerBurst.Play(pawn.transform.position + Vector3.up * 1.2f, 1.5f, RengokuColors.Gold, RengokuColors.Flame, 40, 3.5f, -0.6f, 0.2f);
        }

        protected override void Emit(Vector3 feet, float k) {
            // About half of all frames emit nothing, which thins the stream.
            if (UnityEngine.Random.value > 0.5f) return;
            float a = t * 4f + UnityEngine.Random.value * 0.4f;
            // Embers circle at radius 0.6, a quarter-turn every 0.4 seconds. Their height climbs
            // from 0.4 to 1.8 and wraps every 2 seconds, which forms a spiral.
            Vector3 p = feet + new Vector3(Mathf.Cos(a) * 0.6f, 0.4f + Mathf.Repeat(t * 0.7f, 1.4f), Mathf.Sin(a) * 0.6f);
            Fx.Emit(ps, p, Vector3.up * 0.8f, UnityEngine.Random.Range(0.06f, 0.12f), 0.6f, RengokuColors.Any());
        }
    }
}
