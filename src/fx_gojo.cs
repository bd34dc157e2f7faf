/*
 * Three self-timed visual effects that move and fade their parts each frame in Update, using
 * elapsed time t. Red moves a pulsing sphere along GojoShared.RedPath and registers itself in
 * GojoFxRegistry under its spell and id. Burst grows a shell and a ground ring while fading them
 * out. Purple runs in two phases. First two orbs swirl in around the start point; on the first
 * frame past the charge time they merge once, and a ball then travels forward and fades out. Each
 * Update divides by values that Init sets, so Init must run before the first frame.
 */
using UnityEngine;
using FMODUnity;
using YAPYAP;

namespace JujutsuWand
{
    // ------------------------------------------------------------------
    // Red: a pulsing sphere glides from the caster along a curved path.

    internal class GojoRedFx : GojoFxBase
    {
        /// <summary>
        /// start is the launch point returned by PokeAim.StartPoint, not the raw argument; dir is
        /// the unit direction from it toward the target.
        /// </summary>
        private Vector3 start, dir;
        /// <summary>
        /// range is the target distance, at least 1; curve carries the side's sign; travel is the
        /// seconds needed to cover the path; t is elapsed seconds.
        /// </summary>
        private float range, curve, travel, t;
        private bool stopped;
        private Transform core, corona;
        private Material coronaMat;
        private ParticleSystem sparks;
        private Light lamp;

        /// <summary>
        /// side sets which way the path bends. For example, a configured curve of 5 with side -1
        /// gives curve -5. A target almost on top of the start falls back to Vector3.forward so the
        /// sphere still has a direction.
        /// </summary>
        public void Init(Spell spell, Vector3 start, Vector3 target, int side, int id)
        {
            this.start = PokeAim.StartPoint(spell, start);
            Vector3 delta = target - this.start;
            dir = delta.sqrMagnitude > 0.0001f ? delta.normalized : Vector3.forward;
            range = Mathf.Max(1f, delta.magnitude);
            curve = Mathf.Clamp(Cfg.GojoRedCurve.Value, 0f, 20f) * side;
            // Travel time is path length divided by the clamped speed. For example, a 20-unit path
            // at speed 10 gives 2 s. The 2 to 100 clamp keeps the divisor above zero.
            travel = GojoShared.RedLength(this.start, dir, range, curve) / Mathf.Clamp(Cfg.GojoRedSpeed.Value, 2f, 100f);
            // Registered under the spell and id, which are the same keys Init receives.
            GojoFxRegistry.Add(spell, id, this);
            transform.position = this.start;

            core = Ball("core", Glow(Fx.GojoRedCore, 3f));
            core.localScale = Vector3.one * 0.45f;
            coronaMat = Glass(new Color(Fx.GojoRedGlow.r, Fx.GojoRedGlow.g, Fx.GojoRedGlow.b, 0.45f));
            corona = Ball("corona", coronaMat);
            // The spark system has no parent, so it outlives this object. OnDestroy removes it one
            // second later so sparks already emitted can finish.
            sparks = Fx.NewParticles(null, "MOD_GojoRedSparks", 400, 0.2f);
            lamp = Fx.AddLight(gameObject, Fx.GojoRedGlow, 7f);
            lamp.intensity = 5f;
        }

