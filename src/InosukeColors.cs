/*
 * Holds shared colours and five short-lived Inosuke effects built on NoelleFxBase. Each Init
 * stores its geometry, sets life, builds line renderers or particles through NoelleKit and Fx,
 * then calls Hook. After that, Tick reads the progress k and the elapsed t from the base class to
 * lay out points and set fades every frame. InosukeLooseFx is the one effect with gameplay side
 * effects: it wraps an ObitoWalkThrough, refreshes it once a second, and restores it when the
 * effect is destroyed.
 */
using UnityEngine;

namespace JujutsuWand
{
    // Colour constants shared by the Inosuke visuals below.
    internal static class InosukeColors
    {
        /// <summary>
        /// Steel and Edge colour the paired lines of the slash and fang effects; Edge also colours
        /// the boar wedge and the crack marks, Dust the boar particles, and Feel the ripple rings.
        /// </summary>
        public static readonly Color Steel = new Color(0.72f, 0.82f, 0.95f, 1f);
        public static readonly Color Edge = new Color(0.35f, 0.55f, 1f, 1f);
        public static readonly Color Dust = new Color(0.55f, 0.47f, 0.36f, 1f);
        public static readonly Color Feel = new Color(0.5f, 0.75f, 1f, 1f);
    }

    // Two crossing slash arcs around a point, tilted at random, that sweep
    // open and fade.
    internal class InosukeSlashFx : NoelleFxBase
    {
        Vector3 center;
        float radius;
        Quaternion tilt;
        readonly LineRenderer[] arcs = new LineRenderer[2];

        public void Init(Vector3 center, float radius, float yaw, int index)
        {
            this.center = center;
            // A floor of 0.8 keeps the arcs visible for small or zero radii.
            this.radius = Mathf.Max(0.8f, radius);
            // The caller fixes the yaw, while pitch and roll each get a random ±35° so repeated
            // slashes don't line up.
            tilt = Quaternion.Euler(Random.Range(-35f, 35f), yaw, Random.Range(-35f, 35f));
            life = 0.35f;
            for (int i = 0; i < arcs.Length; i++)
                arcs[i] = NoelleKit.Line(transform, "arc" + i, 22, false, true);
            Hook();
        }

        protected override void Tick(float k)
        {
            float grow = Mathf.Clamp01(t / 0.12f);
            for (int i = 0; i < arcs.Length; i++)
            {
                var r = arcs[i];
                float start = i * Mathf.PI;   // the two arcs run across opposite ways
                for (int j = 0; j < r.positionCount; j++)
                {
                    float u = j / (float)(r.positionCount - 1);
                    // The span runs from -1.2 rad up to -1.2 + 2.4·grow, so the arc sweeps open
                    // from one end. Example: at grow 0.5 it covers -1.2 to 0 rad; fully grown it
                    // covers about 137°.
                    float a = start + Mathf.Lerp(-1.2f, 1.2f, u * grow);
                    // Odd points sit at 90% length, which gives the blade a jagged edge.
                    float len = radius * 0.85f * (j % 2 == 0 ? 1f : 0.9f);
                    r.SetPosition(j, center + tilt * new Vector3(
                        Mathf.Cos(a), 0f, Mathf.Sin(a)) * len);
                }
                Fx.SetLine(r, i == 0 ? InosukeColors.Steel : InosukeColors.Edge, 1f - k, 0.12f);
            }
        }
    }

    // Two parallel blade ribbons that shoot from one point towards another
    // and pull back.
    internal class InosukeFangFx : NoelleFxBase
    {
        Vector3 from, to;
        readonly LineRenderer[] blades = new LineRenderer[2];

        public void Init(Vector3 from, Vector3 to, int index)
        {
            this.from = from;
            this.to = to;
            life = 0.3f;
            for (int i = 0; i < 2; i++)
                blades[i] = NoelleKit.Line(transform, "blade" + i, 10, false, true);
            Hook();
        }

