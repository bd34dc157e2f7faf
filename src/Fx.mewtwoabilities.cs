/*
 * Short-lived visual effects for one character's abilities, each a MonoBehaviour that receives its
 * inputs through Init right after being added and then animates itself every frame from its own
 * timer t. The bubble follows a target, the gather effect follows a caster or a fixed fallback
 * point, the helix follows a target or a fixed point, and the burst stays where it was placed.
 * Each destroys its own GameObject when its timer runs out. The bubble and gather effects also
 * subscribe to RoundEvents start and end so a round change removes them, unsubscribing again in
 * OnDestroy, where the tinted materials are destroyed too.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // Mewtwo special: the caster sits inside a shimmering purple-blue bubble with orbiting rings
    // for the given duration, flickering during the last second.
    internal class MewtwoBubbleFx : MonoBehaviour
    {
        /// <summary>
        /// The bubble follows this transform each frame; once it is null or destroyed the effect
        /// removes itself.
        /// </summary>
        Transform target;
        /// <summary>
        /// seconds is the full-strength duration; t counts elapsed time, and the effect lingers 0.3
        /// s past seconds to fade out.
        /// </summary>
        float seconds, t;
        Transform shell;
        /// <summary>
        /// A per-instance material, so alpha changes tint only this bubble; OnDestroy destroys it.
        /// </summary>
        Material shellMat;
        readonly List<LineRenderer> rings = new List<LineRenderer>();

        public void Init(Transform target, float seconds)
        {
            this.target = target; this.seconds = seconds;
            shellMat = Fx.Tinted(new Color(0.85f, 0.7f, 1f, 0.18f));
            shell = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one, Vector3.zero, shellMat).transform;
            // Four rings, each a looping 36-point line; the 36 must match the sample loop in
            // Update.
            for (int i = 0; i < 4; i++)
            {
                LineRenderer lr = Fx.NewLine(transform, "ring" + i);
                lr.loop = true; lr.positionCount = 36;
                lr.sharedMaterial = Fx.SoftLine; rings.Add(lr);
            }
            RoundEvents.Started += Kill; RoundEvents.Ended += Kill;
        }
        /// <summary>
        /// The this != null check makes a handler that fires on an already destroyed component do
        /// nothing.
        /// </summary>
        void Kill() { if (this != null) Object.Destroy(gameObject); }
        void Update()
        {
            t += Time.deltaTime;
            if (target == null || t >= seconds + 0.3f) { Destroy(gameObject); return; }
            // Height scale is floored at 0.3 so a squashed target still gets a visible bubble; the
            // center sits at 0.95 of that height above the pivot.
            float h = Mathf.Max(0.3f, target.localScale.y);
            Vector3 c = target.position + Vector3.up * 0.95f * h;
            transform.position = c;
            // grow ramps 0 to 1 over the first 0.25 s and takes the radius from 0.6 to 1.0 of full
            // size, e.g. with h = 1 the radius is 0.63 at t = 0 and 1.05 from t = 0.25.
            float grow = Mathf.Clamp01(t / 0.25f);
            // fade stays 1 until seconds, then drops linearly to 0 over 0.3 s, reaching 0 at the
            // moment the destroy check above fires.
            float fade = t > seconds ? 1f - Mathf.Clamp01((t - seconds) / 0.3f) : 1f;
            // In the last second before seconds, t * 10 wrapped to 0..1 gives a 10 Hz cycle; for
            // 35% of each tenth of a second the alpha drops to 0.35.
            bool flicker = t > seconds - 1f && (Mathf.Repeat(t * 10f, 1f) < 0.35f);
            float a = fade * (flicker ? 0.35f : 1f);
            float rad = 1.05f * h * (0.6f + 0.4f * grow);
            shell.position = c;
            // The shell is 10% taller than wide, and the rings below use the same 1.1 vertical
            // stretch so they hug it.
            shell.localScale = new Vector3(rad * 2f, rad * 2.2f, rad * 2f);
            Fx.SetColor(shellMat, new Color(0.85f, 0.7f, 1f, 0.18f * a));
            for (int i = 0; i < rings.Count; i++)
            {
                // Each ring gets a fixed tilt from its index plus a slow spin about x and y, so
                // the four rings cross instead of overlapping.
                Quaternion q = Quaternion.Euler(i * 45f + t * 20f, i * 60f + t * 35f, i * 30f);
                for (int s = 0; s < 36; s++)
                {
                    // Samples a unit circle in the XZ plane, rotates it by q, then scales it by
                    // rad with y stretched by 1.1.
                    float a2 = s / 36f * Mathf.PI * 2f;
                    Vector3 lp = q * new Vector3(Mathf.Cos(a2), 0f, Mathf.Sin(a2));
                    rings[i].SetPosition(s, c + new Vector3(lp.x * rad, lp.y * rad * 1.1f, lp.z * rad));
                }
                // Even rings are pale and odd rings violet, at 70% of the shell's alpha factor.
                Fx.SetLine(rings[i], i % 2 == 0 ? Fx.MewtwoPale : Fx.MewtwoViolet, a * 0.7f, 0.035f);
            }
        }
        void OnDestroy()
        {
            RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
            if (shellMat != null) Destroy(shellMat);
        }
    }

    // Sghost Ball: two helix strands wind up around the caster while pale motes rise,
    // then fade out.
    internal class MewtwoHelixFx : MonoBehaviour
    {
        /// <summary>
        /// Total lifetime; u = t / Life drives both strand height and fade.
        /// </summary>
        const float Life = 1.3f;
        Transform target;
        /// <summary>
        /// Fallback center used when target is null or destroyed; unlike the bubble, losing the
        /// target does not end this effect.
        /// </summary>
        Vector3 at;
        float t;
        LineRenderer a, b;
        ParticleSystem ps;
        /// <summary>
        /// Time.time of the next allowed mote; it starts at 0, so the first frame emits.
        /// </summary>
        float nextMote;

        public void Init(Transform target, Vector3 at)
        {
            this.target = target; this.at = at;
            a = Fx.NewLine(transform, "a"); a.positionCount = 28; a.sharedMaterial = Fx.SoftLine;
            b = Fx.NewLine(transform, "b"); b.positionCount = 28; b.sharedMaterial = Fx.SoftLine;
            ps = Fx.NewParticles(transform, "motes", 80, -0.1f);
        }
        void Update()
        {
            t += Time.deltaTime; float u = Mathf.Clamp01(t / Life);
            if (u >= 1f) { Destroy(gameObject); return; }
            Vector3 c = target != null ? target.position : at;
            // Strand height grows linearly from 0.2 to 2.4 over the lifetime.
            float radius = 2.2f * u + 0.2f;
            // The second strand is offset by pi so the two wind on opposite sides as a double
            // helix.
            Strand(a, c, radius, 0f); Strand(b, c, radius, Mathf.PI);
            // Full strength until u = 0.7, then linear to 0 at u = 1, i.e. between 0.91 s and 1.3
            // s.
            float fade = 1f - Mathf.Clamp01((u - 0.7f) / 0.3f);
            Fx.SetLine(a, Fx.MewtwoPale, fade, 0.07f); Fx.SetLine(b, Fx.MewtwoViolet, fade, 0.07f);
            // At most one mote per 0.03 s whatever the frame rate, so slow frames emit fewer.
            if (Time.time >= nextMote)
            {
                nextMote = Time.time + 0.03f;
                Fx.Emit(ps, c + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(0f, 1.8f), Random.Range(-0.5f, 0.5f)),
                    Vector3.up * 0.8f, Random.Range(0.04f, 0.1f), 0.7f, Fx.MewtwoPale);
            }
        }
        /// <summary>
        /// top is the strand height; the 28 points span two full turns (4 pi) at radius 0.6,
        /// spinning at 5 rad/s, and the count must match positionCount set in Init.
        /// </summary>
        void Strand(LineRenderer lr, Vector3 c, float top, float phase)
        {
            for (int i = 0; i < 28; i++)
            {
                float f = i / 27f;
                float ang = f * Mathf.PI * 4f + phase + t * 5f;
                lr.SetPosition(i, c + new Vector3(Mathf.Cos(ang) * 0.6f, f * top, Mathf.Sin(ang) * 0.6f));
            }
        }
    }

    // Sghost Ball windup: the ball grows at the caster's hands while glowing charge arcs build to it.
    internal class MewtwoGatherFx : MonoBehaviour
    {
        readonly List<LineRenderer> arcs = new List<LineRenderer>();
        /// <summary>
        /// Static scratch buffer shared by all instances; each arc fills it and copies it out in
        /// the same loop pass, and its 6 entries match each arc's positionCount.
        /// </summary>
        static readonly Vector3[] Pts = new Vector3[6];
        Transform caster;
        Vector3 at;
        float windup, t;
        Transform orb;
        Material orbMat;
        ParticleSystem ps;
        float nextMote;
        Light glow;

        public void Init(Transform caster, Vector3 at, float windup)
        {
            // windup is floored at 0.1 s so the division in Update never uses a zero or negative
            // duration.
            this.caster = caster; this.at = at; this.windup = Mathf.Max(0.1f, windup);
            orbMat = Fx.Tinted(new Color(Fx.MewtwoPink.r, Fx.MewtwoPink.g, Fx.MewtwoPink.b, 0.75f));
            orb = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f, Vector3.zero, orbMat).transform;
            ps = Fx.NewParticles(transform, "motes", 120, 0f);
            for (int i = 0; i < 3; i++)
            {
                LineRenderer lr = Fx.NewLine(transform, "arc" + i);
                lr.positionCount = 6; lr.sharedMaterial = Fx.SoftLine; arcs.Add(lr);
            }
            glow = Fx.AddLight(gameObject, Fx.MewtwoPink, 6f);
            RoundEvents.Started += Kill; RoundEvents.Ended += Kill;
        }
        void Kill() { if (this != null) Object.Destroy(gameObject); }
        void Update()
        {
            t += Time.deltaTime;
            // The effect lives 0.05 s past windup; a is clamped at 1, so those last frames show
            // the full-size orb.
            if (t >= windup + 0.05f) { Destroy(gameObject); return; }
            float a = Mathf.Clamp01(t / windup);
            Vector3 c = at + Vector3.up * 1.1f;
            // With a caster, the center sits 1.2 times the height scale (floored at 0.3) above the
            // pivot and 0.7 ahead along its facing; without one, 1.1 above the fixed point.
            if (caster != null) c = caster.position + Vector3.up * 1.2f * Mathf.Max(0.3f, caster.localScale.y) + caster.forward * 0.7f;
            transform.position = c;
            orb.position = c;
            // The orb grows from 0.1 to 0.75 across with a 5% pulse at 30 rad/s.
            orb.localScale = Vector3.one * Mathf.Lerp(0.1f, 0.75f, a) * (1f + Mathf.Sin(t * 30f) * 0.05f);
            if (glow != null) glow.intensity = a * 3f;
            if (Time.time >= nextMote)
            {
                nextMote = Time.time + 0.015f;
                // Motes start 1.2 to 2.2 from the center with velocity 2.2 times their offset
                // toward it; over the 0.45 s lifetime that covers 0.99 of the offset, so they
                // reach the center about when they expire, if nothing else moves them.
                Vector3 p = c + Random.onUnitSphere * Random.Range(1.2f, 2.2f);
                Fx.Emit(ps, p, (c - p) * 2.2f, Random.Range(0.05f, 0.1f), 0.45f, Random.value < 0.5f ? Fx.MewtwoPink : Fx.MewtwoViolet);
            }
            foreach (LineRenderer arc in arcs)
            {
                // Each arc's end is re-randomized every frame and its reach grows from 0.4 to 1.2;
                // a random alpha scaled by a makes the flicker stronger as charge builds.
                Vector3 end = c + Random.onUnitSphere * Mathf.Lerp(0.4f, 1.2f, a);
                Fx.Jagged(Pts, c, end, 0.15f);
                for (int i = 0; i < 6; i++) arc.SetPosition(i, Pts[i]);
                Fx.SetLine(arc, Fx.MewtwoPale, Random.value * a, 0.04f);
            }
        }
        void OnDestroy()
        {
            RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
            if (orbMat != null) Destroy(orbMat);
        }
    }

    // Sghost Ball impact: a purple Snorlax-style purge — expanding shell, rings, scattered motes
    // (see Fx.GamePoof).
    internal class MewtwoBurstFx : MonoBehaviour
    {
        const float Life = 0.9f;
        Vector3 at;
        float radius, t;
        Transform shell;
        Material shellMat;
        LineRenderer ring, ring2;
        Light glow;

        public void Init(Vector3 at, float radius)
        {
            this.at = at; this.radius = radius;
            transform.position = at;
            shellMat = Fx.Tinted(new Color(Fx.MewtwoPink.r, Fx.MewtwoPink.g, Fx.MewtwoPink.b, 0.4f));
            shell = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one, Vector3.zero, shellMat).transform;
            // The rings sit on the point Combat.GroundBelow returns, lifted 0.06 so they show just
            // above the surface.
            Vector3 onGround = Combat.GroundBelow(at, null, 3f) + Vector3.up * 0.06f;
            ring = Fx.NewLine(transform, "ring");
            ring.loop = true; ring.positionCount = 64; ring.sharedMaterial = Fx.SoftLine;
            ring2 = Fx.NewLine(transform, "ring2");
            ring2.loop = true; ring2.positionCount = 64; ring2.sharedMaterial = Fx.SoftLine;
            ring.transform.position = onGround;
            glow = Fx.AddLight(gameObject, Fx.MewtwoPink, radius * 2f);
            ParticleSystem ps = Fx.NewParticles(transform, "motes", 140, 0f);
            // All 120 motes are emitted once here, starting 0.4 out from the center and flying
            // outward at 0.84 to 1.68 times radius.
            for (int i = 0; i < 120; i++)
            {
                Vector3 dir = Random.onUnitSphere;
                Fx.Emit(ps, at + dir * 0.4f, dir * Random.Range(0.6f, 1.2f) * radius * 1.4f,
                    Random.Range(0.08f, 0.2f), Random.Range(0.4f, 0.8f), Random.value < 0.5f ? Fx.MewtwoPink : Fx.MewtwoPale);
            }
            Fx.GamePoof(at, 1.5f);
        }
        void Update()
        {
            t += Time.deltaTime;
            float u = Mathf.Clamp01(t / Life);
            if (u >= 1f) { Destroy(gameObject); return; }
            // Cubic ease-out: at u = 0.5 grow is already 0.875, so most of the expansion happens
            // early.
            float grow = 1f - (1f - u) * (1f - u) * (1f - u);
            shell.localScale = Vector3.one * radius * 2f * grow;
            Fx.SetColor(shellMat, new Color(Fx.MewtwoPink.r, Fx.MewtwoPink.g, Fx.MewtwoPink.b, 0.4f * (1f - u)));
            // Both rings center on the grounded point stored in ring's transform rather than on
            // at.
            Vector3 c = ring.transform.position;
            Fx.SnorlaxCircle(ring, c, radius * grow, 0.02f, t * 6f);
            // The inner ring is 70% of the outer radius and turns the other way.
            Fx.SnorlaxCircle(ring2, c, radius * 0.7f * grow, 0.04f, -t * 5f);
            Fx.SetLine(ring, Fx.MewtwoPale, 1f - u, 0.35f);
            Fx.SetLine(ring2, Fx.MewtwoViolet, (1f - u) * 0.8f, 0.25f);
            if (glow != null) glow.intensity = (1f - u) * 6f;
        }
        void OnDestroy()
        {
            if (shellMat != null) Destroy(shellMat);
        }
    }
}