        public void Stop(Vector3 at)
        {
            // The stopped flag also makes any later Update destroy the object and skip moving it.
            stopped = true;
            transform.position = at;
            Destroy(gameObject);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The object stays for 1.5 s after reaching the path's end. Because p is clamped to 1,
            // it rests at the end point during that time.
            if (stopped || t > travel + 1.5f) { Destroy(gameObject); return; }

            float p = Mathf.Clamp01(t / travel);
            Vector3 pos = GojoShared.RedPath(start, dir, range, curve, p);
            transform.position = pos;

            // The corona's scale swings between 0.98 and 1.22 at 25 rad/s.
            float pulse = 1.1f + Mathf.Sin(t * 25f) * 0.12f;
            if (corona != null) corona.localScale = Vector3.one * pulse;

            // The spark count follows frame time, about 120 per second. At 60 fps dt*120 is 2 per
            // frame. Above 240 fps the value rounds to 0 and no sparks appear.
            int n = Mathf.RoundToInt(dt * 120f);
            for (int i = 0; i < n; i++)
                Fx.Emit(sparks, pos + UnityEngine.Random.insideUnitSphere * 0.3f,
                    UnityEngine.Random.insideUnitSphere * 1.2f, UnityEngine.Random.Range(0.05f, 0.14f), UnityEngine.Random.Range(0.25f, 0.5f),
                    Color.Lerp(Fx.GojoRedGlow, Fx.GojoRedCore, UnityEngine.Random.value * 0.4f));
        }

        protected override void OnDestroy()
        {
            if (sparks != null) Destroy(sparks.gameObject, 1f);
            base.OnDestroy();
        }
    }

    // ------------------------------------------------------------------
    // Reversal: expanding sphere of light, fading as it grows.

    internal class GojoBurstFx : GojoFxBase
    {
        /// <summary>
        /// radius is the final shell radius, time is the expansion duration in seconds, and t is
        /// elapsed seconds.
        /// </summary>
        private float radius, time, t;
        private Transform shell;
        private Material shellMat;
        private LineRenderer ring;
        private ParticleSystem sparks;
        private Light lamp;
        private Color glow, core;

        /// <summary>
        /// Emits a single outward ring of 90 sparks here at speeds from 4 to radius*3. The light's
        /// range is three times the radius.
        /// </summary>
        public void Init(Vector3 at, float radius, Color glow, Color core, float time)
        {
            this.radius = radius; this.time = time; this.glow = glow; this.core = core;
            transform.position = at;
            shellMat = Glass(new Color(glow.r, glow.g, glow.b, 0.6f));
            shell = Ball("shell", shellMat);
            ring = Ring("ring", 40);
            sparks = Fx.NewParticles(transform, "sparks", 300, 0.6f);
            for (int i = 0; i < 90; i++)
            {
                Vector3 dir = UnityEngine.Random.onUnitSphere;
                Fx.Emit(sparks, at + dir * 0.3f, dir * UnityEngine.Random.Range(4f, radius * 3f),
                    UnityEngine.Random.Range(0.08f, 0.22f), UnityEngine.Random.Range(0.4f, 0.9f),
                    Color.Lerp(glow, core, UnityEngine.Random.value * 0.6f));
            }
            lamp = Fx.AddLight(gameObject, glow, radius * 3f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            float p = t / time;
            // The effect lives 1.6 times the expansion duration; for example, time 0.5 gives 0.8
            // s. It stays at full size, fully transparent, for the last stretch.
            if (p >= 1.6f) { Destroy(gameObject); return; }
            float eased = Mathf.Clamp01(p);
            // The square root makes growth fast at first. At p = 0.25 the radius is already half
            // its final value.
            float r = radius * Mathf.Sqrt(eased);
            if (shell != null) shell.localScale = Vector3.one * r * 2f;
            Fx.SetColor(shellMat, new Color(glow.r, glow.g, glow.b, 0.6f * (1f - eased)));
            // The ring is flat in the XZ plane, half a unit below the centre, at 1.2 times the
            // shell radius.
            Circle(ring, transform.position + Vector3.down * 0.5f, Vector3.right, Vector3.forward, r * 1.2f);
            Fx.SetLine(ring, core, 1f - eased, 0.25f);
            // The light starts at 10 and reaches 0 exactly when the expansion ends.
            if (lamp != null) lamp.intensity = 10f * Mathf.Max(0f, 1f - p);
        }
    }

    // ------------------------------------------------------------------
    // Purple: blue and red orbs spiral together and merge, then a large purple ball with a glowing
    // core travels forward with rotating rings and sparks.

