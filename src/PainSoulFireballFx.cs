/*
 * Three projectile and impact effects that each run from a MonoBehaviour's Update after Init is
 * called. PainSoulFx waits out a delay, then flies an orb along a quadratic Bezier curve from a
 * mouth to a networked pawn, re-reading the target each frame so the end point follows it, and
 * finally bursts and hands its light to FadeLight. FireballFx moves in a straight line over a
 * fixed travel time and leaves a trail. On arrival it fires the game's explosion effect and sound,
 * shakes the camera, and with blaze set spawns a FireStarFx. FireStarFx grows five flame arms,
 * fades them out and then removes itself. Each class destroys the materials it made in OnDestroy.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// A soul orb that arcs from a mouth to its target and bursts there.
    internal class PainSoulFx : MonoBehaviour
    {
        private Vector3 mouth;
        private uint targetId;
        private float delay, travel, t;
        private Pawn target;
        /// <summary>
        /// lastEnd keeps the last known aim point, so if the target disappears the orb still lands
        /// where it was last seen. control is the Bezier control point, fixed in Appear.
        /// </summary>
        private Vector3 lastEnd, control;
        private bool started, arrived;
        private Transform core;
        private Material coreMat;
        private ParticleSystem trail;
        private Light light_;

        public void Init(Vector3 mouth, uint targetId, float delay, float travel)
        {
            this.mouth = mouth;
            this.targetId = targetId;
            // Delay is floored at 0 and travel at 0.3 s.
            this.delay = Mathf.Max(0f, delay);
            this.travel = Mathf.Max(0.3f, travel);
            // Looks up the pawn by network id. If it isn't found, target stays null and the orb
            // aims 2 m above the mouth.
            if (NetworkClient.spawned.TryGetValue(targetId, out NetworkIdentity id) && id != null)
                target = id.GetComponent<Pawn>();
            lastEnd = target != null ? ShadowHelpers.BodyOf(target) + Vector3.up * 0.5f
                : mouth + Vector3.up * 2f;
        }

        private void Appear()
        {
            started = true;
            // A material owned by this component; OnDestroy releases it.
            coreMat = Fx.Tinted(new Color(Fx.PainSoul.r, Fx.PainSoul.g, Fx.PainSoul.b, 0.95f));
            core = Fx.Part(transform, PrimitiveType.Sphere, mouth, Vector3.one * 0.22f,
                           Vector3.zero, coreMat).transform;
            trail = Fx.NewParticles(transform, "trail", 400, -0.05f);

            var gl = new GameObject("glow");
            gl.transform.SetParent(transform, false);
            gl.transform.position = mouth;
            light_ = Fx.AddLight(gl, Fx.PainSoul, 4f);
            // Dimmer in flight (2.2) than at the burst (4).
            light_.intensity = 2.2f;

            // Arc: straight-line passes through walls.
            Vector3 mid = (mouth + lastEnd) * 0.5f;
            float dist = Vector3.Distance(mouth, lastEnd);
            // The control point is the midpoint raised by 35% of the distance (clamped to 1.2..5)
            // plus a random offset: at 10 m that is 3.5 m up with up to 1.5 m of jitter. Later
            // homing moves only the end point.
            control = mid + Vector3.up * Mathf.Clamp(dist * 0.35f, 1.2f, 5f)
                                + UnityEngine.Random.insideUnitSphere * Mathf.Min(2f, dist * 0.15f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Nothing is created or drawn until the delay has passed.
            if (t < delay) return;
            if (!started) Appear();

            if (target != null) lastEnd = ShadowHelpers.BodyOf(target) + Vector3.up * 0.5f;

            // Example: delay 0.5 and travel 1 at t = 1 give u = 0.5.
            float u = Mathf.Clamp01((t - delay) / travel);
            if (!arrived)
            {
                // Slow out, curving becomes less so on approach (smoothstep).
                float s = u * u * (3f - 2f * u);
                Vector3 a = Vector3.Lerp(mouth, control, s);
                Vector3 b = Vector3.Lerp(control, lastEnd, s);
                // Two nested lerps evaluate the quadratic Bezier curve at s.
                Vector3 pos = Vector3.Lerp(a, b, s);
                core.position = pos;
                if (light_ != null) light_.transform.position = pos;

                float pulse = 1f + 0.25f * Mathf.Sin(t * 18f);
                // The orb grows in from 20% size and reaches full scale by u ≈ 0.133, on top of an
                // 18 rad/s pulse.
                core.localScale = Vector3.one * 0.22f * pulse * Mathf.Clamp01(u * 6f + 0.2f);

                // Three trail particles per frame, so the trail gets denser at higher frame rates.
                for (int i = 0; i < 3; i++)
                    Fx.Emit(trail, pos + UnityEngine.Random.insideUnitSphere * 0.06f,
                        UnityEngine.Random.insideUnitSphere * 0.3f,
                        UnityEngine.Random.Range(0.08f, 0.2f), UnityEngine.Random.Range(0.35f, 0.7f),
                        new Color(Fx.PainSoul.r, Fx.PainSoul.g, Fx.PainSoul.b, 0.7f));

                if (u >= 1f)
                {
                    arrived = true;
                    core.gameObject.SetActive(false);
                    // The burst.
                    for (int i = 0; i < 40; i++)
                        Fx.Emit(trail, lastEnd,
                            UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(0.8f, 2.5f),
                            UnityEngine.Random.Range(0.06f, 0.16f),
                            UnityEngine.Random.Range(0.5f, 1f), Fx.PainSoul);
                    if (light_ != null)
                    {
                        light_.transform.position = lastEnd;
                        light_.intensity = 4f;
                        // Moves the light to the impact point and hands it to FadeLight with 0.6.
                        light_.gameObject.AddComponent<FadeLight>().Init(light_, 0.6f);
                    }
                }
                // The arrival frame returns here; later frames only run the destroy check below.
                return;
            }

            // Stays alive 1.5 s past arrival before destroying itself.
            if (t > delay + travel + 1.5f)
                Destroy(gameObject);
        }

        private void OnDestroy()
        {
            if (coreMat != null) Destroy(coreMat);
        }
    }
    /// <summary>
    /// Fire Blast projectile: a pulsing two-sphere ball with a trail that explodes at to once
    /// travel seconds have passed.
    /// </summary>
    internal class FireballFx : MonoBehaviour
    {
        private Vector3 from, to;
        private float travel, radius, t;
        private bool exploded;
        private Transform ball;
        private Material ballMaterial;
        private Material coreMaterial;
        private Light glow;
        private ParticleSystem trail;
        private bool blaze;
        /// <summary>
        /// Static, so the warning below is logged once across every fireball.
        /// </summary>
        private static bool vfxWarned;

        public void Init(Vector3 from, Vector3 to, float travel, float radius, bool blaze)
        {
            this.from = from; this.to = to; this.travel = travel; this.radius = radius; this.blaze = blaze;
            transform.position = from;
            // HideAndDontSave materials aren't unloaded with unused assets, so OnDestroy destroys
            // them explicitly.
            ballMaterial = new Material(Fx.LineMaterial) { hideFlags = HideFlags.HideAndDontSave };
            Fx.SetColor(ballMaterial, new Color(Fx.FireGlow.r, Fx.FireGlow.g, Fx.FireGlow.b, 0.9f));
            coreMaterial = new Material(Fx.LineMaterial) { hideFlags = HideFlags.HideAndDontSave };
            Fx.SetColor(coreMaterial, Fx.FireCore);
            ball = new GameObject("ball").transform;
            ball.SetParent(transform, false);
            // The glow sphere (0.55) and core sphere (0.32) share the ball transform, so one
            // localScale pulses both.
            Fx.Part(ball, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.55f, Vector3.zero, ballMaterial);
            Fx.Part(ball, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.32f, Vector3.zero, coreMaterial);
            glow = Fx.AddLight(gameObject, new Color(1f, 0.55f, 0.15f), 9f);
            glow.intensity = 6f;
            trail = Fx.NewParticles(transform, "trail", 500, -0.15f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (exploded)
            {
                // After the explosion the light drops 30 units/s, so about 0.2 s from 6.
                if (glow != null) glow.intensity = Mathf.Max(0f, glow.intensity - Time.deltaTime * 30f);
                if (t > travel + 1.2f) Destroy(gameObject);
                return;
            }
            // A travel of 0 makes t/travel infinite, which clamps to 1 and explodes on the first
            // frame.
            float u = Mathf.Clamp01(t / travel);
            // Trail particles spread along the distance covered this frame, so slow frames don't
            // leave gaps.
            Vector3 prev = transform.position;
            transform.position = Vector3.Lerp(from, to, u);
            // Trail particles per frame: 60 fps gives ceil(3.67) = 4, and 20 fps gives 11, capped
            // at 12.
            int n = Mathf.Clamp(Mathf.CeilToInt(Time.deltaTime * 220f), 1, 12);
            for (int i = 0; i < n; i++)
            {
                Vector3 p = Vector3.Lerp(prev, transform.position, UnityEngine.Random.value)
                            + UnityEngine.Random.insideUnitSphere * 0.18f;
                // Colour runs from core toward deep red 30% of the time and toward glow otherwise.
                Color c = Color.Lerp(Fx.FireCore, UnityEngine.Random.value < 0.3f ? Fx.FireDeep : Fx.FireGlow, UnityEngine.Random.value);
                Fx.Emit(trail, p, UnityEngine.Random.insideUnitSphere * 0.6f + Vector3.up * 0.4f,
                        UnityEngine.Random.Range(0.25f, 0.55f), UnityEngine.Random.Range(0.25f, 0.5f), c);
            }
            ball.localScale = Vector3.one * (1f + 0.12f * Mathf.Sin(t * 30f));
            glow.intensity = 6f + UnityEngine.Random.Range(-0.8f, 0.8f);
            if (u >= 1f) Explode();
        }

        private void Explode()
        {
            exploded = true;
            if (ball != null) ball.gameObject.SetActive(false);
            // The game's own explosion effect, exactly like a grenade.
            try
            {
                // Both game objects are checked, and the call sits in a try block so a failure
                // there still lets the sound, star and shake below run.
                if (GameParts.ExplosionVfx != null && VfxManager.Instance != null)
                    VfxManager.Instance.SpawnVfx(GameParts.ExplosionVfx, to, Quaternion.identity, null, 4f);
            }
            catch (Exception ex)
            {
                if (!vfxWarned) Plugin.Log.LogWarning($"Fire Blast: the game's explosion effect failed: {ex.Message}");
                vfxWarned = true;
            }
            Fx.PlaySound(GameParts.ExplosionSfx, to);
            if (blaze)
            {
                var star = new GameObject("MOD_FireStar").AddComponent<FireStarFx>();
                star.Init(to, to - from, radius);
            }
            // Shake strength is max(8, 4 × radius): radius 3 gives 12. Blaze shakes longer.
            Fx.Shake(to, Mathf.Max(8f, radius * 4f), blaze ? 0.45f : 0.2f);
        }

        private void OnDestroy()
        {
            if (ballMaterial != null) Destroy(ballMaterial);
            if (coreMaterial != null) Destroy(coreMaterial);
        }
    }
    /// Diamond Blaze's detonation: a wide angular star of flame flaring outward,
    /// then burning out.
    internal class FireStarFx : MonoBehaviour
    {
        /// <summary>
        /// Parallel lists indexed by arm: glows[i], cores[i] and tips[i] describe the same arm.
        /// </summary>
        private readonly List<LineRenderer> glows = new List<LineRenderer>(), cores = new List<LineRenderer>();
        /// <summary>
        /// Full-size arm offsets from the centre; Step scales them by burst.
        /// </summary>
        private readonly List<Vector3> tips = new List<Vector3>();
        private Light flash;
        private float size, t;
        private const float Life = 0.9f;

        public void Init(Vector3 center, Vector3 travelDir, float radius)
        {
            // Size is the radius clamped to 1..8.
            size = Mathf.Clamp(radius, 1f, 8f);
            transform.position = center;

            // Five arms: one up, two to the sides, two down, laid out across
            // the travel direction.
            Vector3 flat = travelDir;
            flat.y = 0f;
            // Straight-down or straight-up travel has no horizontal part, so the star falls back
            // to world forward.
            if (flat.sqrMagnitude < 0.001f) flat = Vector3.forward;
            flat.Normalize();
            // A horizontal axis across the travel direction, so the side arms spread left and
            // right of it.
            Vector3 side = Vector3.Cross(Vector3.up, flat).normalized;
            Vector3[] dirs = {
                Vector3.up,
                (side + Vector3.up * 0.25f).normalized,
                (-side + Vector3.up * 0.25f).normalized,
                (side * 0.75f + Vector3.down).normalized,
                (-side * 0.75f + Vector3.down).normalized,
            };
            // Reach per arm in units of size: at size 4 the up arm is 3 and the lower arms are
            // 4.2.
            float[] reach = { 0.75f, 1.0f, 1.0f, 1.05f, 1.05f };
            for (int i = 0; i < dirs.Length; i++)
            {
                tips.Add(dirs[i] * (reach[i] * size));
                var l = Fx.NewLine(transform, "arm");
                l.sharedMaterial = Fx.SoftLine;
                // Tapers over its own length: lead edge fat, far end thin.
                l.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.35f);
                glows.Add(l);
                var c = Fx.NewLine(transform, "armCore");
                // No material is assigned to the core lines here; they keep what Fx.NewLine gives
                // them.
                c.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.2f);
                cores.Add(c);
            }
            flash = Fx.AddLight(gameObject, new Color(1f, 0.5f, 0.15f), size * 3f);

            // Embers spread through all the arms at once, not ejected in one
            // direction - a wide explosion, not a cone.
            ParticleSystem ps = Fx.NewParticles(transform, "fire", 300, -0.35f);
            for (int i = 0; i < 80; i++)
            {
                int a = UnityEngine.Random.Range(0, dirs.Length);
                // A position, not a rotation: a random point along one arm plus 0.2 m of jitter.
                Vector3 orientation = center + tips[a] * UnityEngine.Random.value
                    + UnityEngine.Random.insideUnitSphere * 0.2f;
                Vector3 vel = dirs[a] * UnityEngine.Random.Range(1f, 4f) + UnityEngine.Random.insideUnitSphere;
                Fx.Emit(ps, orientation, vel, UnityEngine.Random.Range(0.35f, 0.8f),
                        UnityEngine.Random.Range(0.4f, 0.8f),
                        Color.Lerp(Fx.FireCore, Fx.FireGlow, UnityEngine.Random.value));
            }
            for (int i = 0; i < 40; i++)
                Fx.Emit(ps, center, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(3f, 7f),
                        UnityEngine.Random.Range(0.4f, Life),
                        UnityEngine.Random.Range(0.3f, 0.7f),
                        Color.Lerp(Fx.FireGlow, Fx.FireDeep, UnityEngine.Random.value));

            // At t = 0 burst is 0, so the arms start with zero length.
            Step();
        }

        // All arms in lockstep: flare out fast, hold, then fade. The flicker
        // runs on the glow's opacity, not the width, so the star pulses as a
        // whole rather than changing size.
        private void Step()
        {
            // Ease-out: t = 0.06 gives 0.5, squared from the far end to 0.75; full length at 0.12
            // s.
            float burst = Mathf.Clamp01(t / 0.12f);
            burst = 1f - (1f - burst) * (1f - burst);                 // flare out fast, ease
            // Full opacity until 0.2 s, then linear to 0 at 0.9 s: t = 0.55 gives 0.5.
            float alpha = 1f - Mathf.Clamp01((t - 0.2f) / 0.7f);
            // Varies between 0.7 and 1.0.
            float flicker = 0.85f + 0.15f * Mathf.Sin(t * 47f);

            Vector3 origin = transform.position;
            for (int i = 0; i < tips.Count; i++)
            {
                Vector3 tip = origin + tips[i] * burst;
                glows[i].SetPosition(0, origin);
                glows[i].SetPosition(1, tip);
                cores[i].SetPosition(0, origin);
                cores[i].SetPosition(1, tip);
                // Widths scale with size and alpha: at size 4 the glow is 1.4 wide at full
                // strength.
                Fx.SetLine(glows[i], Fx.FireGlow, 0.85f * alpha * flicker, 0.35f * size * alpha);
                Fx.SetLine(cores[i], Fx.FireCore, alpha, 0.1f * size * alpha);
            }
            if (flash != null) flash.intensity = 9f * alpha;
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life + 0.8f) { Destroy(gameObject); return; }
            // After Life alpha is already 0, so Step stops; the object is destroyed at 1.7 s.
            if (t <= Life) Step();
        }
    }}