        protected override void Tick(float k)
        {
            // Points closer than 0.1 apart fall back to forward, so normalizing a near-zero vector
            // isn't relied on.
            var dir = (to - from).sqrMagnitude > 0.01f
                ? (to - from).normalized : Vector3.forward;
            // If dir points straight up or down the cross product is zero, and both blades start
            // at from with no sideways gap.
            var side = Vector3.Cross(Vector3.up, dir).normalized;
            // Reach climbs to 1 by k = 0.4 and falls back to 0 at k = 1. Example: k = 0.2 gives
            // 0.5, and k = 0.7 gives 1 − 0.3/0.6 = 0.5.
            float reach = k < 0.4f ? k / 0.4f : 1f - (k - 0.4f) / 0.6f;
            float span = Vector3.Distance(from, to) * reach;
            for (int i = 0; i < 2; i++)
            {
                var r = blades[i];
                var start = from + side * (i == 0 ? 0.18f : -0.18f);
                for (int j = 0; j < r.positionCount; j++)
                {
                    float u = j / (float)(r.positionCount - 1);
                    // A ±0.05 zigzag that shrinks to nothing at the tip.
                    r.SetPosition(j, start + dir * span * u
                        + Vector3.up * (j % 2 == 0 ? 0.05f : -0.05f) * (1f - u));
                }
                r.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.1f);   // tapers to a point at the far end
                Fx.SetLine(r, i == 0 ? InosukeColors.Steel : InosukeColors.Edge, 1f, 0.16f);
            }
        }
    }

    // Boar's Rush: a wedge riding ahead of the dashing caster, kicking up dust
    // behind him.
    internal class InosukeBoarFx : NoelleFxBase
    {
        Transform follow;          // when null, the wedge runs along start -> end instead
        Vector3 start, end;
        float dash;
        LineRenderer wedge;
        ParticleSystem dust;

        public void Init(Transform follow, Vector3 start, Vector3 end, float seconds)
        {
            this.follow = follow; this.start = start; this.end = end; dash = seconds;
            // The extra 0.6 s leaves room for the 0.3 s fade after the dash.
            life = seconds + 0.6f;
            wedge = NoelleKit.Line(transform, "wedge", 5, false, true);
            dust = Fx.NewParticles(transform, "dust", 300, 0.3f);
            Hook();
        }

        protected override void Tick(float k)
        {
            var drive = NoelleKit.Flat(end - start);
            // Crossing with up makes across horizontal and perpendicular to the drive direction.
            var across = Vector3.Cross(Vector3.up, drive);
            var at = follow != null ? follow.position
                : Vector3.Lerp(start, end, Mathf.Clamp01(t / dash));
            // The wedge is anchored 1.1 up and 0.9 along drive ahead of the caster, so it leads
            // him.
            var hooked = at + Vector3.up * 1.1f + drive * 0.9f;
            // Full strength during the dash, then gone 0.3 s later. Example: with a 0.5 s dash,
            // fade reaches 0 at t = 0.8.
            float fade = t < dash ? 1f : Mathf.Clamp01(1f - (t - dash) / 0.3f);
            // The five points form a chevron: two raised back tips spread 0.7 to each side,
            // narrowing to a nose 0.5 ahead of the anchor.
            wedge.SetPosition(0, hooked - drive * 0.8f + across * 0.7f + Vector3.up * 0.4f);
            wedge.SetPosition(1, hooked + drive * 0.2f + across * 0.2f);
            wedge.SetPosition(2, hooked + drive * 0.5f);
            wedge.SetPosition(3, hooked + drive * 0.2f - across * 0.2f);
            wedge.SetPosition(4, hooked - drive * 0.8f - across * 0.7f + Vector3.up * 0.4f);
            Fx.SetLine(wedge, InosukeColors.Edge, fade, 0.14f);
            // Emits five dust particles per frame until 0.1 s after the dash, thrown backwards
            // against drive and upward.
            if (t < dash + 0.1f)
                for (int i = 0; i < 5; i++)
                    Fx.Emit(dust,
                        at + Random.insideUnitSphere * 0.5f + Vector3.up * 0.2f,
                        -drive * 2f + Vector3.up * Random.Range(0.5f, 1.5f) + Random.insideUnitSphere,
                        Random.Range(0.2f, 0.45f), Random.Range(0.5f, 0.9f), InosukeColors.Dust);
        }
    }

    // Water Breathing pulse: a pair of expanding ground rings
    internal class InosukeRippleFx : NoelleFxBase
    {
        LineRenderer ring, ring2;
        float radius;

        public void Init(Vector3 at, float radius)
        {
            transform.position = at + Vector3.up * 0.1f;
            // Clamped to 3–40 so the rings neither vanish nor overshoot.
            this.radius = Mathf.Clamp(radius, 3f, 40f);
            life = 1.2f;
            ring = NoelleKit.Line(transform, "ring", 64, true, true);
            ring2 = NoelleKit.Line(transform, "ring2", 64, true, true);
            Hook();
        }

        protected override void Tick(float k)
        {
            NoelleKit.Circle(ring, transform.position, radius * k, Vector3.right, Vector3.forward, 0f, 0.03f, 9);
            // The inner ring lags by 0.15 of k and stays at zero radius until then.
            NoelleKit.Circle(ring2, transform.position, radius * Mathf.Max(0f, k - 0.15f),
                Vector3.right, Vector3.forward, 0f, 0f, 0);
            Fx.SetLine(ring, InosukeColors.Feel, (1f - k) * 0.8f, 0.08f);
            Fx.SetLine(ring2, InosukeColors.Feel, (1f - k) * 0.4f, 0.05f);
        }
    }

    // Joint Dislocation: flickering crack marks on the caster's torso while he
    // can pass through things; the pass-through is undone when the effect ends.
    internal class InosukeLooseFx : NoelleFxBase
    {
        YAPYAP.Pawn pawn;
        readonly LineRenderer[] marks = new LineRenderer[6];
        ObitoWalkThrough through;
        float nextRefresh;

        public void Init(YAPYAP.Pawn pawn, float seconds)
        {
            this.pawn = pawn; life = seconds;
            for (int i = 0; i < marks.Length; i++)
                marks[i] = NoelleKit.Line(transform, "mark" + i, 3, false, true);
            // If setup throws, the visuals still play; through stays null, so Tick and OnDestroy
            // skip it.
            try { through = new ObitoWalkThrough(pawn); }
            catch (System.Exception e) { Plugin.Log.LogWarning("Joint Dislocation: couldn't let you pass through things (" + e.Message + ")."); }
            Hook();
        }

        protected override void Tick(float k)
        {
            if (pawn == null || pawn.IsDead) { Kill(); return; }
            if (through != null && Time.time >= nextRefresh) { nextRefresh = Time.time + 1f; through.Refresh(); }
            // Fades in over 0.3 s and out over the final 0.5 s. Example: with life 4 at t = 3.75,
            // fade = 1 × 0.5 = 0.5.
            float fade = Mathf.Clamp01(t / 0.3f) * Mathf.Clamp01((life - t) / 0.5f);
            var at = pawn.transform.position;
            var face = NoelleKit.Flat(pawn.transform.forward);
            var side = Vector3.Cross(Vector3.up, face);
            // Six sites at heights 1.45, 1.15 and 0.9, mirrored to left and right of the torso.
            var sites = new[] { at + Vector3.up * 1.45f + side * 0.25f,
                                at + Vector3.up * 1.45f - side * 0.25f,
                                at + Vector3.up * 1.15f + side * 0.4f,
                                at + Vector3.up * 1.15f - side * 0.4f,
                                at + Vector3.up * 0.9f + side * 0.15f,
                                at + Vector3.up * 0.9f - side * 0.15f };
            for (int i = 0; i < marks.Length; i++)
            {
                // a fresh random direction each frame makes the marks crackle
                var mid = sites[i] + face * 0.15f;
                var dir = Random.onUnitSphere * 0.12f;
                marks[i].SetPosition(0, mid - dir);
                // The middle point is pushed sideways off dir, so each mark is a bent three-point
                // V.
                marks[i].SetPosition(1, mid + Vector3.Cross(dir, face) * 0.8f);
                marks[i].SetPosition(2, mid + dir);
                // Each mark has a 30% chance per frame of dropping to dim alpha, which makes it
                // flicker.
                Fx.SetLine(marks[i], InosukeColors.Edge, fade * (Random.value < 0.3f ? 0.3f : 0.9f), 0.03f);
            }
        }

        /// <summary>
        /// Restoring here covers every way the effect ends, including Kill on the caster's death.
        /// </summary>
        protected override void OnDestroy() { if (through != null) through.Restore(); base.OnDestroy(); }
    }

}
