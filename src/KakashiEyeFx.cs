/*
 * Places single-target lightning bolts. KakashiEye.Position returns the head bone's position when
 * there is one. Otherwise it estimates a spot ahead of and above the neck. KakashiBoltFx.Init
 * builds every line, light and spark burst once. Rebuild rerolls the jagged paths into reused
 * arrays, and Apply sets brightness and width from a 0–1 level. Update rebuilds on a fixed timer
 * and fades linearly over Life. It blanks everything once at Life, then waits 0.8 s more before
 * destroying the object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>Where Kakashi's left eye is, wherever his body happens to be.</summary>
    internal static class KakashiEye
    {
        public static Vector3 Position(YAPYAP.Pawn pawn)
        {
            // A null pawn yields the world origin.
            if (pawn == null) return Vector3.zero;
            var head = Bones.Get(pawn, HumanBodyBones.Head);
            if (head != null) return head.position;
            // The clamp keeps an extreme body scale from throwing the estimated eye far from the
            // neck.
            float s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.1f, 4f);
            Vector3 fwd = DomainHelpers.Flat(Bones.Facing(pawn));
            // This is the horizontal axis across the face; for a pawn facing +Z it comes out as
            // −X.
            Vector3 right = Vector3.Cross(fwd, Vector3.up).normalized;
            // The eye sits where a face would: up and out in front of the neck.
            var neck = Bones.Get(pawn, HumanBodyBones.Neck);
            Vector3 hub = neck != null ? neck.position : Bones.Guess(pawn, HumanBodyBones.Neck);
            // At scale 1 the eye lands 0.11 ahead of, 0.05 above and 0.035 to the side of the
            // neck.
            return hub + fwd * (0.11f * s) + Vector3.up * (0.05f * s) + right * (0.035f * s);
        }
    }

    /// <summary>One single-target Raikiri bolt: a jagged streak of lightning from the caster's
    /// eye to where it lands, with a burst of sparks at both ends.</summary>
    internal class KakashiBoltFx : MonoBehaviour
    {
        private const float Life = 0.38f;
        private Vector3 from, to;
        private Vector3[] main, strand;
        private readonly Vector3[] forkPts = new Vector3[6];
        private readonly Vector3[] arcPts = new Vector3[5];
        private LineRenderer glow, core, second;
        private readonly List<LineRenderer> forks = new List<LineRenderer>();
        private readonly List<LineRenderer> arcs = new List<LineRenderer>();
        private Light flash, tipLight;
        private float t, nextJitter;
        private bool off;

        public void Init(Vector3 from, Vector3 to, bool hit)
        {
            this.from = from;
            this.to = to;
            transform.position = to;
            // Points are spaced about every 0.55 units. For example, 11 units gives Ceil(20) = 20
            // segments and 21 points, while 2 units gives 4 segments, raised to 6, for 7 points.
            int points = Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(from, to) / 0.55f), 6, 64) + 1;
            main = new Vector3[points];
            strand = new Vector3[points];
            glow = Bolt("glow", Fx.SoftLine, points);
            core = Bolt("core", Fx.LineMaterial, points);
            second = Bolt("second", Fx.LineMaterial, points);
            // All forks share forkPts, and all arcs share arcPts. Each line takes its positions at
            // SetPositions, so the buffer is simply refilled for the next line.
            for (int i = 0; i < 6; i++) forks.Add(Bolt("fork", Fx.LineMaterial, forkPts.Length));
            for (int i = 0; i < 5; i++) arcs.Add(Bolt("arc", Fx.LineMaterial, arcPts.Length));

            var l1 = new GameObject("flash");
            l1.transform.SetParent(transform, false);
            flash = Fx.AddLight(l1, new Color(0.65f, 0.8f, 1f), 12f);
            var l2 = new GameObject("tip");
            l2.transform.SetParent(transform, false);
            // The object sits at the target, so this light is placed at the eye in world space.
            l2.transform.position = from;
            tipLight = Fx.AddLight(l2, new Color(0.6f, 0.78f, 1f), 4f);

            var sparks = Fx.NewParticles(transform, "sparks", 160, 1.1f);
            // A landed hit throws 70 sparks at the target; a miss throws 40.
            int burst = hit ? 70 : 40;
            for (int i = 0; i < burst; i++)
            {
                Vector3 v = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 9f) + Vector3.up * 1.5f;
                Fx.Emit(sparks, to, v, UnityEngine.Random.Range(0.04f, 0.12f), UnityEngine.Random.Range(0.2f, 0.6f),
                    UnityEngine.Random.value < 0.5f ? Fx.KakashiBoltGlow : Fx.KakashiBoltCore);
            }
            for (int i = 0; i < 14; i++)
            {
                Fx.Emit(sparks, from, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(0.5f, 2.5f), UnityEngine.Random.Range(0.03f, 0.07f),
                    UnityEngine.Random.Range(0.1f, 0.25f), Fx.KakashiBoltCore);
            }
            Fx.Shake(to, 12f, hit ? 0.32f : 0.22f);

            // Building the path and applying full brightness here means the bolt is visible on its
            // very first frame.
            Rebuild();
            Apply(1f);
        }

        private LineRenderer Bolt(string name, Material mat, int points)
        {
            var l = Fx.NewLine(transform, name);
            l.sharedMaterial = mat;
            l.positionCount = points;
            l.numCapVertices = 0;
            l.numCornerVertices = 1;
            return l;
        }

        private void Rebuild()
        {
            float dist = Vector3.Distance(from, to);
            Fx.Jagged(main, from, to, Mathf.Clamp(dist * 0.04f, 0.12f, 0.7f));
            glow.SetPositions(main);
            core.SetPositions(main);
            // A second, looser strand follows its own path alongside the main one.
            Fx.Jagged(strand, from, to, Mathf.Clamp(dist * 0.06f, 0.15f, 0.9f));
            second.SetPositions(strand);
            foreach (var f in forks)
            {
                // The integer Range excludes its upper bound, so forks start only from interior
                // points. Max(2, …) keeps that range non-empty.
                var start = main[UnityEngine.Random.Range(1, Mathf.Max(2, main.Length - 1))];
                var end = start + UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(0.5f, 1.6f);
                Fx.Jagged(forkPts, start, end, 0.18f);
                f.SetPositions(forkPts);
            }
            foreach (var a in arcs)
            {
                var end = to + UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(0.4f, 1.1f);
                Fx.Jagged(arcPts, to, end, 0.15f);
                a.SetPositions(arcPts);
            }
        }

        private void Apply(float k)
        {
            // The odd frame the whole bolt dims, so it strobes rather than fading smoothly.
            float flicker = UnityEngine.Random.value < 0.18f ? 0.35f : 1f;
            float alpha = k * flicker;
            // As k falls from 1 to 0, the glow narrows from 0.55 to 0.33.
            Fx.SetLine(glow, Fx.KakashiBoltGlow, 0.8f * alpha, 0.55f * (0.6f + 0.4f * k));
            Fx.SetLine(core, Fx.KakashiBoltCore, alpha, 0.075f);
            Fx.SetLine(second, Fx.KakashiBoltGlow, 0.7f * alpha, 0.03f);
            foreach (var f in forks) Fx.SetLine(f, Fx.KakashiBoltGlow, 0.85f * alpha, 0.03f);
            foreach (var a in arcs) Fx.SetLine(a, Fx.KakashiBoltCore, 0.9f * alpha, 0.025f);
            if (flash != null) flash.intensity = 12f * alpha;
            if (tipLight != null) tipLight.intensity = 5f * alpha;
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The object outlives the bolt by 0.8 s, which covers the sparks' 0.6 s maximum
            // lifetime.
            if (t >= Life + 0.8f) { Destroy(gameObject); return; }
            if (t >= Life)
            {
                // The off flag makes the blanking call run only once instead of every frame.
                if (!off) { off = true; Apply(0f); }
                return;
            }
            // The path re-jitters about every 0.035 s of game time, no matter how often Update
            // runs.
            if (Time.time >= nextJitter)
            {
                Rebuild();
                nextJitter = Time.time + 0.035f;
            }
            Apply(1f - t / Life);
        }
    }
}
