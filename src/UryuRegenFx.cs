/*
 * Draws effects for a staggered volley of arrows striking planned spots, a blade that flies to a
 * point and lingers, five shards flying outward, a ring that follows a pawn, an expanding sensing
 * pulse and an arcing thread between a pawn and a transform. Each class advances its own timer t
 * in Update and destroys its GameObject when its time or condition runs out. The classes that
 * subscribe to RoundEvents in Init unsubscribe in OnDestroy. UryuSeeleFx also keeps a static list
 * of live blades so that Explode can remove the ones aimed near a point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Each planned spot gets an arrow that streaks in along a slanted path and then a ring that
    /// spreads where it lands, with the spots staggered across the given seconds.
    /// </summary>
    internal class UryuRegenFx : MonoBehaviour
    {
        private Vector3[] spots;
        private LineRenderer[] arrows;
        private LineRenderer[] rings;
        private float seconds;
        private float t;
        private Vector3 slant;

        public void Init(Vector3 center, float radius, float seconds, int count, int seed)
        {
            spots = UryuRegenPlan.Spots(center, radius, count, seed);
            this.seconds = seconds;
            transform.position = center;
            // The seed also sets the yaw of the arrows' slant, so the same seed gives the same
            // approach direction.
            slant = Quaternion.Euler(0f, seed % 360, 0f) * new Vector3(0f, 1f, 0.35f).normalized;

            // One arrow and one ring per spot, both hidden until that spot's turn.
            arrows = new LineRenderer[count];
            rings = new LineRenderer[count];
            for (int i = 0; i < count; i++)
            {
                arrows[i] = OrihimeKit.Line(transform, "arrow" + i, 2);
                rings[i] = OrihimeKit.Line(transform, "ring" + i, 16, true);
                arrows[i].enabled = false;
                rings[i].enabled = false;
            }

            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            int n = spots.Length;
            bool anyOpen = false;
            for (int i = 0; i < n; i++)
            {
                // Spot i starts at i·seconds/n; for example, 3 seconds over 6 spots starts a new
                // arrow every 0.5 s.
                float t0 = i * seconds / n;
                // u is the arrow's flight progress, and a flight takes 0.22 s.
                float u = (t - t0) / 0.22f;
                LineRenderer arrow = arrows[i];
                LineRenderer ring = rings[i];

                // Spots that have not started yet still count as open, so the object stays alive
                // for them.
                if (u < 0f) { anyOpen = true; continue; }
                if (u < 1f)
                {
                    anyOpen = true;
                    arrow.enabled = true;
                    // The leading point closes in from 9 units back along the slant and reaches
                    // the spot at u = 1, while the segment trails 1.6 units behind it.
                    Vector3 tail = spots[i] + slant * 9f * (1f - u);
                    arrow.SetPosition(0, tail);
                    arrow.SetPosition(1, tail + slant * 1.6f);
                    Fx.SetLine(arrow, Fx.UryuLight, 1f, 0.05f);
                    continue;
                }
                arrow.enabled = false;

                // Converts time past impact back to seconds over a 0.35 s ring phase. At 0.175 s
                // after impact, RingK = 0.5, the radius is 0.5 and the alpha is 0.5.
                float RingK = (u - 1f) * 0.22f / 0.35f;
                if (RingK >= 1f) { ring.enabled = false; continue; }
                anyOpen = true;
                ring.enabled = true;
                OrihimeKit.Ring(ring, spots[i] + Vector3.up * 0.05f, Vector3.right, Vector3.forward, 0.15f + RingK * 0.7f);
                Fx.SetLine(ring, Fx.UryuBlue, 1f - RingK, 0.05f);
            }
            // Once every spot has finished its ring, the effect removes itself.
            if (!anyOpen) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
    internal class UryuSeeleFx : MonoBehaviour
    {
        /// <summary>
        /// Every blade adds itself in Init and removes itself in OnDestroy.
        /// </summary>
        private static readonly List<UryuSeeleFx> Live = new List<UryuSeeleFx>();

        private Vector3 from;
        private Vector3 to;
        private float travel;
        private float t;
        private Transform blade;
        private Material core;
        private LineRenderer edgeA;
        private LineRenderer edgeB;

        /// <summary>
        /// Destroys each live blade whose destination lies within 3 units of the point, since a
        /// squared distance of 9 equals 3 units. The loop runs over a copy because destruction
        /// removes entries from Live.
        /// </summary>
        public static void Explode(Vector3 at)
        {
            var snapshot = Live.ToArray();
            foreach (var w in snapshot)
            {
                if (w == null) continue;
                if ((w.to - at).sqrMagnitude < 9f) Destroy(w.gameObject);
            }
        }

        public void Init(Vector3 from, Vector3 to, float travel)
        {
            this.from = from;
            this.to = to;
            this.travel = travel;

            Vector3 dir = to - from;
            transform.position = from;
            // A near-zero direction falls back to the identity rotation instead of a degenerate
            // look direction.
            transform.rotation = dir.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(dir.normalized) : Quaternion.identity;

            blade = new GameObject("blade").transform;
            blade.SetParent(transform, false);
            core = Fx.Tinted(new Color(0.9f, 0.96f, 1f, 0.9f));
            // The main body runs along local z with a length of 1.1, and a smaller cube turned 45
            // degrees sits at the rear end.
            Fx.Part(blade, PrimitiveType.Cube, new Vector3(0f, 0f, 0f), new Vector3(0.05f, 0.18f, 1.1f), Vector3.zero, core);
            Fx.Part(blade, PrimitiveType.Cube, new Vector3(0f, 0f, -0.55f), new Vector3(0.08f, 0.08f, 0.25f), new Vector3(0f, 0f, 45f), core);

            edgeA = OrihimeKit.Line(blade, "edgeA", 6);
            edgeB = OrihimeKit.Line(blade, "edgeB", 6);
            // The edges use blade-local coordinates so they move and scale with the blade.
            edgeA.useWorldSpace = false;
            edgeB.useWorldSpace = false;
            Live.Add(this);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            // The blade lasts 6 s after arriving unless Explode or a round event removes it first.
            if (t > travel + 6f) { Destroy(gameObject); return; }

            // The travel time is floored at 0.02 s so a zero travel time cannot divide by zero.
            float f = Mathf.Clamp01(t / Mathf.Max(0.02f, travel));
            transform.position = Vector3.Lerp(from, to, f);

            // live is 0.6 in flight, then after arrival rises by 0.5 per second and reaches 1
            // after 0.8 s.
            float live = (f < 1f) ? 0.6f : Mathf.Min(1f, 0.6f + (t - travel) * 0.5f);
            for (int i = 0; i < 6; i++)
            {
                // Six points run from -0.5 to 0.5 along the blade; their jitter grows with live.
                float x = -0.5f + i * 0.2f;
                float e = Mathf.Sin(t * 60f + i * 2.1f) * 0.03f * live;
                edgeA.SetPosition(i, new Vector3(0f, 0.1f + e, x));
                edgeB.SetPosition(i, new Vector3(0f, -0.1f - e, x));
            }

            Fx.SetLine(edgeA, Fx.UryuBlue, live, 0.05f + live * 0.04f);
            Fx.SetLine(edgeB, Fx.UryuBlue, live, 0.05f + live * 0.04f);

            // The pulse in scale starts only after the blade has arrived.
            if (f >= 1f && blade != null)
                blade.localScale = Vector3.one * (1f + Mathf.Sin(t * 20f) * 0.06f * live);
        }

        private void OnDestroy()
        {
            Live.Remove(this);
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (core != null) UnityEngine.Object.Destroy(core);
        }
    }
    /// <summary>
    /// Five streaks fan out 72 degrees apart, tilted upward, from a random starting yaw, and travel
    /// out to radius within 0.5 s.
    /// </summary>
    internal class UryuShardsFx : MonoBehaviour
    {
        private LineRenderer[] shards = new LineRenderer[5];
        private Vector3[] dirs = new Vector3[5];
        private float radius;
        private float t;

        public void Init(Vector3 at, float radius)
        {
            transform.position = at;
            // The radius is kept between 0.5 and 12.
            this.radius = Mathf.Clamp(radius, 0.5f, 12f);
            float yaw = UnityEngine.Random.Range(0f, 72f);
            for (int i = 0; i < 5; i++)
            {
                shards[i] = OrihimeKit.Line(transform, "shard" + i, 2);
                dirs[i] = Quaternion.Euler(-20f, yaw + i * 72f, 0f) * Vector3.forward;
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            float k = t / 0.5f;
            if (k >= 1f) { Destroy(gameObject); return; }
            for (int i = 0; i < 5; i++)
            {
                // The leading end moves out to radius as k goes from 0 to 1 while the alpha fades.
                Vector3 tail = transform.position + dirs[i] * radius * k;
                shards[i].SetPosition(0, tail);
                shards[i].SetPosition(1, tail + dirs[i] * 0.8f);
                Fx.SetLine(shards[i], Color.white, 1f - k, 0.06f);
            }
        }
    }
    /// <summary>
    /// A ring follows the pawn at its feet, with an inner hexagon turning inside it, and gives off
    /// motes while the pawn moves.
    /// </summary>
    internal class UryuHirenFx : MonoBehaviour
    {
        private Pawn pawn;
        private float until;
        private LineRenderer rim;
        private LineRenderer inner;
        private ParticleSystem motes;
        private float t;
        private Vector3 last;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // until is an absolute game time, compared with Time.time in Update.
            until = Time.time + seconds;
            rim = OrihimeKit.Line(transform, "rim", 32, true);
            inner = OrihimeKit.Line(transform, "inner", 6, true);
            motes = Fx.NewParticles(transform, "motes", 200, -0.05f);
            last = pawn.transform.position;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            // The effect ends when the pawn is gone or dead, or when the time runs out.
            if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }

            Vector3 c = pawn.transform.position + Vector3.up * 0.06f;
            // Fades only during the last 0.6 s.
            float show = Mathf.Clamp01((until - Time.time) / 0.6f);

            OrihimeKit.Ring(rim, c, Vector3.right, Vector3.forward, 0.6f);
            // The two axes passed to Ring are horizontal and turn 240 degrees per second about the
            // vertical.
            Vector3 spin = Quaternion.Euler(0f, t * 240f, 0f) * Vector3.right;
            Vector3 n = Vector3.Cross(Vector3.up, spin);
            OrihimeKit.Ring(inner, c, spin, n, 0.42f);
            Fx.SetLine(rim, Fx.UryuLight, 0.9f * show, 0.05f);
            Fx.SetLine(inner, Fx.UryuBlue, 0.7f * show, 0.035f);

            // Motes appear only when the pawn moved more than 0.02 units since the last frame,
            // since 0.02² = 0.0004.
            Vector3 vel = c - last;
            last = c;
            if (vel.sqrMagnitude > 0.0004f && UnityEngine.Random.value < 0.8f)
                Fx.Emit(motes, c + UnityEngine.Random.insideUnitSphere * 0.4f, Vector3.up * 0.3f, UnityEngine.Random.Range(0.05f, 0.12f), 0.6f, Fx.UryuLight);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
    /// <summary>
    /// A ring at ground level grows out to radius over 1.2 s, shedding motes along its edge.
    /// </summary>
    internal class UryuSensePulseFx : MonoBehaviour
    {
        private LineRenderer ring;
        private ParticleSystem motes;
        private float radius;
        private float t;

        public void Init(Vector3 at, float radius)
        {
            transform.position = at + Vector3.up * 0.2f;
            this.radius = radius;
            ring = OrihimeKit.Line(transform, "ring", 64, true);
            motes = Fx.NewParticles(transform, "motes", 300, -0.1f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            float k = t / 1.2f;
            // After 1.2 s the ring is hidden, but the object stays until 2 s.
            if (k >= 1f)
            {
                if (t > 2f) Destroy(gameObject);
                if (ring != null) ring.enabled = false;
                return;
            }
            // Ease-out growth: at k = 0.5, R = 0.75 × radius.
            float R = radius * (1f - (1f - k) * (1f - k));
            OrihimeKit.Ring(ring, transform.position, Vector3.right, Vector3.forward, R);
            Fx.SetLine(ring, Fx.UryuLight, 1f - k, 0.08f);

            for (int i = 0; i < 6; i++)
            {
                float a = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                Vector3 p = transform.position + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * R;
                Fx.Emit(motes, p, Vector3.up * 0.6f, 0.08f, 0.7f, Fx.UryuLight);
            }
        }
    }
    /// <summary>
    /// An arcing line reaches from the pawn's chest height toward the target, wobbles and fades
    /// within 2.5 s.
    /// </summary>
    internal class UryuThreadFx : MonoBehaviour
    {
        private Pawn from;
        private Transform to;
        private LineRenderer line;
        private float t;

        public void Init(Pawn from, Transform to)
        {
            this.from = from;
            this.to = to;
            line = Fx.NewLine(transform, "thread");
            line.sharedMaterial = MinatoOverlay.Make(Color.white);
            line.positionCount = 12;
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The effect ends after 2.5 s or if either end disappears.
            if (t > 2.5f || from == null || to == null) { Destroy(gameObject); return; }

            Vector3 a = from.transform.position + Vector3.up * 1.2f;
            Vector3 b = to.position + Vector3.up * 0.8f;
            float grow = Mathf.Clamp01(t / 0.6f);
            for (int i = 0; i < 12; i++)
            {
                // grow extends the line from a toward b over 0.6 s, and the sine term arches it up
                // to 0.6 units at the middle.
                float f = i / 11f * grow;
                Vector3 p = Vector3.Lerp(a, b, f) + Vector3.up * Mathf.Sin(f * Mathf.PI) * 0.6f;
                p += new Vector3(Mathf.Sin(t * 7f + i), Mathf.Cos(t * 5f + i * 1.7f), 0f) * 0.05f;
                line.SetPosition(i, p);
            }
            // Alpha holds at 0.8 until the last 0.8 s and then fades to 0.
            Fx.SetLine(line, Fx.UryuLight, Mathf.Clamp01((2.5f - t) / 0.8f) * 0.8f, 0.03f);
        }

        /// <summary>
        /// Destroys the material that Init created for this line.
        /// </summary>
        private void OnDestroy() { if (line != null && line.sharedMaterial != null) UnityEngine.Object.Destroy(line.sharedMaterial); }
    }
}
