/*
 * Five fire, water, bird and wand effects built on NoelleFxBase, plus a static bolt helper. Each
 * Init sets life, builds its lines, shapes or particle systems, and calls Hook last, after
 * everything Tick touches exists. Tick then redraws from the elapsed time t. The effects tied to a
 * transform or a caster call Kill as soon as that target is gone. Fade-in and fade-out factors are
 * products of two clamps: one rises from the start and one falls toward life.
 */
using System;
using HarmonyLib;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class DumbledoreFirestormFx : NoelleFxBase
    {
        private static readonly Color Core = new Color(1f, 0.9f, 0.45f, 1f);
        private static readonly Color Flame = new Color(1f, 0.45f, 0.08f, 1f);
        private static readonly Color Deep = new Color(0.8f, 0.12f, 0.02f, 1f);
        private Transform follow;
        private float radius;
        private LineRenderer ring;
        private readonly LineRenderer[] tails = new LineRenderer[3];
        private ParticleSystem embers;

        public void Init(Transform follow, float seconds, float radius)
        {
            this.follow = follow;
            this.radius = radius;
            life = seconds;
            ring = NoelleKit.Line(transform, "ring", 48, true, true);
            for (int i = 0; i < tails.Length; i++)
                tails[i] = NoelleKit.Line(transform, "tail" + i, 12, false, true);
            embers = Fx.NewParticles(transform, "embers", 400, -0.4f);
            Hook();
        }

        protected override void Tick(float k)
        {
            if (follow == null) { Kill(); return; }
            // edge rises over the first 0.3 and falls over the last 0.5 of life; with life 5, t =
            // 4.75 gives 0.5.
            float edge = Mathf.Clamp01(t / 0.3f) * Mathf.Clamp01((life - t) / 0.5f);
            Vector3 at = follow.position + Vector3.up * 0.9f;
            // The ring sits 0.7 below the swirl centre, which puts it 0.2 above the follow
            // position.
            NoelleKit.Circle(ring, at - Vector3.up * 0.7f, radius, Vector3.right, Vector3.forward, t, 0.06f, 5);
            Fx.SetLine(ring, Flame, edge * 0.45f, 0.18f);
            for (int i = 0; i < tails.Length; i++)
            {
                // The three tails are spaced a third of a turn apart and orbit at 4.2 radians per
                // unit of t.
                float phase = t * 4.2f + i * (float)Math.PI * 2f / tails.Length;
                LineRenderer lr = tails[i];
                for (int k2 = 0; k2 < lr.positionCount; k2++)
                {
                    // Each later point lags 0.09 radians, so the 12 points cover about 1 radian of
                    // arc, with point 0 at the leading tip.
                    float a = phase - k2 * 0.09f;
                    // A vertical wobble of up to 0.25 travels along each tail.
                    float wave = Mathf.Sin(a * 3f + t * 5f) * 0.25f;
                    lr.SetPosition(k2, at + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius + Vector3.up * wave);
                }
                Fx.SetLine(lr, i % 2 == 0 ? Core : Flame, edge, 0.55f);
                // Embers spawn around the leading tip, three per tail per tick, in flame or deep
                // colour at even odds.
                Vector3 tip = lr.GetPosition(0);
                for (int e = 0; e < 3; e++)
                    Fx.Emit(embers, tip + UnityEngine.Random.insideUnitSphere * 0.35f,
                        Vector3.up * UnityEngine.Random.Range(0.6f, 2f) + UnityEngine.Random.insideUnitSphere * 0.6f,
                        UnityEngine.Random.Range(0.08f, 0.22f), UnityEngine.Random.Range(0.4f, 0.8f),
                        UnityEngine.Random.value < 0.5f ? Flame : Deep);
            }
        }
    }

    internal class DumbledoreWaterSphereFx : NoelleFxBase
    {
        private static readonly Color Water = new Color(0.35f, 0.7f, 1f, 1f);
        private static readonly Color Foam = new Color(0.85f, 0.95f, 1f, 1f);
        private Transform follow;
        private Transform ball;
        private Material mat;
        private readonly LineRenderer[] currents = new LineRenderer[3];

        public void Init(Transform follow, float seconds)
        {
            this.follow = follow;
            life = seconds;
            ball = NoelleKit.Shape(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 2.4f,
                new Color(Water.r, Water.g, Water.b, 0.3f), mats).transform;
            // Shape receives mats, and its first entry is taken as the sphere material; if mats is
            // empty, tinting is skipped.
            mat = mats.Count > 0 ? mats[0] : null;
            for (int i = 0; i < currents.Length; i++)
                currents[i] = NoelleKit.Line(transform, "current" + i, 40, true, true);
            Hook();
        }

        protected override void Tick(float k)
        {
            if (follow == null) { Kill(); return; }
            // The effect is re-centred one unit above the follow target on each tick, and the
            // currents below use this position.
            transform.position = follow.position + Vector3.up;
            float grow = Mathf.Clamp01(t / 0.35f);
            float breath = Mathf.Sin(t * 7f) * 0.06f;
            // grow scales the ball up from zero over 0.35. breath adds up to 0.06 to width and
            // depth while taking it from height, so the sphere squashes and stretches.
            ball.localScale = new Vector3(2.4f + breath, 2.5f - breath, 2.4f + breath) * grow;
            if (mat != null)
                NoelleKit.Tint(mat, Water, 0.3f + Mathf.Sin(t * 3f) * 0.05f);
            for (int i = 0; i < currents.Length; i++)
            {
                // Each current spins at its own rate (50, 80 or 110 degrees per unit of t about
                // x), so the three rings drift apart. Only the middle ring is foam-coloured.
                Quaternion r = Quaternion.Euler(t * (50f + i * 30f), i * 60f, t * 40f);
                NoelleKit.Circle(currents[i], transform.position, 1.25f * grow, r * Vector3.right, r * Vector3.forward, t * 2f, 0.05f, 4);
                Fx.SetLine(currents[i], i == 1 ? Foam : Water, 0.65f, 0.05f);
            }
        }
    }

    internal class DumbledoreWaterBurstFx : NoelleFxBase
    {
        private static readonly Color Water = new Color(0.35f, 0.7f, 1f, 1f);
        private LineRenderer ring;
        private LineRenderer ring2;
        private float radius;

        public void Init(Vector3 at, float radius)
        {
            transform.position = at;
            // The radius is floored at 1.
            this.radius = Mathf.Max(1f, radius);
            life = 0.8f;
            ring = NoelleKit.Line(transform, "ring", 48, true, true);
            ring2 = NoelleKit.Line(transform, "ring2", 48, true, true);
            ParticleSystem ps = Fx.NewParticles(transform, "drops", 160, 1.5f);
            for (int i = 0; i < 120; i++)
            {
                Vector3 dir = UnityEngine.Random.onUnitSphere;
                // The vertical part of each direction is made non-negative and cut to 60%, so
                // drops spray outward and upward, never downward.
                dir.y = Mathf.Abs(dir.y) * 0.6f;
                Fx.Emit(ps, at + dir * 0.8f, dir * UnityEngine.Random.Range(4f, 10f),
                    UnityEngine.Random.Range(0.06f, 0.16f), UnityEngine.Random.Range(0.5f, 0.9f), Water);
            }
            Hook();
        }

        protected override void Tick(float k)
        {
            // This is an ease-out of k, e = 1 - (1 - k)²; at k = 0.5 the ring has reached 75% of
            // its radius.
            float e = 1f - (1f - k) * (1f - k);
            NoelleKit.Circle(ring, transform.position, radius * e, Vector3.right, Vector3.forward, 0f, 0.05f, 7);
            // A second ring, 0.8 lower, expands to 85% of the first.
            NoelleKit.Circle(ring2, transform.position - Vector3.up * 0.8f, radius * e * 0.85f, Vector3.right, Vector3.forward, 0f, 0f, 0);
            // The main ring thins from 0.35 wide to 0.05 as it fades.
            Fx.SetLine(ring, Water, 1f - k, 0.3f * (1f - k) + 0.05f);
            Fx.SetLine(ring2, Color.white, (1f - k) * 0.6f, 0.12f);
        }
    }

    internal class DumbledoreFawkesFx : NoelleFxBase
    {
        private static readonly Color Gold = new Color(1f, 0.82f, 0.3f, 1f);
        private static readonly Color Flame = new Color(1f, 0.38f, 0.05f, 1f);
        private Vector3 from;
        private Vector3 to;
        private Transform bird;
        private LineRenderer wingL;
        private LineRenderer wingR;
        private LineRenderer tail;
        private ParticleSystem fire;

        public void Init(Vector3 from, Vector3 to)
        {
            // Both endpoints are lifted one unit, and the first fire pillar fires at the lifted
            // start straight away.
            this.from = from + Vector3.up;
            this.to = to + Vector3.up;
            life = 1.3f;
            fire = Fx.NewParticles(transform, "fire", 600, -0.6f);
            bird = new GameObject("bird").transform;
            bird.SetParent(transform, false);
            wingL = NoelleKit.Line(bird, "wl", 5, false, true);
            wingR = NoelleKit.Line(bird, "wr", 5, false, true);
            tail = NoelleKit.Line(bird, "tail", 4, false, true);
            foreach (LineRenderer lr in new[] { wingL, wingR, tail })
                lr.useWorldSpace = false;
            Pillar(this.from);
            Hook();
        }

        private void Pillar(Vector3 at)
        {
            // Emits 70 particles rising from 0.8 below the given point, gold or flame at even
            // odds.
            for (int i = 0; i < 70; i++)
                Fx.Emit(fire, at + UnityEngine.Random.insideUnitSphere * 0.5f - Vector3.up * 0.8f,
                    Vector3.up * UnityEngine.Random.Range(2f, 6f) + UnityEngine.Random.insideUnitSphere,
                    UnityEngine.Random.Range(0.15f, 0.4f), UnityEngine.Random.Range(0.5f, 1f),
                    UnityEngine.Random.value < 0.5f ? Gold : Flame);
        }

        protected override void Tick(float k)
        {
            // The flight takes 0.7 of t, and the rest of life lets the arrival pillar play out.
            float f = Mathf.Clamp01(t / 0.7f);
            if (f < 1f)
            {
                // The arc height is 2·sin(πf), which peaks at 2 units halfway along.
                Vector3 pos = Vector3.Lerp(from, to, f) + Vector3.up * Mathf.Sin(f * (float)Math.PI) * 2f;
                // If the endpoints are within 0.1 of each other, the bird faces world forward.
                Vector3 dir = (to - from).sqrMagnitude > 0.01f ? (to - from).normalized : Vector3.forward;
                bird.position = pos;
                bird.rotation = Quaternion.LookRotation(dir);
                float flap = Mathf.Sin(t * 22f) * 0.5f;
                for (int i = 0; i < 5; i++)
                {
                    float u = i / 4f;
                    // Wing points reach 1.1 outward and 0.3 back. The flap term scales with u, so
                    // the tips beat most and the roots stay still.
                    float y = Mathf.Sin(u * (float)Math.PI) * 0.25f + flap * u;
                    wingL.SetPosition(i, new Vector3(-u * 1.1f, y, -u * 0.3f));
                    wingR.SetPosition(i, new Vector3(u * 1.1f, y, -u * 0.3f));
                }
                for (int i = 0; i < 4; i++)
                    tail.SetPosition(i, new Vector3(Mathf.Sin(t * 10f + i) * 0.08f, 0f, -i * 0.35f));
                Fx.SetLine(wingL, Gold, 1f, 0.2f);
                Fx.SetLine(wingR, Gold, 1f, 0.2f);
                Fx.SetLine(tail, Flame, 1f, 0.16f);
                for (int i = 0; i < 4; i++)
                    Fx.Emit(fire, pos + UnityEngine.Random.insideUnitSphere * 0.3f, -dir * 2f + UnityEngine.Random.insideUnitSphere,
                        UnityEngine.Random.Range(0.1f, 0.3f), 0.5f, UnityEngine.Random.value < 0.5f ? Gold : Flame);
            }
            else if (bird.gameObject.activeSelf)
            {
                // The activeSelf check means the bird is hidden and the arrival pillar fires on
                // one tick only.
                bird.gameObject.SetActive(false);
                Pillar(to);
            }
        }
    }

    internal class DumbledoreElderWandFx : NoelleFxBase
    {
        private static readonly Color Bone = new Color(0.78f, 0.74f, 0.66f, 1f);
        private static readonly Color Glow = new Color(0.75f, 0.85f, 1f, 1f);
        private YAPYAP.Pawn caster;
        private Transform wand;
        private LineRenderer halo;
        private ParticleSystem sparks;

        public void Init(YAPYAP.Pawn caster, float seconds)
        {
            this.caster = caster;
            life = seconds;
            wand = new GameObject("wand").transform;
            wand.SetParent(transform, false);
            // Fx.Tinted may return null, so only a real material is added to mats.
            Material bone = Fx.Tinted(Bone);
            if (bone != null) mats.Add(bone);
            // Five pieces are laid along the local z axis, with the cylinders turned 90 degrees on
            // x and narrowing from 0.045 to 0.025 toward the front.
            Fx.Part(wand, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.25f), new Vector3(0.045f, 0.13f, 0.045f), new Vector3(90f, 0f, 0f), bone);
            Fx.Part(wand, PrimitiveType.Sphere, new Vector3(0f, 0f, -0.1f), Vector3.one * 0.06f, Vector3.zero, bone);
            Fx.Part(wand, PrimitiveType.Cylinder, new Vector3(0f, 0f, 0.03f), new Vector3(0.035f, 0.13f, 0.035f), new Vector3(90f, 0f, 0f), bone);
            Fx.Part(wand, PrimitiveType.Sphere, new Vector3(0f, 0f, 0.17f), Vector3.one * 0.05f, Vector3.zero, bone);
            Fx.Part(wand, PrimitiveType.Cylinder, new Vector3(0f, 0f, 0.3f), new Vector3(0.025f, 0.12f, 0.025f), new Vector3(90f, 0f, 0f), bone);
            halo = NoelleKit.Line(transform, "halo", 24, true, true);
            sparks = Fx.NewParticles(transform, "sparks", 100, 0f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // The effect ends as soon as the caster is gone or dead.
            if (caster == null || caster.IsDead) { Kill(); return; }
            Vector3 at = DumbledoreElderRunner.WandPoint(caster.transform, Time.time);
            Vector3 fwd = NoelleKit.Flat(caster.transform.forward);
            // The wand sits 0.42 behind the WandPoint position along the caster's flattened
            // forward, tilted upward and rolling 30 degrees per unit of t.
            wand.position = at - fwd * 0.42f;
            wand.rotation = Quaternion.LookRotation(fwd + Vector3.up * 0.25f) * Quaternion.Euler(0f, 0f, t * 30f);
            // glow rises over the first 0.4 and fades over the last 0.6 of life.
            float glow = Mathf.Clamp01((life - t) / 0.6f) * Mathf.Clamp01(t / 0.4f);
            NoelleKit.Circle(halo, at, 0.12f + Mathf.Sin(t * 6f) * 0.03f, Vector3.right, Vector3.up, t * 3f, 0f, 0);
            Fx.SetLine(halo, Glow, glow * 0.8f, 0.04f);
            // About 40% of ticks emit one spark.
            if (UnityEngine.Random.value < 0.4f)
                Fx.Emit(sparks, at, UnityEngine.Random.insideUnitSphere * 0.4f, 0.05f, 0.4f, Glow);
            // Each tick in the final 0.05 of life calls GamePoof at the wand.
            if (t > life - 0.05f)
                Fx.GamePoof(wand.position, 0.4f);
        }
    }

    internal static class DumbledoreElderBoltFx
    {
        private static readonly Color Bolt = new Color(0.8f, 0.9f, 1f, 1f);

        /// <summary>
        /// Draws a beam and then a zap between the two points, with no component or lifetime of its
        /// own.
        /// </summary>
        public static void Show(Vector3 from, Vector3 to)
        {
            Fx.Beam(from, to, Bolt, 0.08f, 0.25f);
            Fx.Zap(from, to);
        }
    }
}
