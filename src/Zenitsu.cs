/*
 * A colour palette and three short-lived spell effects built on NoelleFxBase. Each Init stores its
 * geometry, sets the inherited life, builds lines through NoelleKit and calls Hook last. After
 * that, the Tick overrides animate from the inherited t and life and from k, which the bolt and
 * scream use as a 0–1 fade.
 */
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>The yellow-and-flame language of the spell cards.</summary>
    internal static class ZenitsuColors
    {
        /// <summary>
        /// Core is a near-white yellow for inner lines, Bolt the saturated yellow for outer lines
        /// and sparks, and Flame the orange of the dragon's body.
        /// </summary>
        public static readonly Color Core = new Color(1f, 1f, 0.85f, 1f);
        public static readonly Color Bolt = new Color(1f, 0.85f, 0.15f, 1f);
        public static readonly Color Flame = new Color(1f, 0.42f, 0.08f, 1f);
    }

    /// <summary>
    /// Lightning dancing along the cast direction, with a burst of sparks.
    /// </summary>
    internal class ZenitsuBoltTrailFx : NoelleFxBase
    {
        private Vector3 a, b;
        private float size;
        private LineRenderer glow;
        private LineRenderer core;
        /// <summary>
        /// A 14-point polyline shared by both the glow and the core line.
        /// </summary>
        private readonly Vector3[] pts = new Vector3[14];
        /// <summary>
        /// Time.time of the next re-jag.
        /// </summary>
        private float nextJag;

        public void Init(Vector3 a, Vector3 b, float seconds, float size)
        {
            this.a = a; this.b = b; this.size = size; life = seconds;
            glow = NoelleKit.Line(transform, "glow", pts.Length, false, true);
            core = NoelleKit.Line(transform, "core", pts.Length, false, true);
            var sp = Fx.NewParticles(transform, "sparks", 120, 0.5f);
            // A one-off burst of 40 sparks at random points along a→b, emitted only at Init.
            for (var i = 0; i < 40; i++)
                Fx.Emit(sp, Vector3.Lerp(a, b, Random.value) + Random.insideUnitSphere * 0.3f,
                    Random.insideUnitSphere * 3f, Random.Range(0.04f, 0.1f), 0.4f, ZenitsuColors.Bolt);
            Hook();
        }

        protected override void Tick(float k)
        {
            if (Time.time >= nextJag)
            {
                // Re-jags 20 times per second whatever the frame rate.
                nextJag = Time.time + 0.05f;
                // Reset to a straight a→b line first, so jag offsets never accumulate from one
                // step to the next.
                for (var i = 0; i < pts.Length; i++)
                    pts[i] = Vector3.Lerp(a, b, i / (float)(pts.Length - 1));
                Fx.Jagged(pts, a, b, 0.35f * size);
                glow.SetPositions(pts);
                core.SetPositions(pts);
            }
            var f = 1f - k;
            // A 15 % chance per frame of dimming to 40 %, which makes the bolt flicker.
            var flick = Random.value < 0.15f ? 0.4f : 1f;
            Fx.SetLine(glow, ZenitsuColors.Bolt, f * flick, 0.3f * size);
            Fx.SetLine(core, ZenitsuColors.Core, f * flick, 0.09f * size);
        }
    }

    /// <summary>A flaming dragon thrusting along the cast, jaws snapping at its head.</summary>
    internal class ZenitsuDragonFx : NoelleFxBase
    {
        private Vector3 a, b;
        private float dash;
        private LineRenderer flame;
        private LineRenderer bolt;
        private LineRenderer jawTop;
        private LineRenderer jawBottom;
        private ParticleSystem embers;
        private readonly Vector3[] pts = new Vector3[24];

        public void Init(Vector3 a, Vector3 b, float seconds)
        {
            // dash is how long the head takes to travel a→b; the 0.05 floor keeps t / dash finite.
            // life adds a 0.9-second tail for the fade.
            this.a = a; this.b = b; dash = Mathf.Max(0.05f, seconds); life = seconds + 0.9f;
            flame = NoelleKit.Line(transform, "flame", pts.Length, false, true);
            bolt = NoelleKit.Line(transform, "bolt", pts.Length, false, true);
            jawTop = NoelleKit.Line(transform, "jt", 3, false, true);
            jawBottom = NoelleKit.Line(transform, "jb", 3, false, true);
            embers = Fx.NewParticles(transform, "embers", 600, -0.4f);
            Hook();
        }

        protected override void Tick(float k)
        {
            var adv = Mathf.Clamp01(t / dash); // where the thrust is, along a→b
            // If a and b are under 0.1 apart, the direction falls back to world forward.
            var dir = (b - a).sqrMagnitude > 0.01f ? (b - a).normalized : Vector3.forward;
            var sideAxis = Vector3.Cross(Vector3.up, dir).normalized;
            var len = Vector3.Distance(a, b);
            // The head slides linearly from a to b over dash seconds.
            var head = a + dir * len * adv;

            // The body winds in a sine back from the head along the path covered so far.
            for (var i = 0; i < pts.Length; i++)
            {
                var u = i / (float)(pts.Length - 1);
                // d runs from 0 at the head to len·adv at the last point, so the body always
                // reaches back to a.
                var d = u * len * adv;
                // A travelling sine with amplitude 0.5 at the head, tapering to 0.25 at the tail.
                var s = Mathf.Sin(d * 0.8f - t * 25f) * 0.5f * (1f - u * 0.5f);
                pts[i] = head - dir * d + sideAxis * s + Vector3.up * Mathf.Cos(d * 0.6f - t * 20f) * 0.3f;
            }
            flame.SetPositions(pts);
            bolt.SetPositions(pts);
            // The width curve runs from full at the head (point 0) to 30 % at the tail.
            flame.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.3f);
            // fade stays at 1 until the last 0.9 seconds. With seconds = 0.5, life = 1.4, so at t
            // = 0.95 fade = 0.5.
            var fade = Mathf.Clamp01((life - t) / 0.9f);
            Fx.SetLine(flame, ZenitsuColors.Flame, fade, 1.1f);
            Fx.SetLine(bolt, ZenitsuColors.Core, fade * (Random.value < 0.2f ? 0.5f : 1f), 0.25f);

            // The jaws: a snapping mouth that fades once the thrust has landed.
            var snap = 0.5f + Mathf.Sin(t * 30f) * 0.15f;
            jawTop.SetPosition(0, head - dir * 0.3f);
            jawTop.SetPosition(1, head + dir * 1.2f + Vector3.up * snap);
            jawTop.SetPosition(2, head + dir * 1.5f + Vector3.up * (snap * 0.4f));
            jawBottom.SetPosition(0, head - dir * 0.3f);
            jawBottom.SetPosition(1, head + dir * 1.1f - Vector3.up * snap);
            jawBottom.SetPosition(2, head + dir * 1.4f - Vector3.up * (snap * 0.4f));
            // The jaws stay fully lit while the head is still travelling, then follow the body's
            // fade.
            var fangFade = adv < 1f ? 1f : fade;
            Fx.SetLine(jawTop, ZenitsuColors.Bolt, fangFade, 0.18f);
            Fx.SetLine(jawBottom, ZenitsuColors.Bolt, fangFade, 0.18f);

            // Eight embers per frame, so the total grows with frame rate.
            for (var i = 0; i < 8; i++)
                Fx.Emit(embers, pts[Random.Range(0, pts.Length)] + Random.insideUnitSphere * 0.4f,
                    Vector3.up * Random.Range(0.5f, 2.5f) + Random.insideUnitSphere,
                    Random.Range(0.08f, 0.25f), Random.Range(0.4f, 0.8f),
                    Random.value < 0.6f ? ZenitsuColors.Flame : ZenitsuColors.Bolt);
        }
    }

    /// <summary>Thunder yelp: expanding bolt rings around Zenitsu.</summary>
    internal class ZenitsuScreamFx : NoelleFxBase
    {
        private readonly LineRenderer[] rings = new LineRenderer[4];
        private float radius;

        public void Init(Vector3 at, float radius)
        {
            transform.position = at;
            // The radius is floored at 1.
            this.radius = Mathf.Max(1f, radius);
            life = 0.9f;
            for (var i = 0; i < rings.Length; i++)
                rings[i] = NoelleKit.Line(transform, "ring" + i, 36, true, true);
            Hook();
        }

        protected override void Tick(float k)
        {
            for (var i = 0; i < rings.Length; i++)
            {
                // Each ring starts 0.12 seconds after the previous one and expands over 0.5
                // seconds. The fourth starts at 0.36 and finishes at 0.86, just inside life 0.9.
                var phase = Mathf.Clamp01((t - i * 0.12f) / 0.5f);
                var line = rings[i];
                for (var n = 0; n < line.positionCount; n++)
                {
                    var a = n / (float)line.positionCount * Mathf.PI * 2f;
                    // Every other point sits at 88 % of the radius, giving the ring a zigzag edge.
                    var rr = radius * phase * (n % 2 == 0 ? 1f : 0.88f);
                    line.SetPosition(n, transform.position + new Vector3(
                        Mathf.Cos(a), Mathf.Sin(a * 3f + i) * 0.08f, Mathf.Sin(a)) * rr);
                }
                Fx.SetLine(line, i % 2 == 0 ? ZenitsuColors.Bolt : ZenitsuColors.Core,
                    phase > 0 ? 1f - phase : 0f, 0.1f);
            }
        }
    }
}
