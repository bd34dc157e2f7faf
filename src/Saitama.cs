/*
 * Spawns short-lived visual effects for one hero's moves. Each SaitamaFx entry point creates a
 * named GameObject, attaches one JinwooKitFx subclass and calls its Init. Each Init sets life in
 * seconds, builds its line renderers, mesh parts or particle systems, and then calls Hook(). After
 * that, Tick(k) redraws the effect; the fades treat k as progress running from 0 toward 1 over
 * life, and t as elapsed seconds. The effects tied to a pawn re-read its transform on every tick
 * and destroy their own GameObject early once the pawn is gone.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Saitama's hero effects: the punch streaks and shockwave, the fist
    // barrage, the side-to-side hops, the bargain marker, the windup
    // gusts and the Serious Series line
    internal static class SaitamaFx
    {
        /// <summary>
        /// Shared tints; hops and barrage copy Wind and Fist with a lower alpha for their
        /// see-through materials.
        /// </summary>
        public static readonly Color Wind = new Color(0.96f, 0.97f, 1f, 1f);
        public static readonly Color Shock = new Color(1f, 0.93f, 0.75f, 1f);
        public static readonly Color Fist = new Color(1f, 0.9f, 0.8f, 1f);
        public static readonly Color Gold = new Color(1f, 0.82f, 0.25f, 1f);

        public static void Punch(Vector3 from, Vector3 to, float scale)
        {
            // Every entry point returns without creating anything when Fx.LineMaterial is null,
            // and the pawn-based ones also do so when the pawn is null.
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_SaitamaPunch").AddComponent<SaitamaPunchFx>().Init(from, to, scale);
        }

        public static void Barrage(Pawn pawn, float seconds, float reach)
        {
            if (Fx.LineMaterial == null || pawn == null) return;
            new GameObject("MOD_SaitamaBarrage").AddComponent<SaitamaBarrageFx>().Init(pawn, seconds, reach);
        }

        public static void Hops(Pawn pawn, float seconds)
        {
            if (Fx.LineMaterial == null || pawn == null) return;
            new GameObject("MOD_SaitamaHops").AddComponent<SaitamaHopsFx>().Init(pawn, seconds);
        }
        public static void Bargain(UnityEngine.Vector3 at, Transform follow, float seconds)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_SaitamaBargain").AddComponent<SaitamaBargainFx>().Init(at, follow, seconds);
        }

        public static void Windup(Pawn pawn, float seconds)
        {
            if (Fx.LineMaterial == null || pawn == null) return;
            new GameObject("MOD_SaitamaWindup").AddComponent<SaitamaWindupFx>().Init(pawn, seconds);
        }

        public static void Serious(Vector3 from, Vector3 dir, float length, float width)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_SaitamaSerious").AddComponent<SaitamaSeriousFx>().Init(from, dir, length, width);
        }
    }

    internal class SaitamaPunchFx : JinwooKitFx
    {
        private Vector3 from, to;
        private float scale;
        private List<LineRenderer> streaks = new List<LineRenderer>();
        private List<Vector3> offsets = new List<Vector3>();
        private LineRenderer ring, ring2;
        private Vector3 a, b;

        public void Init(Vector3 from, Vector3 to, float scale)
        {
            this.from = from;
            this.to = to;
            this.scale = scale;
            life = 0.45f;

            // Builds two unit axes a and b perpendicular to the punch, so that streak offsets and
            // rings lie across it. A zero-length punch uses forward instead. A vertical punch
            // makes the cross product with up zero, so a falls back to right; for fwd = up that
            // gives b = (0,0,-1).
            Vector3 dir = to - from;
            Vector3 fwd = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
            a = Vector3.Cross(fwd, Vector3.up).normalized;
            if (a.sqrMagnitude < 0.0001f) a = Vector3.right;
            b = Vector3.Cross(fwd, a).normalized;

            // a fan of fast wind streaks between the fist and the impact
            for (int i = 0; i < 7; i++)
            {
                // Each streak gets one random offset within 0.35 in the a/b plane, fixed at Init,
                // so streaks keep their lanes from frame to frame instead of jittering.
                streaks.Add(Line("streak" + i, 2, false));
                Vector2 o = Random.insideUnitCircle * 0.35f;
                offsets.Add(a * o.x + b * o.y);
            }
            ring = Line("ring", 40, true);
            ring2 = Line("ring2", 40, true);

            // The impact burst is played once at the target when Init runs; Tick only animates the
            // streaks and rings.
            JinwooKitBurstFx.Play(to, 1.3f * scale, SaitamaFx.Shock, SaitamaFx.Wind, 24, false);
            Hook();
        }

        protected override void Tick(float k)
        {
            // Ease-out of k, so motion is fast at first: k = 0.5 gives out1 = 0.75. The streak
            // tails then sit 45% of the way from the fist to the impact, and the offsets have
            // spread to 1.75 times their start.
            float out1 = 1f - (1f - k) * (1f - k);
            for (int i = 0; i < streaks.Count; i++)
            {
                Vector3 o = offsets[i] * (1f + out1);
                streaks[i].SetPosition(0, Vector3.Lerp(from, to, out1 * 0.6f) + o);
                streaks[i].SetPosition(1, to + o * 1.5f);
                Fx.SetLine(streaks[i], SaitamaFx.Wind, 0.7f * (1f - k), 0.03f);
            }
            // Both rings lie in the a/b plane facing along the punch. The outer ring grows from
            // 0.3 to 2.1 times scale and the inner from 0.2 to 1.3. The outer ring's width thins
            // from 0.12 to 0.02 as k reaches 1.
            JinwooKitFx.Ring(ring, to, a, b, (0.3f + out1 * 1.8f) * scale, 0f);
            JinwooKitFx.Ring(ring2, to, a, b, (0.2f + out1 * 1.1f) * scale, 0f);
            Fx.SetLine(ring, SaitamaFx.Shock, 1f - k, 0.1f * (1f - k) + 0.02f);
            Fx.SetLine(ring2, SaitamaFx.Wind, 0.8f * (1f - k), 0.06f);
        }
    }

    internal class SaitamaBarrageFx : JinwooKitFx
    {
        private Pawn pawn;
        private float reach;
        private List<Transform> fists = new List<Transform>();
        private Material mat;
        private ParticleSystem pops;
        private float nextPop;

        public void Init(Pawn pawn, float seconds, float reach)
        {
            this.pawn = pawn;
            this.reach = reach;
            life = seconds;
            // All fourteen fists share this half-alpha material, each built from a cube knuckle
            // and a cylinder forearm set behind it.
            mat = Mat(new Color(SaitamaFx.Fist.r, SaitamaFx.Fist.g, SaitamaFx.Fist.b, 0.5f));

            for (int i = 0; i < 14; i++)
            {
                Transform f = new GameObject("fist" + i).transform;
                f.SetParent(transform, false);
                Part(f, PrimitiveType.Cube, Vector3.zero, new Vector3(0.22f, 0.2f, 0.24f), Vector3.zero, mat);
                Part(f, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.25f), new Vector3(0.12f, 0.2f, 0.12f), new Vector3(90f, 0f, 0f), mat);
                fists.Add(f);
            }
            pops = Fx.NewParticles(transform, "pops", 120, 0f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // The barrage ends early, before life runs out, if the pawn is destroyed or dies.
            if (pawn == null || pawn.IsDead)
            {
                Object.Destroy(gameObject);
                return;
            }
            Vector3 fwd = JinwooKit.Flat(pawn.transform.forward).normalized;
            // Cross(up, fwd) is the horizontal right-hand side: for fwd = (0,0,1) it gives
            // (1,0,0).
            Vector3 side = Vector3.Cross(Vector3.up, fwd);
            Vector3 origin = pawn.transform.position + Vector3.up * 1.2f;
            // a flickering cloud of fists out ahead of him, swapping places
            Quaternion rot = Quaternion.LookRotation(fwd);
            foreach (Transform f in fists)
            {
                // Every fist is re-placed at random on every tick, which causes the flicker. Depth
                // runs from 0.4 to 80% of reach, so the pops placed at 60–100% of reach land at
                // and beyond the cloud's far edge.
                float depth = Random.Range(0.4f, reach * 0.8f);
                f.position = origin + fwd * depth + side * Random.Range(-0.6f, 0.6f) + Vector3.up * Random.Range(-0.4f, 0.4f);
                f.rotation = rot;
            }
            // impact puffs at the far end of the cloud
            if (pops != null && Time.time >= nextPop)
            {
                // At most one pop per tick, and at least 0.03 s apart. At 60 frames a second that
                // is roughly every other frame; at lower frame rates fewer puffs appear.
                nextPop = Time.time + 0.03f;
                Vector3 p = origin + fwd * reach * Random.Range(0.6f, 1f) + side * Random.Range(-0.8f, 0.8f) + Vector3.up * Random.Range(-0.5f, 0.5f);
                Fx.Emit(pops, p, fwd * 4f + Random.insideUnitSphere * 2f, Random.Range(0.05f, 0.12f), 0.25f, SaitamaFx.Shock);
            }
        }
    }

    internal class SaitamaHopsFx : JinwooKitFx
    {
        private Pawn pawn;
        private Transform left, right;
        private Material ghost;
        private ParticleSystem dust;
        private float nextDust;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            life = seconds;
            // Both silhouettes share this one material, so the single SetColor in Tick fades them
            // together.
            ghost = Mat(new Color(SaitamaFx.Wind.r, SaitamaFx.Wind.g, SaitamaFx.Wind.b, 0.35f));

            // two pale silhouettes flanking him, jumping from side to side
            left = new GameObject("left").transform;
            left.SetParent(transform, false);
            right = new GameObject("right").transform;
            right.SetParent(transform, false);
            foreach (Transform t in new Transform[] { left, right })
            {
                Part(t, PrimitiveType.Capsule, new Vector3(0f, 0.9f, 0f), new Vector3(0.5f, 0.85f, 0.4f), Vector3.zero, ghost);
                Part(t, PrimitiveType.Sphere, new Vector3(0f, 1.85f, 0f), Vector3.one * 0.32f, Vector3.zero, ghost);
            }
            dust = Fx.NewParticles(transform, "dust", 80, 0.3f);
            Hook();
        }

        protected override void Tick(float k)
        {
            if (pawn == null || pawn.IsDead)
            {
                Object.Destroy(gameObject);
                return;
            }
            Vector3 p = pawn.transform.position;
            // twelve hops a second to either side
            Vector3 side = pawn.transform.right;
            // The effect root copies the pawn's position and rotation, so the local left/right
            // offsets below follow the pawn's facing.
            transform.position = p;
            transform.rotation = pawn.transform.rotation;

            // t * 12 wraps once every 1/12 s and the state flips at the half, giving twelve hops a
            // second. At t = 0.03, 0.36 < 0.5, so left stands 0.75 out and right 0.5 out.
            bool atRight = Mathf.Repeat(t * 12f, 1f) < 0.5f;
            left.localPosition = Vector3.left * (atRight ? 0.75f : 0.5f);
            right.localPosition = Vector3.right * (atRight ? 0.5f : 0.75f);

            // Stays at 1 until the last half second, then falls linearly: with life 2 and t =
            // 1.75, fade is 0.5.
            float fade = Mathf.Clamp01((life - t) / 0.5f);
            Fx.SetColor(ghost, new Color(SaitamaFx.Wind.r, SaitamaFx.Wind.g, SaitamaFx.Wind.b, (atRight ? 0.4f : 0.25f) * fade));

            // dust kicks up where each foot comes down
            if (dust != null && Time.time >= nextDust)
            {
                nextDust = Time.time + 0.06f;
                // Dust lands on the pawn's left side while atRight is true, and on the right side
                // otherwise.
                Vector3 f = p + side * (atRight ? -0.6f : 0.6f) + Vector3.up * 0.05f;
                Fx.Emit(dust, f, Random.insideUnitSphere * 0.8f + Vector3.up * 0.5f, Random.Range(0.08f, 0.16f), 0.4f, new Color(0.8f, 0.78f, 0.72f, 0.5f));
            }
        }
    }

    // a golden marker: a beam, a bobbing spinning ring and rising sparkles,
    // following a transform if one is given
    internal class SaitamaBargainFx : JinwooKitFx
    {
        private Vector3 at;
        private Transform follow;
        private LineRenderer shaft, ring;
        private ParticleSystem sparkles;
        private float nextSparkle;

        public void Init(Vector3 at, Transform follow, float seconds)
        {
            this.at = at;
            this.follow = follow;
            life = seconds;
            shaft = Line("shaft", 2, false);
            ring = Line("ring", 32, true);
            sparkles = Fx.NewParticles(transform, "sparkles", 80, -0.1f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // Without a follow target, or once it has been destroyed, the marker stays at the last
            // known position.
            if (follow != null) at = follow.position;
            transform.position = at;
            // fade in over the first moment, out over the last second
            float alpha = Mathf.Clamp01((life - t) / 1f) * Mathf.Clamp01(t / 0.3f);

            shaft.SetPosition(0, at);
            shaft.SetPosition(1, at + Vector3.up * 3f);
            Fx.SetLine(shaft, SaitamaFx.Gold, 0.45f * alpha, 0.08f);

            // The ring bobs ±0.15 around 0.4 above the base with a period of π seconds, and its
            // phase argument advances with t so it spins.
            Vector3 ringAt = at + Vector3.up * (0.4f + Mathf.Sin(t * 2f) * 0.15f);
            JinwooKitFx.Ring(ring, ringAt, Vector3.right, Vector3.forward, 0.6f, t * 2f);
            Fx.SetLine(ring, SaitamaFx.Gold, 0.8f * alpha, 0.04f);

            if (sparkles != null && Time.time >= nextSparkle)
            {
                nextSparkle = Time.time + 0.1f;
                Vector3 p = at + Random.insideUnitSphere * 0.5f + Vector3.up * 0.4f;
                Fx.Emit(sparkles, p, Vector3.up * 0.5f, Random.Range(0.04f, 0.09f), 0.8f, SaitamaFx.Gold);
            }
        }
    }

    // Saitama readies his next punch: wind lines and dust pulled in
    // toward his fist, with a growing shake for the local player
    internal class SaitamaWindupFx : JinwooKitFx
    {
        private Pawn pawn;
        private List<LineRenderer> gusts = new List<LineRenderer>();
        private ParticleSystem dust;
        private float nextDust;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // Keeps the effect alive at least 0.2 s, even when seconds is zero or negative.
            life = Mathf.Max(0.2f, seconds);
            for (int i = 0; i < 8; i++)
                gusts.Add(Line("gust" + i, 2, false));
            dust = Fx.NewParticles(transform, "dust", 100, -0.05f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // Unlike barrage and hops, this effect checks only that the pawn still exists, not
            // whether it is dead.
            if (pawn == null)
            {
                Object.Destroy(gameObject);
                return;
            }
            Transform body = pawn.transform;
            // The gather point sits 1.2 up, 0.3 behind and 0.3 to the right of the pawn.
            Vector3 fist = body.position + Vector3.up * 1.2f - body.forward * 0.3f + body.right * 0.3f;
            transform.position = fist;

            // gusts circling in toward the fist
            for (int i = 0; i < gusts.Count; i++)
            {
                // Gusts are spaced evenly around the circle and the whole set turns 4 radians a
                // second. Each radius sweeps from 3 down to 0.4 twice a second, staggered by 0.13
                // per gust. At t = 0, gust 3 is at 0.39 of its sweep, a radius of about 1.99.
                float angle = i / (float)gusts.Count * Mathf.PI * 2f + t * 4f;
                float radius = Mathf.Lerp(3f, 0.4f, Mathf.Repeat(t * 2f + i * 0.13f, 1f));
                Vector3 o = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle * 0.7f) * 0.5f, Mathf.Sin(angle)) * radius;
                gusts[i].SetPosition(0, fist + o);
                // The inner end is drawn at 60% of the outer offset, so every streak points toward
                // the fist.
                gusts[i].SetPosition(1, fist + o * 0.6f);
                Fx.SetLine(gusts[i], SaitamaFx.Wind, 0.6f, 0.03f);
            }

            // dust drawn up off the ground around him
            if (dust != null && Time.time >= nextDust)
            {
                nextDust = Time.time + 0.04f;
                Vector2 r = Random.insideUnitCircle * 2.5f;
                Vector3 p = body.position + new Vector3(r.x, 0.05f, r.y);
                // Velocity is 1.5 times the offset to the fist, so farther dust moves faster and
                // every puff heads for the same point.
                Fx.Emit(dust, p, (fist - p) * 1.5f, Random.Range(0.08f, 0.16f), 0.5f, new Color(0.8f, 0.78f, 0.72f, 0.5f));
            }

            // The shake grows with k and is applied only on the local player's own client.
            if (pawn.isLocalPlayer)
                Fx.HoldShake(0.2f * k);
        }
    }
}