    internal class GojoPurpleFx : GojoFxBase
    {
        private Vector3 start, dir, right;
        /// <summary>
        /// charge is the swirl duration in seconds; speed and range set how long the ball travels.
        /// </summary>
        private float speed, range, charge, radius, t;
        private bool merged;
        private FMODUnity.EventReference sound;
        private Transform blue, red, ball, heart;
        private Material ballMat;
        private ParticleSystem sparks;
        private Light lamp;
        /// <summary>
        /// Time.time at which the next travel shake may fire.
        /// </summary>
        private float nextShake;
        private readonly System.Collections.Generic.List<LineRenderer> bands = new System.Collections.Generic.List<LineRenderer>();

        public void Init(Vector3 start, Vector3 dir, float speed, EventReference sound)
        {
            this.start = start; this.dir = dir; this.speed = speed; this.sound = sound;
            range = Mathf.Clamp(Cfg.GojoPurpleRange.Value, 5f, 200f);
            charge = Mathf.Clamp(Cfg.GojoPurpleChargeUp.Value, 0.2f, 5f);
            radius = Mathf.Clamp(Cfg.GojoPurpleRadius.Value, 0.5f, 8f);
            // right is the horizontal perpendicular of the flattened direction. It sets the swirl
            // plane and the base axis of the rings.
            right = Vector3.Cross(Vector3.up, DomainHelpers.Flat(dir)).normalized;
            transform.position = start;

            // Charge-up: two spheres swirling around the start point until they merge.
            blue = Ball("blue", Glow(Fx.GojoBlueGlow, 3f));
            red = Ball("red", Glow(Fx.GojoRedGlow, 3f));
            ballMat = Glass(new Color(Fx.GojoPurpleGlow.r, Fx.GojoPurpleGlow.g, Fx.GojoPurpleGlow.b, 0.5f));
            ball = Ball("ball", ballMat);
            heart = Ball("heart", Glow(Fx.GojoPurpleCore, 3f));
            // The ball and heart stay hidden until the merge frame.
            ball.gameObject.SetActive(false); heart.gameObject.SetActive(false);

            for (int i = 0; i < 3; i++) bands.Add(Ring("band" + i, 40));
            // The spark system has no parent, so it is not destroyed with this object; OnDestroy
            // removes it one second later.
            sparks = Fx.NewParticles(null, "MOD_GojoPurpleSparks", 700, 0f);
            lamp = Fx.AddLight(gameObject, Fx.GojoPurpleGlow, radius * 5f);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Time at which the ball reaches full range; for example, charge 1, range 30 and speed
            // 20 give 2.5 s.
            float releaseAt = charge + range / speed;

            if (t < charge)
            {
                float f = t / charge;
                // The gap between the orbs shrinks from 1.8 to 0 along 1 - f², while they turn 1.5
                // times (3π rad).
                float sep = 1.8f * (1f - f * f);
                float ang = f * Mathf.PI * 3f;
                // The orbs follow an ellipse half as tall as it is wide; red mirrors blue through
                // the start point.
                Vector3 offset = (right * Mathf.Cos(ang) + Vector3.up * Mathf.Sin(ang) * 0.5f) * sep;
                blue.position = start + offset;
                red.position = start - offset;
                float s = 0.35f + 0.35f * f;
                red.localScale = blue.localScale = Vector3.one * s;
                if (lamp != null) lamp.intensity = 2f + 4f * f;
                foreach (var b in bands) b.enabled = false;
                return;
            }

            // Runs once, on the first frame at or past the charge time.
            if (!merged)
            {
                merged = true;
                if (blue != null) blue.gameObject.SetActive(false);
                if (red != null) red.gameObject.SetActive(false);
                ball.gameObject.SetActive(true); heart.gameObject.SetActive(true);
                foreach (var b in bands) b.enabled = true;
                Fx.PlaySound(sound, start);
                Fx.Shake(start, 25f, 0.5f);
                for (int i = 0; i < 120; i++)
                {
                    Vector3 d = UnityEngine.Random.onUnitSphere;
                    Fx.Emit(sparks, start + d * 0.5f, d * UnityEngine.Random.Range(5f, 14f),
                        UnityEngine.Random.Range(0.1f, 0.25f), UnityEngine.Random.Range(0.4f, 0.8f),
                        Color.Lerp(Fx.GojoPurpleGlow, Color.white, UnityEngine.Random.value * 0.5f));
                }
            }

            if (t >= releaseAt + 0.6f) { Destroy(gameObject); return; }

            // wind ramps from 0 to 1 over the 0.3 s after the merge. fadeOut stays 1 until
            // releaseAt, then falls to 0 over 0.6 s. travel is capped, so the ball waits at full
            // range while fading.
            float wind = Mathf.Clamp01((t - charge) / 0.3f);
            float fadeOut = 1f - Mathf.Clamp01((t - releaseAt) / 0.6f);
            float travel = Mathf.Min(range, (t - charge) * speed);
            Vector3 pos = start + dir * travel;
            transform.position = pos;
            // For example, radius 2 with wind 1 and fadeOut 0.5 gives size 1.6.
            float size = radius * wind * (0.6f + 0.4f * fadeOut);
            ball.localScale = Vector3.one * size * 2f * (1f + Mathf.Sin(t * 11f) * 0.04f);
            heart.localScale = Vector3.one * size * 0.9f;
            Fx.SetColor(ballMat, new Color(Fx.GojoPurpleGlow.r, Fx.GojoPurpleGlow.g, Fx.GojoPurpleGlow.b, 0.5f * fadeOut));
            if (lamp != null) lamp.intensity = 7f * fadeOut;

            for (int i = 0; i < bands.Count; i++)
            {
                // Ring i spins about dir at 2+i rad/s, offset by 2.1*i rad. Its plane is spanned
                // by perp and the spun axis tilted 30% toward dir.
                Vector3 axis = Quaternion.AngleAxis((t * (2f + i) + i * 2.1f) * Mathf.Rad2Deg, dir) * right;
                Vector3 perp = Vector3.Cross(axis, dir).normalized;
                Circle(bands[i], pos, Vector3.Lerp(axis, dir, 0.3f).normalized, perp, size * (1.12f + 0.06f * i));
                // The middle ring uses the core colour. Line width scales with radius and is 0.12
                // at radius 2.8.
                Fx.SetLine(bands[i], i == 1 ? Fx.GojoPurpleCore : Fx.GojoPurpleGlow, 0.8f * fadeOut, 0.12f * radius / 2.8f);
            }

            // About 160 sparks per second, scaled by the fade. They start on the ball's surface
            // and drift outward and back along -dir.
            int n = Mathf.RoundToInt(dt * 160f * fadeOut);
            for (int i = 0; i < n; i++)
            {
                Vector3 d = UnityEngine.Random.onUnitSphere * size;
                Fx.Emit(sparks, pos + d, d.normalized * UnityEngine.Random.Range(0.5f, 2f) - dir * UnityEngine.Random.Range(1f, 3f),
                    UnityEngine.Random.Range(0.08f, 0.2f), UnityEngine.Random.Range(0.4f, 0.9f),
                    Color.Lerp(Fx.GojoPurpleGlow, Color.white, UnityEngine.Random.value * 0.3f));
            }
            // Limits travel shakes to one every 0.4 s.
            if (Time.time >= nextShake)
            {
                nextShake = Time.time + 0.4f;
                Fx.Shake(pos, radius * 5f, 0.18f * fadeOut);
            }
        }

        protected override void OnDestroy()
        {
            if (sparks != null) Destroy(sparks.gameObject, 1f);
            base.OnDestroy();
        }
    }
}
