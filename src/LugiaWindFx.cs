/*
 * Draws three wind effects as self-running MonoBehaviours that time themselves with Time.time or
 * Time.deltaTime and destroy their own GameObject. LugiaTrailFx follows a pawn with short streaks
 * sliding backwards past its body until its time ends, the pawn dies, or a round starts or ends.
 * Its Init must run first to set the end time and subscribe Kill, and OnDestroy unsubscribes.
 * LugiaGustFx sprays dust once in Init and sweeps curved streaks outward across a fan. LugiaAeroFx
 * sends a beam and three spiralling threads from one point to another and fires a ring, burst and
 * flash when the head arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using static JujutsuWand.Fx;

namespace JujutsuWand
{
    internal class LugiaTrailFx : MonoBehaviour
    {
        private Pawn pawn;
        private float until;
        private bool hot;
        private readonly List<LineRenderer> streaks = new List<LineRenderer>();
        private readonly List<Vector3> offsets = new List<Vector3>();

        public void Init(Pawn pawn, float seconds, bool hot)
        {
            this.pawn = pawn;
            this.hot = hot;
            // The duration is clamped to 0.3–120 s.
            until = Time.time + Mathf.Clamp(seconds, 0.3f, 120f);
            for (var i = 0; i < 5; i++)
            {
                var l = NewLine(transform, "w");
                l.sharedMaterial = SoftLine;
                l.positionCount = 2;
                streaks.Add(l);
                // Each streak keeps fixed random offsets, up to 0.45 to the side and 0.2 to 1.7 in
                // height.
                offsets.Add(new Vector3(UnityEngine.Random.Range(-0.45f, 0.45f), UnityEngine.Random.Range(0.2f, 1.7f), UnityEngine.Random.Range(-0.2f, 0.2f)));
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        private void Update()
        {
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            var flatFwd = DomainHelpers.Flat(pawn.transform.forward);
            // Falls back to world forward when the flattened forward is near zero, so Normalize
            // has a direction to work with.
            if (flatFwd.sqrMagnitude < 0.0001f)
            {
                flatFwd = Vector3.forward;
            }
            flatFwd.Normalize();
            Vector3 right, up;
            ToshiroKit.Axes(flatFwd, out right, out up);
            var firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            var fade = until - Time.time;
            for (var i = 0; i < streaks.Count; i++)
            {
                // Each streak cycles about 1.7 times a second, staggered by 0.21 per streak,
                // sliding from 0.3 to 1.7 behind the pawn; its 0.8-long segment trails further
                // back.
                var cyc = Mathf.Repeat(Time.time * 1.7f + i * 0.21f, 1f);
                var o = offsets[i];
                var head = pawn.transform.position + right * o.x + Vector3.up * o.y - flatFwd * (0.3f + cyc * 1.4f);
                streaks[i].SetPosition(0, head);
                streaks[i].SetPosition(1, head - flatFwd * 0.8f);
                // Alpha peaks mid-cycle, is cut to 0.15 in the local player's own first-person
                // view, and fades out over the final second.
                var a = Mathf.Sin(cyc * Mathf.PI) * (firstPerson ? 0.15f : 0.6f) * Mathf.Clamp01(fade);
                SetLine(streaks[i], hot ? LugiaSky : LugiaSilver, a, 0.05f);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    // A broad travelling gust fanned ahead of the caster.
    internal class LugiaGustFx : MonoBehaviour
    {
        private readonly List<LineRenderer> streaks = new List<LineRenderer>();
        private readonly List<float> angles = new List<float>();
        private readonly List<float> heights = new List<float>();
        private ParticleSystem dust;
        private Vector3 fwd, right;
        private float range;
        private float t;

        public void Init(Vector3 at, Vector3 fwd, float range, float angle)
        {
            transform.position = at;
            this.fwd = fwd.normalized;
            this.range = range;
            Vector3 _, u;
            ToshiroKit.Axes(this.fwd, out right, out u);
            // Each of the 12 streaks gets a random heading within ±angle/2 degrees of fwd,
            // converted to radians, and a height of 0.2 to 2.
            const int N = 12;
            for (var i = 0; i < N; i++)
            {
                var l = NewLine(transform, "streak");
                l.sharedMaterial = SoftLine;
                l.positionCount = 8;
                streaks.Add(l);
                angles.Add(UnityEngine.Random.Range(-angle * 0.5f, angle * 0.5f) * Mathf.Deg2Rad);
                heights.Add(UnityEngine.Random.Range(0.2f, 2f));
            }
            dust = NewParticles(transform, "dust", 250, 0f);
            // Dust is emitted only here: 70 particles fly out along random headings in the fan at
            // 0.8–1.6 × range speed, so Update only animates the streaks.
            for (var i = 0; i < 70; i++)
            {
                var ang = UnityEngine.Random.Range(-angle * 0.5f, angle * 0.5f) * Mathf.Deg2Rad;
                var outv = this.fwd * Mathf.Cos(ang) + right * Mathf.Sin(ang);
                Emit(dust, at + Vector3.up * UnityEngine.Random.Range(0f, 1.8f) + outv * UnityEngine.Random.Range(0.3f, 1.5f),
                    outv * UnityEngine.Random.Range(range * 0.8f, range * 1.6f) + Vector3.up * UnityEngine.Random.Range(0f, 1f),
                    UnityEngine.Random.Range(0.08f, 0.22f), UnityEngine.Random.Range(0.4f, 0.8f),
                    Color.Lerp(new Color(0.85f, 0.9f, 1f, 0.5f), new Color(0.7f, 0.66f, 0.6f, 0.4f), UnityEngine.Random.value));
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            // k reaches 1 at 0.9 s, when streak alpha hits zero; the object lingers until 1.5 s.
            var k = Mathf.Clamp01(t / 0.9f);
            for (var i = 0; i < streaks.Count; i++)
            {
                var l = streaks[i];
                // The front edge moves out to 1.6 × range per 0.9 s, each later streak lagging by
                // 2%, and the tail sits 45% of range behind it. For example, range 10, k 0.5,
                // streak 0 spans 3.5 to 8.
                var reach = Mathf.Clamp01(k * 1.6f - i * 0.02f) * range;
                var got = Mathf.Max(0f, reach - range * 0.45f);
                for (var j = 0; j < 8; j++)
                {
                    var s = Mathf.Lerp(got, reach, j / 7f);
                    // The heading wanders by ±0.08 rad and the height by ±0.25 along the distance,
                    // which bends each streak.
                    var ang = angles[i] + Mathf.Sin(s * 0.6f + i) * 0.08f;
                    var dir = fwd * Mathf.Cos(ang) + right * Mathf.Sin(ang);
                    l.SetPosition(j, transform.position + dir * s + Vector3.up * (heights[i] + Mathf.Sin(s * 0.9f + i) * 0.25f));
                }
                SetLine(l, LugiaSilver, 0.7f * (1f - k), 0.07f);
            }
            if (t >= 1.5f)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }
    }

    // A twisting blast from one point to another that bursts on arrival.
    internal class LugiaAeroFx : MonoBehaviour
    {
        private Vector3 from, to;
        private float travel, radius;
        private float t;
        private LineRenderer core;
        private readonly List<LineRenderer> threads = new List<LineRenderer>();
        private bool burst;

        public void Init(Vector3 from, Vector3 to, float travel, float radius)
        {
            this.from = from;
            this.to = to;
            // Travel time is clamped to 0.05–5 s because Update divides by it.
            this.travel = Mathf.Clamp(travel, 0.05f, 5f);
            this.radius = radius;
            const int N = 18;
            core = NewLine(transform, "core");
            core.sharedMaterial = SoftLine;
            core.positionCount = 2;
            for (var i = 0; i < 3; i++)
            {
                var l = NewLine(transform, "thread");
                l.sharedMaterial = SoftLine;
                l.positionCount = N;
                threads.Add(l);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            var k = Mathf.Clamp01(t / travel);
            var dir0 = to - from;
            var dist = dir0.magnitude;
            var dir = dist > 0.001f ? dir0 / dist : Vector3.forward;
            Vector3 a, b;
            ToshiroKit.Axes(dir, out a, out b);
            // The tail trails 0.35 of the path behind the head, so after arrival the beam covers
            // the last 35% while it fades.
            var tail = Mathf.Max(0f, k - 0.35f);
            var head = Vector3.Lerp(from, to, k);
            var back = Vector3.Lerp(from, to, tail);
            // Alpha stays full until the burst, then falls to zero over 0.35 s, after which the
            // object destroys itself.
            var fade = burst ? 1f - Mathf.Clamp01((t - travel) / 0.35f) : 1f;
            core.SetPosition(0, back);
            core.SetPosition(1, head);
            SetLine(core, LugiaSilver, 0.8f * fade, 0.28f);
            const float pitch = 1.6f, amp = 0.28f;
            for (var s = 0; s < threads.Count; s++)
            {
                var l = threads[s];
                const int N = 18;
                for (var i = 0; i < N; i++)
                {
                    var u = i / (N - 1f);
                    var p = Vector3.Lerp(back, head, u);
                    // The three threads sit 120° apart and spin at 24 rad/s, twisting by up to
                    // dist × 1.6 rad along the visible segment. Their radius widens from 0.4 ×
                    // 0.28 at the tail to 0.28 at the head.
                    var ang = u * dist * pitch - t * 24f + s * Mathf.PI * 2f / 3f;
                    var rr = amp * (0.4f + u * 0.6f);
                    l.SetPosition(i, p + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * rr);
                }
                // Thread colours step from silver toward blue at 0, 0.4 and 0.8.
                SetLine(l, Color.Lerp(LugiaSilver, LugiaBlue, s * 0.4f), 0.85f * fade, 0.06f);
            }
            // The arrival ring, particles and flash fire once, sized from radius, on the first
            // frame k reaches 1.
            if (!burst && k >= 1f)
            {
                burst = true;
                ToshiroKit.Ring(to, 0.2f, radius * 1.3f, LugiaSilver, 0.2f, 0.4f, dir);
                ToshiroKit.Burst(to, 40, 6f, 0.15f, 0.5f, LugiaSilver, LugiaBlue, 0f, 0f);
                ToshiroKit.Flash(to, radius * 0.6f, new Color(0.8f, 0.9f, 1f, 0.5f), 0.3f);
            }
            if (burst && t >= travel + 0.35f)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }
    }
}
