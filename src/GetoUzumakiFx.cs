/*
 * Plays one curse-ball cast as a timed effect driven by Update: for charge seconds, orbs spiral in
 * to a growing ball held in front of the caster. For travel seconds the ball flies from its last
 * held position to point, and then a ground shock ring, a particle burst, a light flash and a
 * camera shake play until the effect destroys itself 1.8 s after arrival. Init must run first,
 * since it builds the child objects and sets the durations Update reads. Each frame the phase is
 * picked from the elapsed time t and the fired and burst flags.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand {
    // Curses gathered into a ball at the wand, thrown at a point, then a burst.
    internal class GetoUzumakiFx : MonoBehaviour {
        /// <summary>
        /// Five-colour palette indexed by i % Tones.Length, so orbs, bands and particles cycle
        /// through it; for example, orb 7 takes Tones[2].
        /// </summary>
        static readonly Color[] Tones = {
            new Color(0.5f, 0.2f, 0.8f, 1f),
            new Color(0.12f, 0.45f, 0.5f, 1f),
            new Color(0.6f, 0.12f, 0.2f, 1f),
            new Color(0.35f, 0.35f, 0.4f, 1f),
            new Color(0.25f, 0.15f, 0.55f, 1f),
        };

        YAPYAP.Spell spell; YAPYAP.Pawn caster; Vector3 point;
        /// <summary>
        /// charge and travel are phase lengths in seconds, compared against t. radius sizes the
        /// burst ring, the light range and the shake. curses scales the ball size, the orb count
        /// and the burst particle count.
        /// </summary>
        float charge, travel, radius; int curses;
        /// <summary>
        /// t counts seconds since the effect started. flyFrom is rewritten every charge frame, so
        /// the flight starts where the ball was last held.
        /// </summary>
        float t; bool fired, burst; Vector3 flyFrom;
        float ballSize;

        Transform ball;
        List<LineRenderer> bands = new List<LineRenderer>();
        List<Transform> orbs = new List<Transform>();
        List<float> orbPhase = new List<float>();
        ParticleSystem wisps;
        LineRenderer shock;
        Light glow;
        Transform lamp;
        /// <summary>
        /// Every material built for this effect, kept so that OnDestroy can destroy them.
        /// </summary>
        List<Material> mats = new List<Material>();
        /// <summary>
        /// Static, so the explosion warning is logged once across all instances.
        /// </summary>
        static bool vfxWarned;

        public void Init(YAPYAP.Spell spell, YAPYAP.Pawn caster, Vector3 point,
                         float charge, float travel, float radius, int curses, EventReference sound) {
            this.spell = spell; this.caster = caster; this.point = point;
            this.charge = charge; this.travel = travel; this.radius = radius; this.curses = curses;
            // Grows by 0.10 per curse, for up to ten curses: 3 curses give 0.65, and 15 curses
            // stop at 1.35.
            ballSize = 0.35f + 0.10f * Mathf.Min(curses, 10);

            // Either round boundary destroys the effect; OnDestroy removes both handlers.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;

            ball = new GameObject("ball").transform;
            ball.SetParent(transform, false);
            Material dark = Mat(new Color(0.03f, 0.01f, 0.05f, 1f), 0f);
            Material glowM = Fx.Tinted(new Color(Fx.GetoPurple.r, Fx.GetoPurple.g, Fx.GetoPurple.b, 0.4f));
            mats.Add(glowM);
            Fx.Part(ball, PrimitiveType.Sphere, Vector3.zero, Vector3.one, Vector3.zero, dark);
            Fx.Part(ball, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 1.3f, Vector3.zero, glowM);
            // Starts invisible; the charge phase scales it up with progress.
            ball.localScale = Vector3.zero;

            for (int i = 0; i < 3; i++) {
                LineRenderer l = Fx.NewLine(transform, "band" + i);
                l.sharedMaterial = Fx.SoftLine;
                l.positionCount = 48;
                bands.Add(l);
            }

            // One orb per curse plus 4, kept between 4 and 16: 0 curses give 4, 3 give 7, and 20
            // give 16.
            int n = Mathf.Clamp(curses + 4, 4, 16);
            for (int i = 0; i < n; i++) {
                Transform o = new GameObject("orb" + i).transform;
                o.SetParent(transform, false);
                Material m = Mat(Tones[i % Tones.Length], 0.6f);
                Fx.Part(o, PrimitiveType.Sphere, Vector3.zero, Vector3.one * UnityEngine.Random.Range(0.18f, 0.30f), Vector3.zero, m);
                orbs.Add(o);
                // Start angles are spread evenly round the circle; for example, n = 8 gives steps
                // of π/4.
                orbPhase.Add((float)i / n * Mathf.PI * 2f);
            }

            wisps = Fx.NewParticles(transform, "wisps", 900, 0f);
            shock = Fx.NewLine(transform, "shock");
            shock.sharedMaterial = Fx.SoftLine;
            shock.loop = true;
            shock.positionCount = 64;
            // Hidden until Burst enables it.
            shock.enabled = false;
            lamp = new GameObject("lamp").transform;
            lamp.SetParent(transform, false);
            glow = Fx.AddLight(lamp.gameObject, Fx.GetoPurple, 6f);

            // Falls back to the target point when there is no caster.
            Fx.PlaySound(sound, caster != null ? caster.transform.position : point);
        }

        Material Mat(Color c, float glow) {
            Material m = Fx.Solid(c, glow);
            mats.Add(m);
            return m;
        }

        /// <summary>
        /// Chooses where the ball sits while charging. The wand tip is used only when it is within
        /// 3 units of the caster (squared distance under 9), and the ball is pushed forward by 0.4
        /// plus its size so it sits clear of the tip. Otherwise the ball floats 1.5 units up and
        /// 0.9 plus ballSize ahead. Without a caster it stays at the last held position, or at
        /// point if none was recorded.
        /// </summary>
        Vector3 Hold() {
            if (caster == null) {
                return flyFrom != Vector3.zero ? flyFrom : point;
            }
            Vector3 fwd = Bones.Facing(caster);
            if (PokeAim.WandTip(spell, out Vector3 tip) && (tip - caster.transform.position).sqrMagnitude < 9f) {
                return tip + fwd * (0.4f + ballSize) + Vector3.up * 0.15f;
            }
            return caster.transform.position + Vector3.up * 1.5f + fwd * (0.9f + ballSize);
        }

        void Kill() {
            // Unity's equality treats a destroyed component as null, so a round event that arrives
            // after destruction does nothing.
            if (this != null) {
                Destroy(gameObject);
            }
        }

        void Update() {
            float dt = Time.deltaTime;
            t += dt;

            if (burst) {
                // In the burst phase, e runs from 0 to 1 over 0.7 s after arrival. The ring radius
                // eases out as radius·(1−(1−e)²), so at e = 0.5 it already reaches 75% of radius,
                // and it never drops under 0.05.
                float e = Mathf.Clamp01((t - charge - travel) / 0.7f);
                Fx.Circle(shock, point + Vector3.up * 0.2f, Vector3.right, Vector3.forward,
                          Mathf.Max(0.05f, radius * (1f - (1f - e) * (1f - e))));
                Fx.SetLine(shock, Fx.GetoPurple, (1f - e), 0.6f * (1f - e) + 0.05f);
                if (glow != null) {
                    // The flash set to 12 in Burst drops by 20 per second and is gone after 0.6 s.
                    glow.intensity = Mathf.Max(0f, glow.intensity - dt * 20f);
                }
                // Lingers 1.8 s after arrival, so the 0.7 s ring has finished before destruction.
                if (t > charge + travel + 1.8f) {
                    Destroy(gameObject);
                }
                return;
            }

            // Charge phase: cp is charge progress from 0 to 1.
            if (t < charge) {
                float cp = Mathf.Clamp01(t / charge);
                Vector3 hold = Hold();
                // Recorded every frame so the flight starts from the final held position.
                flyFrom = hold;
                ball.position = hold;
                ball.localScale = Vector3.one * ballSize * cp;
                ball.Rotate(Vector3.up, dt * 500f, Space.Self);

                for (int i = 0; i < orbs.Count; i++) {
                    // Orbit speed rises from 3 to 9 radians per second as the charge fills.
                    float ang = orbPhase[i] + t * (3f + 6f * cp);
                    // The orbit radius shrinks with cp squared, so it closes slowly at first: cp =
                    // 0.5 gives 2.4 − 2.35·0.25 ≈ 1.81.
                    float R = Mathf.Lerp(2.4f, 0.05f, cp * cp);
                    // The bob fades to nothing as the orbs arrive, while the orbs shrink to 20% of
                    // their scale.
                    float bob = Mathf.Sin(ang * 0.5f + i) * 0.6f * (1f - cp);
                    orbs[i].position = hold + new Vector3(Mathf.Cos(ang) * R, bob, Mathf.Sin(ang) * R);
                    orbs[i].localScale = Vector3.one * (1f - cp * 0.8f);
                    // Each orb sheds a wisp on about 40% of frames.
                    if (UnityEngine.Random.value < 0.4f) {
                        Vector3 p = orbs[i].position;
                        Fx.Emit(wisps, p, Vector3.zero, 0.15f, 0.3f, Tones[i % Tones.Length]);
                    }
                }
                Bands(hold, cp);
                lamp.position = hold;
                if (glow != null) {
                    glow.intensity = 2f + 4f * cp;
                }
                return;
            }

            // Runs once at the start of flight and hides the orbs, since the ball now stands for
            // them.
            if (!fired) {
                fired = true;
                foreach (Transform o in orbs) {
                    if (o != null) {
                        o.gameObject.SetActive(false);
                    }
                }
            }

            // Travel phase: k is flight progress from flyFrom to point.
            float k = Mathf.Clamp01((t - charge) / travel);
            Vector3 prev = ball.position;
            ball.position = Vector3.Lerp(flyFrom, point, k);
            ball.localScale = Vector3.one * ballSize;
            ball.Rotate(Vector3.forward, dt * 700f, Space.Self);
            Bands(ball.position, 1f);
            lamp.position = ball.position;

            // Wisps per frame scale with frame time so the trail keeps its density. A dt of 0.016
            // gives ceil(3.2) = 4; a slow 0.1 s frame would give 20, but the count is capped at
            // 12.
            int refill = Mathf.Clamp(Mathf.CeilToInt(dt * 200f), 1, 12);
            for (int i = 0; i < refill; i++) {
                // Spread along the segment covered this frame, so fast flight leaves no gaps.
                Vector3 p = Vector3.Lerp(prev, ball.position, UnityEngine.Random.value)
                            + UnityEngine.Random.insideUnitSphere * ballSize * 0.5f;
                Fx.Emit(wisps, p, UnityEngine.Random.insideUnitSphere * 0.5f,
                        UnityEngine.Random.Range(0.2f, 0.45f), UnityEngine.Random.Range(0.3f, 0.6f),
                        UnityEngine.Random.value < 0.5f ? Fx.GetoDark : Tones[UnityEngine.Random.Range(0, Tones.Length)]);
            }

            // Arrival calls Burst, which sets burst, so from the next frame Update takes the burst
            // branch.
            if (k >= 1f) {
                Burst();
            }
        }

        /// <summary>
        /// Draws the three bands as two-turn spirals (0 to 4π over 48 points). Each spiral widens
        /// from 0.7 to 1.3 times ballSize, rises through 0.6 ballSize, and is turned by its own
        /// time-driven rotation. k scales the alpha, so the bands fade in with the charge and sit
        /// at 0.8 during flight.
        /// </summary>
        void Bands(Vector3 c, float k) {
            float size = ballSize;
            for (int i = 0; i < bands.Count; i++) {
                LineRenderer l = bands[i];
                Quaternion q = Quaternion.Euler(t * (200f + i * 90f), i * 60f, t * 150f);
                for (int j = 0; j < 48; j++) {
                    float a = j / 47f * Mathf.PI * 4f;
                    float rr = size * (0.7f + 0.6f * (j / 47f));
                    l.SetPosition(j, c + q * new Vector3(Mathf.Cos(a) * rr, (j / 47f - 0.5f) * size * 0.6f, Mathf.Sin(a) * rr));
                }
                Fx.SetLine(l, Tones[i % Tones.Length], 0.8f * k, 0.06f);
            }
        }

        void Burst() {
            burst = true;
            // Hides the ball and bands and shows the shock ring in their place.
            if (ball != null) {
                ball.gameObject.SetActive(false);
            }
            foreach (LineRenderer l in bands) {
                if (l != null) {
                    l.enabled = false;
                }
            }
            shock.enabled = true;
            // The game's explosion is spawned inside try, so a failure only logs a warning, and
            // vfxWarned limits that to one warning.
            try {
                if (GameParts.ExplosionVfx != null && YAPYAP.VfxManager.Instance != null) {
                    YAPYAP.VfxManager.Instance.SpawnVfx(GameParts.ExplosionVfx, point, Quaternion.identity, null, 4f);
                }
            } catch (Exception ex) {
                if (!vfxWarned) {
                    Plugin.Log.LogWarning("Maximum: Uzumaki: the game's explosion effect failed: " + ex.Message);
                }
                vfxWarned = true;
            }
            Fx.PlaySound(GameParts.ExplosionSfx, point);

            // 200 particles plus 40 per curse, for example 320 for three curses.
            for (int i = 0; i < 200 + curses * 40; i++) {
                Vector3 dir = UnityEngine.Random.onUnitSphere;
                // Keeps directions in the upper half and flattens them, so the spray rises and
                // spreads outward.
                dir.y = Mathf.Abs(dir.y) * 0.8f;
                Fx.Emit(wisps, point + dir * 0.3f, dir * radius * UnityEngine.Random.Range(1f, 2f),
                        UnityEngine.Random.Range(0.3f, 0.8f), UnityEngine.Random.Range(0.4f, 0.8f),
                        UnityEngine.Random.value < 0.5f ? Fx.GetoDark : Tones[UnityEngine.Random.Range(0, Tones.Length)]);
            }
            if (glow != null) {
                lamp.position = point + Vector3.up;
                // The light reaches at least 8 units, or three times the radius for larger bursts.
                glow.range = Mathf.Max(8f, radius * 3f);
                glow.intensity = 12f;
            }
            // The shake radius is at least 12, or four times the burst radius.
            Fx.Shake(point, Mathf.Max(12f, radius * 4f), 0.55f);
        }

        void OnDestroy() {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Releases the materials gathered in mats.
            foreach (Material m in mats) {
                if (m != null) {
                    Destroy(m);
                }
            }
        }
    }
}
