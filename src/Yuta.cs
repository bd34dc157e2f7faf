/*
 * Two purely visual effects for Yuta. YutaDashFx keeps one instance per pawn in a static registry,
 * and Begin either extends a running instance or builds a new one. Its Update derives the pawn's
 * velocity from position changes each frame and, above a speed threshold, emits wind streaks,
 * ground dust and afterimages until the end time passes. YutaReverseFx is set up once through
 * Init, which records the living players inside a radius. Its Update advances a clock and calls
 * Step, which drives the ground wave, the flash and the climbing rings until Life runs out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.VFX;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Speed streaks, dust and afterimages behind a fast-moving Yuta.
    /// </summary>
    internal class YutaDashFx : MonoBehaviour
    {
        /// <summary>
        /// One effect per pawn, so Begin can extend a running effect instead of stacking a second
        /// one.
        /// </summary>
        private static readonly Dictionary<Pawn, YutaDashFx> Active = new Dictionary<Pawn, YutaDashFx>();

        private Pawn pawn;
        /// <summary>
        /// Absolute Time.time at which Update destroys the effect.
        /// </summary>
        private float until;
        /// <summary>
        /// Pawn position on the previous frame, used to derive velocity.
        /// </summary>
        private Vector3 last;
        /// <summary>
        /// Smoothed velocity, carried between frames.
        /// </summary>
        private Vector3 vel;
        /// <summary>
        /// Earliest Time.time at which the next afterimage may spawn.
        /// </summary>
        private float nextImage;
        private ParticleSystem streaks;
        private ParticleSystem dust;

        public static void Begin(Pawn pawn, float duration)
        {
            YutaDashFx fx;
            // A repeat call only ever pushes the end later: with until = 10, now = 8 and duration
            // 1, until stays 10. The fx != null test skips a destroyed object still left in the
            // registry.
            if (Active.TryGetValue(pawn, out fx) && fx != null) { fx.until = Mathf.Max(fx.until, Time.time + duration); return; }
            fx = new GameObject("MOD_YutaDash").AddComponent<YutaDashFx>();
            fx.pawn = pawn;
            fx.until = Time.time + duration;
            // Seeding with the current position keeps the first frame's measured velocity from
            // spiking.
            fx.last = pawn.transform.position;
            fx.streaks = Fx.NewParticles(fx.transform, "streaks", 300, 0f);
            var pr = fx.streaks.GetComponent<ParticleSystemRenderer>();
            if (pr != null)
            {
                // Stretched along their velocity, like wind over the air.
                pr.renderMode = ParticleSystemRenderMode.Stretch;
                pr.velocityScale = 0.12f;
                pr.lengthScale = 1f;
                pr.sharedMaterial = Fx.SoftLine;
            }
            fx.dust = Fx.NewParticles(fx.transform, "dust", 120, -0.05f);
            Active[pawn] = fx;
            Fx.Sparkle(pawn.transform.position + Vector3.up, Fx.YutaDashTrail, 0.8f);
        }

        private void Update()
        {
            var dt = Time.deltaTime;
            // Ends on a missing or dead pawn or on expiry; the destroy runs OnDestroy, which
            // clears the registry entry.
            if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }

            // Measured from the pawn itself, so every speed source is covered and
            // nothing needs wiring in.
            var pos = pawn.transform.position;
            // Velocity is displacement over frame time; the Max guards against a zero deltaTime.
            var measured = (pos - last) / Mathf.Max(dt, 0.0001f);
            last = pos;
            // Anything faster than 30 units per second is treated as a jump in position and
            // zeroed, not fed into the smoothing.
            if (measured.sqrMagnitude > 30f * 30f) measured = Vector3.zero; // teleports, snaps
            // Frame-rate independent smoothing with blend factor 1 − e^(−8·dt). At 60 fps (dt ≈
            // 0.0167) that is about 0.125, so vel closes roughly an eighth of the gap each frame.
            vel = Vector3.Lerp(vel, measured, 1f - Mathf.Exp(-dt * 8f));

            var v = vel;
            v.y = 0;
            var speed = v.magnitude;
            // Only horizontal speed counts, so falls and jumps don't trigger it; below 3.5 nothing
            // is emitted, but the effect stays alive until its end time.
            if (speed < 3.5f) return; // jogging doesn't need this
            var dir = v / speed;
            // Horizontal perpendicular to the movement, used to spread emissions sideways.
            var side = Vector3.Cross(Vector3.up, dir);

            // Wind rushing past.
            var scale = Mathf.Clamp(pawn.transform.localScale.y, 0.2f, 3f);
            var first = Bones.InFirstPerson(pawn);
            var rate = 40f * dt;
            // rate is the chance of a burst this frame, and each burst emits two streaks, about 80
            // per second. Once dt reaches 0.025, rate is at least 1, so every frame bursts and the
            // output caps at two per frame.
            for (var n = Random.value < rate ? 2 : 0; n > 0; n--)
            {
                var h = first ? Random.Range(0.1f, 1f) : Random.Range(0.2f, 1.8f);
                // In first person the streaks run down the edges so they don't sit
                // permanently on screen.
                var edge = first ? (Random.value < 0.5f ? -1f : 1f) * Random.Range(0.6f, 0.9f)
                    : Random.Range(-0.45f, 0.45f);
                // Spawned 0.3 behind the pawn and flung backwards at 5–9, so they rush past.
                var at = pos + Vector3.up * h * scale + side * edge * scale - dir * 0.3f;
                Fx.Emit(streaks, at, -dir * Random.Range(5f, 9f),
                    Random.Range(0.03f, 0.06f) * scale, Random.Range(0.18f, 0.3f),
                    new Color(0.9f, 0.88f, 1f, 0.55f));
            }

            // A thin trail of dust kicked up along the ground.
            if (Random.value < dt * 12f)
            {
                // Roughly 12 dust puffs per second, kept to a narrow band ±0.3 either side of the
                // path.
                var at = pos + side * Random.Range(-0.3f, 0.3f) + Vector3.up * 0.05f;
                Fx.Emit(dust, at, -dir * Random.Range(0.5f, 1.5f) + Vector3.up * Random.Range(0.2f, 0.6f),
                    Random.Range(0.15f, 0.35f) * scale, Random.Range(0.4f, 0.7f),
                    new Color(0.75f, 0.74f, 0.8f, 0.4f));
            }

            // Motion-blur echoes, third person only — in first person my own camera would
            // be showered with them.
            if (!first && Time.time >= nextImage)
            {
                // Afterimages are throttled to one every 0.3 seconds.
                nextImage = Time.time + 0.3f;
                Fx.Afterimage(pawn.transform, pos, Fx.YutaDashTrail, 0.28f, 0.32f, -dir * 0.1f);
            }
        }

        private void OnDestroy()
        {
            YutaDashFx cur;
            // Removes the entry only if it still points at this instance.
            if (pawn != null && Active.TryGetValue(pawn, out cur) && cur == this) Active.Remove(pawn);
        }
    }

    /// <summary>
    /// A pulse racing outwards over the ground, rings climbing up everyone inside it,
    /// a flash of light. Visual only — no healing of my own beyond what the game's own
    /// VFX asset does.
    /// </summary>
    internal class YutaReverseFx : MonoBehaviour
    {
        /// <summary>
        /// Total lifetime in seconds before Update destroys the effect.
        /// </summary>
        private const float Life = 1.8f;
        private Color color = Fx.YutaPositive;

        private Vector3 center;
        private float radius;
        /// <summary>
        /// Seconds since start, advanced by Update and read by Step.
        /// </summary>
        private float t;

        private LineRenderer wave;
        private ParticleSystem motes;
        private Light flash;

        /// <summary>
        /// Per-player record: the pawn captured at Init, its two climbing rings, and whether it was
        /// in first person at that moment.
        /// </summary>
        private class Glow
        {
            public Pawn Pawn;
            public LineRenderer A, B;
            public bool FirstPerson;
        }
        private readonly List<Glow> glows = new List<Glow>();

        /// <summary>
        /// Call once after AddComponent. Targets are chosen here only, so players who enter the
        /// radius later get no glow, while those captured keep it even after they walk away.
        /// </summary>
        public void Init(Vector3 center, float radius, Color color)
        {
            this.color = color;
            this.center = center;
            this.radius = radius;
            wave = Ring("wave");
            motes = Fx.NewParticles(transform, "motes", 500, -0.15f);

            var o = new GameObject("flash");
            o.transform.SetParent(transform, false);
            o.transform.position = center + Vector3.up * 1.2f;
            // Light range reaches 4 units past the wave's full radius.
            flash = Fx.AddLight(o, color, radius + 4f);

            // Everyone inside the radius gets the glow and a heal spiral.
            foreach (var p in ShadowHelpers.Players())
            {
                if (p == null || p.IsDead) continue;
                // Compares squared distance against radius² to avoid a square root.
                if ((p.transform.position - center).sqrMagnitude > radius * radius) continue;
                glows.Add(new Glow { Pawn = p, A = Ring("ringA"), B = Ring("ringB"),
                    FirstPerson = Bones.InFirstPerson(p) });
                // A failure in the game's VFX spawn is swallowed so the remaining players are
                // still processed.
                try
                {
                    // The game's own spiral.
                    if (GameParts.HealVfx != null && VfxManager.Instance != null)
                        VfxManager.Instance.SpawnVfx(GameParts.HealVfx, p.transform.position,
                            Quaternion.identity, p.transform, 2f);
                }
                catch (System.Exception) { }
            }
            // Posing with dt = 0 shows the effect on its first frame without emitting motes,
            // because Step only emits when dt > 0.
            Step(0f);
        }

        private LineRenderer Ring(string name)
        {
            var l = Fx.NewLine(transform, name);
            l.sharedMaterial = Fx.SoftLine;
            l.loop = true;
            // 40 points per ring, closed into a loop.
            l.positionCount = 40;
            return l;
        }

        private void Update()
        {
            var dt = Time.deltaTime;
            t += dt;
            // Destroyed once t reaches Life (1.8 s).
            if (t >= Life) { Destroy(gameObject); return; }
            Step(dt);
        }

        private void Step(float dt)
        {
            // Despite its name, this is the time in seconds (0.7) for the wave to reach full
            // radius.
            const float speed = 0.7f;
            var a = Mathf.Clamp01(t / speed);
            // Quadratic ease-out: at a = 0.5, eased = 0.75, so the wave covers three quarters of
            // its growth in half the time.
            var eased = 1f - (1f - a) * (1f - a);
            Fx.Circle(wave, center + Vector3.up * 0.08f, Vector3.right, Vector3.forward,
                Mathf.Lerp(0.3f, radius, eased));
            // Alpha falls from 1 to 0 while width shrinks from 0.49 to 0.04 over those 0.7
            // seconds.
            Fx.SetLine(wave, color, 1f - a, 0.45f * (1f - a) + 0.04f);

            // The flash dims from intensity 3 to 0 on the same 0.7-second clock.
            if (flash != null) flash.intensity = 3f * (1f - Mathf.Clamp01(t / speed));

            foreach (var g in glows)
            {
                // A captured pawn that no longer exists just has its rings hidden.
                if (g.Pawn == null) { if (g.A != null) g.A.enabled = false; if (g.B != null) g.B.enabled = false; continue; }
                var scale = Mathf.Clamp(g.Pawn.transform.localScale.y, 0.2f, 3f);
                // Rings climb 1.1 units in first person and 2 in third, scaled by height.
                var height = (g.FirstPerson ? 1.1f : 2f) * scale;
                var at = g.Pawn.transform.position;
                // Two rings climbing up the body like the game's heal spiral, out of phase.
                for (var i = 0; i < 2; i++)
                {
                    var r = i == 0 ? g.A : g.B;
                    // k cycles 0→1 at 0.9 per second, with the second ring half a cycle behind. At
                    // t = 0.5, ring A is at k = 0.45 and ring B at 0.95.
                    var k = Mathf.Repeat(t * 0.9f + i * 0.5f, 1f);
                    // The sine is zero at the feet and the top and peaks mid-climb. The second
                    // factor fades every ring from t = 1.3 to 1.8, so they reach zero exactly at
                    // Life.
                    var fade = Mathf.Sin(k * Mathf.PI) * (1f - Mathf.Clamp01((t - 1.3f) / 0.5f));
                    Fx.Circle(r, at + Vector3.up * (k * height), Vector3.right, Vector3.forward,
                        (0.6f - 0.15f * k) * scale);
                    Fx.SetLine(r, color, 0.8f * fade, 0.06f * scale);
                }

                // About 25 motes per second per glowing player; 60 % take the spell colour and the
                // rest are white.
                if (dt > 0f && Random.value < dt * 25f)
                {
                    var off = Random.insideUnitCircle * 0.5f * scale;
                    Fx.Emit(motes, at + new Vector3(off.x, Random.Range(0.1f, height), off.y),
                        Vector3.up * Random.Range(0.4f, 1.2f), Random.Range(0.04f, 0.1f) * scale,
                        Random.Range(0.6f, 1.1f), Random.value < 0.6f ? color : Color.white);
                }
            }
        }
    }
}
