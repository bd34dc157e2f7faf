/*
 * Water-themed effects: a shared palette with a weighted random pick, two effects that follow a
 * pawn and emit spray and arcs, and three effects fixed in place. The fixed ones are a falling
 * water column, a spiralling pool and an expanding ripple. The stepping follower spawns its
 * ripples as separate objects. Each fixed effect sets life and calls Hook in Init before Tick
 * animates it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand {
    internal static class GiyuFx {
        public static readonly Color Water = new Color(0.25f, 0.55f, 1f, 1f);
        public static readonly Color Deep = new Color(0.10f, 0.25f, 0.70f, 1f);
        public static readonly Color Foam = new Color(0.85f, 0.95f, 1f, 1f);

        /// <summary>
        /// Weighted pick: 30% Foam, 50% Water and 20% Deep.
        /// </summary>
        public static Color Any() {
            float r = UnityEngine.Random.value;
            if (r < 0.3f) return Foam;
            if (r < 0.8f) return Water;
            return Deep;
        }
    }

    // The poke step: a ring under the feet and drops off them — followed, because
    // the caster keeps walking.
    internal class GiyuStepFx : DemonSlayerFollow {
        /// <summary>
        /// Starts at 0, so the first Emit already drops a ripple.
        /// </summary>
        float nextRipple;

        public void Init(YAPYAP.Pawn pawn, float seconds) {
            Begin(pawn, seconds, 160, 0.5f);
        }

        protected override void Emit(Vector3 feet, float k) {
            // Two drops per call around the feet, drifting up and outward.
            for (int i = 0; i < 2; i++) {
                Fx.Emit(ps, feet + UnityEngine.Random.insideUnitSphere * 0.3f + Vector3.up * 0.05f,
                        UnityEngine.Random.insideUnitSphere * 0.6f + Vector3.up * 0.4f,
                        UnityEngine.Random.Range(0.05f, 0.12f), 0.5f, GiyuFx.Any());
            }
            if (t >= nextRipple) {
                // At most one ripple every 0.25 s, each a separate 0.9-radius ring that lasts 0.8
                // s.
                nextRipple = t + 0.25f;
                (new GameObject("MOD_GiyuRipple")).AddComponent<GiyuRippleFx>().Init(feet + Vector3.up * 0.05f,
                                                                                  0.9f, 0.8f, GiyuFx.Water);
            }
        }
    }

    // Water Dance: an arc every 0.3 s with spray where it reaches.
    internal class GiyuDanceFx : DemonSlayerFollow {
        float reach;
        /// <summary>
        /// next starts at 0, so the first arc plays at once; n counts arcs so the sides can
        /// alternate.
        /// </summary>
        float next;
        int n;

        public void Init(YAPYAP.Pawn pawn, float seconds, float reach) {
            this.reach = reach;
            Begin(pawn, seconds, 200, 0.8f);
        }

        protected override void Emit(Vector3 feet, float k) {
            if (t < next) {
                return;
            }
            next = t + 0.3f;
            // Derived from the pawn's forward by DemonSlayerKit.Flat, and used as both the arc
            // direction and the tilt axis.
            Vector3 side = DemonSlayerKit.Flat(pawn.transform.forward);
            Vector3 origin = feet + Vector3.up * 1.0f;
            // The arcs alternate sides, so the dance reads as steps.
            Vector3 dir = Quaternion.AngleAxis((n % 2 == 0 ? 1f : -1f) * UnityEngine.Random.Range(15f, 40f), side) * Vector3.up;
            DemonSlayerArc.Play(origin + side * 0.2f, side, dir, reach, 150f, GiyuFx.Water, GiyuFx.Foam, 0.3f, 0.35f);
            for (int i = 0; i < 10; i++) {
                // Spray lands at 70% of reach along side.
                Fx.Emit(ps, origin + side * reach * 0.7f + UnityEngine.Random.insideUnitSphere * 0.6f,
                        UnityEngine.Random.insideUnitSphere * 2f + Vector3.up, UnityEngine.Random.Range(0.05f, 0.12f),
                        0.5f, GiyuFx.Any());
            }
            n++;
        }
    }

    // Water Surface Slash (max): a column of water from the sky, then a boom.
    internal class GiyuBasinFx : DemonSlayerFx {
        Vector3 at;
        float radius;
        FMODUnity.EventReference impact;
        LineRenderer column, core;
        ParticleSystem ps;
        bool crashed;

        public void Init(Vector3 at, float radius, FMODUnity.EventReference impact) {
            this.at = at;
            this.radius = radius;
            this.impact = impact;
            // Fixed lifetime of 1.3 s.
            life = 1.3f;
            column = DemonSlayerKit.Line(transform, "column", 2, false, true);
            core = DemonSlayerKit.Line(transform, "core", 2, false, false);
            ps = Fx.NewParticles(transform, "spray", 260, 1f);
            Hook();
        }

        protected override void Tick(float k) {
            // The column tip drops 5 units from above to the ground in 0.25 s.
            float fall = Mathf.Clamp01(t / 0.25f);
            Vector3 top = at + Vector3.up * 5f;
            Vector3 tip = Vector3.Lerp(top, at, fall);
            // Fades out between 0.35 s and 0.95 s; the spray stops once thin falls under 0.1, near
            // 0.89 s.
            float thin = 1f - Mathf.Clamp01((t - 0.35f) / 0.6f);
            column.SetPosition(0, top);
            column.SetPosition(1, tip);
            core.SetPosition(0, top);
            core.SetPosition(1, tip);
            // The column is 0.9 of the radius wide and the foam core 0.3.
            Fx.SetLine(column, GiyuFx.Water, 0.75f * thin, radius * 0.9f);
            Fx.SetLine(core, GiyuFx.Foam, 0.6f * thin, radius * 0.3f);
            if (thin > 0.1f) {
                for (int i = 0; i < 3; i++) {
                    Fx.Emit(ps, Vector3.Lerp(top, tip, UnityEngine.Random.value)
                                + UnityEngine.Random.insideUnitSphere * radius * 0.3f,
                            Vector3.down * 6f, UnityEngine.Random.Range(0.08f, 0.18f), 0.3f, GiyuFx.Any());
                }
            }

            // Runs once when the tip lands: a burst at 1.6 times the radius, the impact sound and
            // a shake.
            if (!crashed && fall >= 1f) {
                crashed = true;
                DemonSlayerBurst.Play(at + Vector3.up * 0.1f, radius * 1.6f, GiyuFx.Water, GiyuFx.Foam,
                              80, 6f, 1.2f, 0.2f);
                Fx.PlaySound(impact, at);
                Fx.Shake(at, 10f, 0.3f);
            }
        }
    }

    // Rasho Splash (max): the pool fills and the water turns into a spiral that lifts and scatters.
    internal class GiyuWhirlpoolFx : DemonSlayerFx {
        Vector3 center;
        float radius;
        readonly List<LineRenderer> rings = new List<LineRenderer>();
        LineRenderer spiral;
        ParticleSystem ps;

        public void Init(Vector3 center, float radius, float seconds) {
            // Raised 0.1 so the lines sit above the ground.
            this.center = center + Vector3.up * 0.1f;
            this.radius = radius;
            // The extra 0.5 s is the fade-out window that fade measures.
            life = seconds + 0.5f;

            for (int i = 0; i < 4; i++) {
                rings.Add(DemonSlayerKit.Line(transform, "ring" + i, 40, true, true));
            }
            spiral = DemonSlayerKit.Line(transform, "spiral", 60, false, true);
            ps = Fx.NewParticles(transform, "spray", 200, 0.6f);
            Hook();
        }

        protected override void Tick(float k) {
            // The pool widens to full size in the first third of a second.
            float filling = Mathf.Clamp01(t * 3f);
            float fade = Mathf.Clamp01((life - t) / 0.5f);
            for (int i = 0; i < rings.Count; i++) {
                // The rings sit at 1/4, 2/4, 3/4 and the full radius. Each is 0.04 lower than the
                // last, and they spin more slowly outward, at 5, 4, 3 and 2.
                float r = radius * filling * (i + 1) / rings.Count;
                DemonSlayerKit.Circle(rings[i], center + Vector3.down * 0.04f * i, r, Vector3.right, Vector3.forward,
                              -t * (5f - i), 0.07f, 4 + i);
                Fx.SetLine(rings[i], i % 2 == 0 ? GiyuFx.Water : GiyuFx.Foam, 0.7f * fade, 0.12f);
            }

            // The spiral, turning as time goes on.
            for (int i = 0; i < spiral.positionCount; i++) {
                // f runs from 0 to 1 along the line, giving three turns with a radius that grows
                // with f. The dip is 0.3(1−f)f times the current radius, deepest at the middle at
                // 0.075 radius.
                float f = (float)i / (spiral.positionCount - 1);
                float ang = f * Mathf.PI * 6f - t * 7f;
                Vector3 p = center + new Vector3(Mathf.Cos(ang), -0.3f * (1f - f), Mathf.Sin(ang))
                                     * radius * filling * f;
                spiral.SetPosition(i, p);
            }
            Fx.SetLine(spiral, GiyuFx.Deep, 0.8f * fade, 0.18f);

            // A 70% chance per tick of a drop at the rim, thrown along the tangent and upward.
            if (fade > 0.1f && UnityEngine.Random.value < 0.7f) {
                float ang = UnityEngine.Random.value * Mathf.PI * 2f;
                Vector3 at = center + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * radius * filling;
                Fx.Emit(ps, at, new Vector3(-Mathf.Sin(ang), 1.2f, Mathf.Cos(ang)) * 2f,
                        UnityEngine.Random.Range(0.06f, 0.14f), 0.6f, GiyuFx.Any());
            }
        }
    }

    // An expanding ripple ring that fades out.
    internal class GiyuRippleFx : DemonSlayerFx {
        Vector3 at;
        float radius;
        Color color;
        LineRenderer ring;

        public void Init(Vector3 at, float radius, float seconds, Color color) {
            this.at = at;
            this.radius = radius;
            this.color = color;
            life = seconds;
            ring = DemonSlayerKit.Line(transform, "ring", 32, true, true);
            Hook();
        }

        protected override void Tick(float k) {
            // Grows from 0.1 to radius while the alpha falls from 0.7 to 0.
            float r = Mathf.Lerp(0.1f, radius, k);
            DemonSlayerKit.Circle(ring, at, r, Vector3.right, Vector3.forward, 0f, 0f, 0);
            Fx.SetLine(ring, color, 0.7f * (1f - k), 0.05f);
        }
    }
}
