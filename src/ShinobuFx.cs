/*
 * Holds a shared palette and two entry points that each return early when Fx.LineMaterial is null.
 * Otherwise each creates a new GameObject carrying a DemonSlayerFx subclass, whose Init sets life,
 * builds parts and calls Hook; the base class then drives Tick with k. ShinobuEyeFx chains into
 * those entry points: it stabs from around a ring at 0.09 s intervals and adds a butterfly on
 * every other stab. Stab also calls DemonSlayerBurst.Play, with a puff count that grows with the
 * dose count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>VFX for Shinobu Kochou - shared palette.</summary>
    internal static class ShinobuFx
    {
        public static readonly Color Violet = new Color(0.62f, 0.38f, 0.95f, 1f);
        public static readonly Color Lilac = new Color(0.85f, 0.72f, 1f, 1f);       // wing edge
        public static readonly Color Poison = new Color(0.45f, 0.85f, 0.4f, 1f);
        public static readonly Color Steel = new Color(0.85f, 0.9f, 0.95f, 1f);

        /// <summary>A needle that travels in, stops, and shatters into poison. One per dose.</summary>
        public static void Stab(Vector3 from, Vector3 to, int doses)
        {
            if (Fx.LineMaterial == null) return;
            // The needle effect lives 0.25 s.
            new GameObject("MOD_ShinobuStab").AddComponent<ShinobuStabFx>().Init(from, to, 0.25f);
            // Puff count rises by 6 per dose, with doses clamped to 0–10, so it ranges from 10 to
            // 70; for example, 3 doses give 28. The next argument uses the unclamped dose count.
            int puff = 10 + Mathf.Clamp(doses, 0, 10) * 6;
            DemonSlayerBurst.Play(to, 0.5f + doses * 0.1f, Violet, Poison, puff, 1.8f, -0.1f, 0.12f);
        }

        /// <summary>One butterfly figure that hatches at the given spot.</summary>
        public static void Butterfly(Vector3 at, float size, float seconds)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_ShinobuButterfly").AddComponent<ShinobuButterflyFx>().Init(at, size, seconds);
        }
    }

    /// <summary>One needle that flies to the target and stops to embed.</summary>
    internal class ShinobuStabFx : DemonSlayerFx
    {
        private LineRenderer needle;
        private Vector3 from;
        private Vector3 to;

        public void Init(Vector3 from, Vector3 to, float seconds)
        {
            this.from = from;
            this.to = to;
            life = seconds;
            needle = DemonSlayerKit.Line(transform, "needle", 2, false, false);
            Hook();
        }

        protected override void Tick(float k)
        {
            // The tip reaches the target at k = 0.25. The tail trails 0.35 of the path behind, so
            // afterwards the needle stays still on the last 0.65–1 of the path and only fades.
            float travel = Mathf.Clamp01(k * 4f);
            needle.SetPosition(0, Vector3.Lerp(from, to, Mathf.Max(0f, travel - 0.35f)));
            needle.SetPosition(1, Vector3.Lerp(from, to, travel));
            Fx.SetLine(needle, ShinobuFx.Steel, 1f - k, 0.03f);
        }
    }

    /// <summary>Visual ward: butterfly wings that beat, drift up, fade.</summary>
    internal class ShinobuButterflyFx : DemonSlayerFx
    {
        private Transform left;
        private Transform right;
        private readonly List<Color> bases = new List<Color>();
        private Vector3 drift;

        public void Init(Vector3 at, float size, float seconds)
        {
            transform.position = at;
            // A random yaw makes each butterfly face a different way.
            transform.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            transform.localScale = Vector3.one * size;
            // life is at least 0.2 s.
            life = Mathf.Max(0.2f, seconds);
            // Drift is mostly upward at 0.6–1.2 units per second, with up to ±0.5 sideways.
            drift = new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(0.6f, 1.2f), Random.Range(-0.5f, 0.5f));
            left = new GameObject("l").transform;
            left.SetParent(transform, false);
            right = new GameObject("r").transform;
            right.SetParent(transform, false);
            Color wingColor = new Color(0.62f, 0.38f, 0.95f, 0.85f);
            Color edge = new Color(0.95f, 0.85f, 1f, 0.9f);
            DemonSlayerKit.Shape(left, PrimitiveType.Sphere, new Vector3(-0.22f, 0f, 0.08f), new Vector3(0.4f, 0.02f, 0.3f), wingColor, mats);
            DemonSlayerKit.Shape(left, PrimitiveType.Sphere, new Vector3(-0.16f, 0f, -0.14f), new Vector3(0.26f, 0.02f, 0.2f), edge, mats);
            DemonSlayerKit.Shape(right, PrimitiveType.Sphere, new Vector3(0.22f, 0f, 0.08f), new Vector3(0.4f, 0.02f, 0.3f), wingColor, mats);
            DemonSlayerKit.Shape(right, PrimitiveType.Sphere, new Vector3(0.16f, 0f, -0.14f), new Vector3(0.26f, 0.02f, 0.2f), edge, mats);
            DemonSlayerKit.Shape(transform, PrimitiveType.Capsule, Vector3.zero, new Vector3(0.04f, 0.12f, 0.04f), new Color(0.15f, 0.1f, 0.2f, 1f), mats)
                .transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            // Records each material's starting colour by index so the fade can scale from it. The
            // loop in Tick walks both lists in step.
            foreach (Material m in mats) bases.Add(m != null ? m.color : Color.white);
            Hook();
        }

        protected override void Tick(float k)
        {
            // The wings flap ±55 degrees in mirror image at 22 radians per unit of t.
            float beat = Mathf.Sin(t * 22f) * 55f;
            left.localRotation = Quaternion.Euler(0f, 0f, -beat);
            right.localRotation = Quaternion.Euler(0f, 0f, beat);
            transform.position += drift * Time.deltaTime;
            // Full opacity until k = 0.6, then linear to 0 at k = 1. For example, k 0.8 gives 0.5.
            float a = 1f - Mathf.Clamp01((k - 0.6f) / 0.4f);
            for (int i = 0; i < mats.Count && i < bases.Count; i++)
                if (mats[i] != null) DemonSlayerKit.Tint(mats[i], bases[i], a);
        }
    }

    /// <summary>Visual ward: a slow ring of needles physically stitching an Eye.</summary>
    internal class ShinobuEyeFx : DemonSlayerFx
    {
        private Transform target;
        private Vector3 fallback;
        private int stabs;
        private int done;
        private float next;

        public void Init(Transform target, Vector3 at, int stabs)
        {
            this.target = target;
            fallback = at;
            this.stabs = stabs;
            // Duration covers every stab at 0.09 s spacing plus 0.6 s. For example, 8 stabs give
            // 1.32 s.
            life = stabs * 0.09f + 0.6f;
            Hook();
        }

        protected override void Tick(float k)
        {
            // Follows the target one unit above its pivot and falls back to the fixed point once
            // the target is gone.
            Vector3 center = target != null ? target.position + Vector3.up * 1f : fallback;
            // At most one stab per Tick, and none sooner than 0.09 after the previous one.
            if (done >= stabs || t < next) return;
            next = t + 0.09f;
            // Stabs are spaced evenly around a circle, and Max(1, stabs) keeps the divisor at
            // least 1.
            float a = done * Mathf.PI * 2f / Mathf.Max(1, stabs);
            // The needle starts twice this vector out, so 2 units away horizontally and between
            // -0.6 and 1.0 in height.
            Vector3 from = center + new Vector3(Mathf.Cos(a), Random.Range(-0.3f, 0.5f), Mathf.Sin(a)) * 2f;
            // The running stab count is passed as doses, so later stabs get larger poison puffs.
            ShinobuFx.Stab(from, center + Random.insideUnitSphere * 0.15f, done);
            // Butterflies hatch at the start point of every even-numbered stab.
            if (done % 2 == 0) ShinobuFx.Butterfly(from, 0.35f, 0.5f);
            done++;
        }
    }
}
