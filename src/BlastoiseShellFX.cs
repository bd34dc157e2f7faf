using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The standing shell, visibly: a dome grows up over the Blastoise with dark seams and a
    // hexagonal rim on top, and scales with the pawn's own height. One per pawn; it fades out
    // when ended, when the pawn dies, or when its time runs out.
    internal class BlastoiseShellFx : MonoBehaviour
    {
        /// <summary>
        /// At most one shell per pawn. An entry is removed only by the instance it still points to
        /// (see OnDestroy).
        /// </summary>
        private static readonly Dictionary<YAPYAP.Pawn, BlastoiseShellFx> Active = new Dictionary<YAPYAP.Pawn, BlastoiseShellFx>();

        private YAPYAP.Pawn pawn;
        private float until;          // game time the shell ends on its own
        private float t;               // this effect's own life, for the grow and the fade
        private float endAt = -1f;     // this effect's own time when the fade starts; -1 = held
        private Transform dome;
        private LineRenderer rim;
        private readonly List<LineRenderer> seams = new List<LineRenderer>();

        public static void Begin(YAPYAP.Pawn pawn, float seconds)
        {
            // The replaced shell's OnDestroy runs later. By then Active holds the new one, so the
            // new entry survives.
            if (Active.TryGetValue(pawn, out var old) && old != null) Destroy(old.gameObject);
            var fx = new GameObject("MOD_BlastoiseShell").AddComponent<BlastoiseShellFx>();
            // Registered before Init, so an End() call that arrives straight away still finds it.
            Active[pawn] = fx;
            fx.Init(pawn, seconds);
        }

        public static void End(YAPYAP.Pawn pawn)
        {
            // Only starts the fade. A second call keeps the first fade time, and an unknown or
            // null pawn is ignored.
            if (pawn != null && Active.TryGetValue(pawn, out var fx) && fx != null && fx.endAt < 0f) fx.endAt = fx.t;
        }

        private void Init(YAPYAP.Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // Runs 0.3s past the requested time before the fade begins.
            until = Time.time + seconds + 0.3f;

            Material m = Fx.MahitoMat(Fx.BlastoiseShellColor, 0.05f);
            if (m != null)
            {
                dome = new GameObject("dome").transform;
                dome.SetParent(transform, false);
                Fx.Part(dome, PrimitiveType.Sphere, new Vector3(0f, 0.55f, 0f), new Vector3(1.7f, 1.5f, 1.7f), Vector3.zero, m);
                Material rm = Fx.MahitoMat(Fx.BlastoiseRim, 0.05f);
                if (rm != null) Fx.Part(dome, PrimitiveType.Cylinder, new Vector3(0f, 0.12f, 0f), new Vector3(1.85f, 0.12f, 1.85f), Vector3.zero, rm);
                // A starting size only. Update sets the scale from the first frame.
                dome.localScale = Vector3.one * 0.1f;
            }

            if (Fx.LineMaterial != null)
            {
                for (int i = 0; i < 6; i++)
                {
                    LineRenderer r = Fx.NewLine(transform, "seam" + i);
                    r.positionCount = 12;
                    seams.Add(r);
                }
                rim = Fx.NewLine(transform, "ring");
                rim.loop = true;
                rim.positionCount = 6;
            }

            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            // Every way of ending leads to one fade start, and the first one wins.
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                // Linger out 0.25s from the moment the shell ended, on this effect's own clock.
                if (endAt < 0f) endAt = t;
            }
            float grow = Mathf.Clamp01(t / 0.25f);                               // 0..1 fade in
            float fade = endAt >= 0f ? 1f - Mathf.Clamp01((t - endAt) / 0.25f) : 1f; // 1..0 fade out
            if (fade <= 0f) { Destroy(gameObject); return; }

            // Scale the dome with the pawn's own height, then fold in the in/out fade.
            float s = grow * fade * Mathf.Max(0.4f, pawn != null ? pawn.transform.localScale.y : 1f);
            Vector3 center = pawn != null ? pawn.transform.position : transform.position;
            transform.position = center; // follow the pawn's feet
            // Floored at 0.01 so the dome never reaches zero scale.
            if (dome != null) dome.localScale = Vector3.one * Mathf.Max(0.01f, s);

            for (int i = 0; i < seams.Count; i++)
            {
                float rot = (float)i / seams.Count * Mathf.PI * 2f;
                for (int k = 0; k < 12; k++)
                {
                    // th sweeps 0→π/2, so each seam is a quarter arc from the base to the top.
                    // 0.86 × 1.01 ≈ 0.87 sits just outside the sphere's 1.7 / 2 = 0.85 radius.
                    float th = k / 11f * Mathf.PI * 0.5f;
                    Vector3 p = new Vector3(Mathf.Cos(rot) * Mathf.Cos(th) * 0.86f, Mathf.Sin(th) * 0.76f, Mathf.Sin(rot) * Mathf.Cos(th) * 0.86f);
                    seams[i].SetPosition(k, center + (Vector3.up * 0.55f + p * 1.01f) * s);
                }
                Fx.SetLine(seams[i], new Color(0.12f, 0.16f, 0.22f, 1f), 0.9f, 0.03f);
            }
            if (rim != null)
            {
                for (int k = 0; k < 6; k++)
                {
                    float a = (float)k / 6 * Mathf.PI * 2f;
                    // A hexagon of radius 0.45 lies near the top of the dome, whose peak is at
                    // 0.55 + 0.75 = 1.3.
                    rim.SetPosition(k, center + (Vector3.up * 1.15f + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.45f) * s);
                }
                Fx.SetLine(rim, new Color(0.12f, 0.16f, 0.22f, 1f), 0.9f, 0.035f);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Leaves the entry alone if Begin has already put a newer shell there.
            if (pawn != null && Active.TryGetValue(pawn, out var cur) && cur == this) Active.Remove(pawn);
        }
    }
}
