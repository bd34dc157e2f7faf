/*
 * Defines four short effects on the LawKitAnim base. Each Init passes a duration to Begin and
 * builds its parts, and each Tick override repositions them every frame using the base's k, t and
 * life. DekuPunchFx sends rings and streaks from a start point to an end point after a one-off
 * flash, bolts and sparks. DekuAirFx moves a sphere with a swirl and then bursts once at the
 * target with a sound. DekuAuraFx follows a transform and spawns bolts and sparks at random
 * intervals. DekuWhipFx draws four wavy dark tendrils from above a followed transform toward a
 * grab point.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand
{
    internal class DekuPunchFx : LawKitAnim
    {
        private readonly List<LineRenderer> rings = new List<LineRenderer>();
        private readonly List<LineRenderer> streaks = new List<LineRenderer>();
        private readonly List<Vector3> streakOff = new List<Vector3>();
        /// <summary>
        /// a and b form an orthonormal pair perpendicular to dir; rings and offsets are laid out in
        /// that plane.
        /// </summary>
        private Vector3 from, to, dir, a, b;
        private float width, scale;

        public void Init(Vector3 from, Vector3 to, float width, float scale)
        {
            Begin(0.55f + 0.2f * scale);
            this.from = from;
            this.to = to;
            this.width = Mathf.Max(0.3f, width);
            this.scale = scale;
            // If from and to almost coincide, forward is used as the direction.
            dir = (to - from).sqrMagnitude > 1e-4f ? (to - from).normalized : Vector3.forward;
            a = Vector3.Cross(dir, Vector3.up);
            // A near-vertical dir makes the cross with up vanish, so right is used instead.
            if (a.sqrMagnitude < 1e-3f) a = Vector3.right;
            a.Normalize();
            b = Vector3.Cross(dir, a).normalized;
            transform.position = from;

            for (int i = 0; i < 3; i++) rings.Add(Line("ring" + i, Fx.SoftLine, 28, true));
            // The streak count scales with scale: 8 at scale 1, 4 at scale 0.5.
            int n = Mathf.RoundToInt(8 * scale);
            for (int i = 0; i < n; i++)
            {
                streaks.Add(Line("streak" + i, Fx.SoftLine, 2, false));
                float th = Random.value * Mathf.PI * 2f;
                // Each streak gets a fixed offset at a random angle, 0.2–0.9 widths from the axis.
                streakOff.Add((a * Mathf.Cos(th) + b * Mathf.Sin(th)) * this.width * Random.Range(0.2f, 0.9f));
            }
            LawKitFx.Flash(from + dir * 0.4f, new Color(0.6f, 1f, 0.7f, 0.9f), 0.9f * scale, 0.25f);
            // 3 bolts plus round(2 × scale); scale 1 gives 5.
            int bolts = 3 + Mathf.RoundToInt(scale * 2f);
            for (int i = 0; i < bolts; i++)
            {
                var s = from + dir * Random.Range(0f, 0.6f);
                var e = Vector3.Lerp(from, to, Random.Range(0.3f, 1f)) + (a * Random.Range(-1f, 1f) + b * Random.Range(-1f, 1f)) * this.width * 0.5f;
                LawKitFx.Bolt(s, e, DekuShared.Green, 0.07f * scale, 0.3f);
            }
            LawKitFx.Sparks(from + dir * 0.5f, DekuShared.Green, Mathf.RoundToInt(20 * scale), 6f, 0.09f, 0.5f, 0.5f);
        }

        protected override void Tick(float k)
        {
            float dist = Vector3.Distance(from, to);
            for (int i = 0; i < rings.Count; i++)
            {
                // The three rings are staggered by 0.18. Ring 0 travels from k = 0 to 0.625, and
                // ring 2 from k = 0.225 to 0.85.
                float phase = Mathf.Clamp01(k * 1.6f - i * 0.18f);
                Vector3 c = from + dir * dist * phase;
                // A ring grows from 0.4 to 1.3 widths as it travels.
                float rr = width * (0.4f + phase * 0.9f);
                var ln = rings[i];
                for (int p = 0; p < ln.positionCount; p++)
                {
                    float th = p / (float)ln.positionCount * Mathf.PI * 2f;
                    ln.SetPosition(p, c + (a * Mathf.Cos(th) + b * Mathf.Sin(th)) * rr);
                }
                // A ring fades out as it advances and is fully transparent before it starts and
                // after it arrives.
                Fx.SetLine(ln, new Color(0.85f, 1f, 0.9f), (phase > 0f && phase < 1f ? 1f - phase : 0f) * 0.8f, 0.12f * scale);
            }
            for (int i = 0; i < streaks.Count; i++)
            {
                // Streak heads lead at k × 1.4 of the distance, with tails 0.35 behind. At k = 0.5
                // a streak spans 0.35 to 0.7 of the distance.
                float lead = Mathf.Clamp01(k * 1.4f);
                Vector3 s = from + dir * dist * Mathf.Max(0f, lead - 0.35f) + streakOff[i];
                Vector3 e = from + dir * dist * lead + streakOff[i];
                streaks[i].SetPosition(0, s);
                streaks[i].SetPosition(1, e);
                Fx.SetLine(streaks[i], Color.white, (1f - k) * 0.6f, 0.05f);
            }
        }
    }

    internal class DekuAirFx : LawKitAnim
    {
        private Vector3 from, to;
        private float radius;
        private Transform ball;
        private Material mat;
        private LineRenderer swirl;
        private EventReference impact;
        private float travel;
        private bool burst;

        public void Init(Vector3 from, Vector3 to, float radius, EventReference impact)
        {
            this.from = from;
            this.to = to;
            this.radius = Mathf.Max(0.3f, radius);
            this.impact = impact;
            // Flight time is distance / 60, clamped to 0.05–0.4 s; 12 m gives 0.2 s. The lifetime
            // adds 0.5 s for the burst.
            travel = Mathf.Clamp(Vector3.Distance(from, to) / 60f, 0.05f, 0.4f);
            Begin(travel + 0.5f);
            transform.position = from;
            mat = Mat(new Color(0.85f, 1f, 0.95f, 0.35f));
            ball = Part(PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.5f, Vector3.zero, mat).transform;
            swirl = Line("swirl", Fx.SoftLine, 24, true);
        }

        protected override void Tick(float k)
        {
            if (t < travel)
            {
                transform.position = Vector3.Lerp(from, to, t / travel);
                var cam = Camera.main;
                var viewer = cam != null ? cam.transform.forward : Vector3.forward;
                // The swirl lies in the plane facing the camera's forward direction, falling back
                // to right when that direction is vertical.
                var rIn = Vector3.Cross(viewer, Vector3.up).normalized;
                if (rIn.sqrMagnitude < 1e-3f) rIn = Vector3.right;
                var uIn = Vector3.Cross(viewer, rIn).normalized;
                for (int p = 0; p < swirl.positionCount; p++)
                {
                    // Spins at 30 rad/s, with a radius that wobbles ±30% in three lobes.
                    float th = p / (float)swirl.positionCount * Mathf.PI * 2f + t * 30f;
                    float rr = 0.3f * (1f + 0.3f * Mathf.Sin(th * 3f));
                    swirl.SetPosition(p, transform.position + (rIn * Mathf.Cos(th) + uIn * Mathf.Sin(th)) * rr);
                }
                Fx.SetLine(swirl, Color.white, 0.7f, 0.06f);
                return;
            }
            // The flag makes the burst happen exactly once, on the first tick after the flight.
            if (!burst)
            {
                burst = true;
                transform.position = to;
                ball.gameObject.SetActive(false);
                swirl.enabled = false;
                var dir = (to - from).normalized;
                LawKitFx.Ring(to, dir, new Color(0.85f, 1f, 0.9f), radius * 1.6f, 0.4f, 0.2f);
                LawKitFx.Flash(to, new Color(0.9f, 1f, 0.95f, 0.6f), radius * 1.4f, 0.3f);
                LawKitFx.Sparks(to, Color.white, 16, 6f, 0.08f, 0.4f, 0.5f);
                Fx.PlaySound(impact, to);
            }
        }
    }

    internal class DekuAuraFx : LawKitAnim
    {
        private Transform follow;
        private Color c;
        private float next;
        private ParticleSystem sparks;

        public void Init(Transform follow, float seconds, Color c)
        {
            Begin(Mathf.Max(0.5f, seconds));
            this.follow = follow;
            this.c = c;
            transform.position = follow.position;
            sparks = Fx.NewParticles(transform, "sparks", 120, 0f);
        }

        protected override void Tick(float k)
        {
            if (follow == null) { Destroy(gameObject); return; }
            transform.position = follow.position;
            // A new bolt comes every 0.08–0.18 s rather than every frame.
            if (t < next) return;
            next = t + Random.Range(0.08f, 0.18f);
            // Origin is 0.3–1.7 above the followed position, scattered within 0.35.
            var p = follow.position + Vector3.up * Random.Range(0.3f, 1.7f) + Random.insideUnitSphere * 0.35f;
            LawKitFx.Bolt(p, p + Random.onUnitSphere * Random.Range(0.25f, 0.55f), c, 0.04f, 0.12f);
            for (int i = 0; i < 3; i++) Fx.Emit(sparks, p, Random.onUnitSphere * 1.2f, 0.05f, 0.3f, c);
        }
    }

    internal class DekuWhipFx : LawKitAnim
    {
        private static readonly Color Dark = new Color(0.04f, 0.04f, 0.06f, 1f);
        private readonly List<LineRenderer> tendrils = new List<LineRenderer>();
        private readonly List<float> seeds = new List<float>();
        private Transform follow;
        private Vector3 grab;

        public void Init(Transform follow, Vector3 grab, float seconds)
        {
            Begin(Mathf.Max(0.3f, seconds));
            this.follow = follow;
            this.grab = grab;
            for (int i = 0; i < 4; i++)
            {
                tendrils.Add(Line("tendril" + i, Fx.LineMaterial, 16, false));
                seeds.Add(Random.value * 10f);
            }
            LawKitFx.Sparks(grab, new Color(0.2f, 0.2f, 0.25f), 10, 3f, 0.1f, 0.4f, 0.5f);
        }

        protected override void Tick(float k)
        {
            if (follow == null) { Destroy(gameObject); return; }
            // Tendrils start 1.2 above the followed transform, and their far end reaches the grab
            // point over the first 0.12 s.
            Vector3 hand = follow.position + Vector3.up * 1.2f;
            float reach = Mathf.Clamp01(t / 0.12f);
            Vector3 toGrab = Vector3.Lerp(hand, grab, reach) - hand;
            // Sideways axes for the wave, with a fallback when the reach is vertical. With zero
            // reach, normalized gives zero and the same fallback applies.
            Vector3 perp = Vector3.Cross(toGrab.normalized, Vector3.up);
            if (perp.sqrMagnitude < 1e-3f) perp = Vector3.right;
            perp.Normalize();
            Vector3 perp2 = Vector3.Cross(perp, toGrab.normalized);
            for (int i = 0; i < tendrils.Count; i++)
            {
                var ln = tendrils[i];
                int n = ln.positionCount;
                for (int p = 0; p < n; p++)
                {
                    float f = p / (float)(n - 1);
                    // The sin(f·π) envelope is 0 at both ends, so only the middle of each tendril
                    // waves.
                    float a = Mathf.Sin(f * 9f + t * 14f + seeds[i]) * 0.18f * Mathf.Sin(f * Mathf.PI);
                    float b = Mathf.Cos(f * 7f + t * 11f + seeds[i]) * 0.12f * Mathf.Sin(f * Mathf.PI);
                    ln.SetPosition(p, hand + toGrab * f + perp * a + perp2 * b);
                }
                // Fades out over the last 0.2 s of the lifetime, and the tendril tapers to a 0.02
                // end width.
                Fx.SetLine(ln, Dark, Mathf.Clamp01((life - t) / 0.2f), 0.07f);
                ln.endWidth = 0.02f;
            }
        }
    }
}
