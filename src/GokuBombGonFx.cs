/*
 * Builds short-lived visual effects at runtime from primitives, line renderers and particle
 * emission, each as a MonoBehaviour that animates itself frame by frame. GokuBombFx keeps its own
 * two-phase clock in Update: the orb travels first, then a dome grows and fades, and it destroys
 * itself early if RoundEvents signals a round start or end. The four Gon classes extend
 * FriezaKitFx. Each Init builds its parts and passes a duration to Begin, and each Tick override
 * takes k and uses it as progress to drive scale, color and emission.
 */
using UnityEngine;

namespace JujutsuWand
{
    // Visual-only effects, built from primitives, lines and particles at runtime.

    // A white orb crossing from the cast to the target, then a bright dome bursting on impact.
    internal class GokuBombFx : MonoBehaviour
    {
        /// <summary>
        /// Orb shown only during the travel phase; it is destroyed at the burst, so later uses are
        /// null-checked.
        /// </summary>
        private GokuKitOrbFx orb;
        private Transform dome;
        private Material domeMat;
        private Vector3 from, to;
        /// <summary>
        /// t is reused: it counts flight time until the burst, then is reset to zero and counts the
        /// dome's 0.8-second fade.
        /// </summary>
        private float travel, radius, t;
        /// <summary>
        /// Switches Update from the travel phase to the dome phase; it is set once and never
        /// cleared.
        /// </summary>
        private bool burst;
        private FMODUnity.EventReference impact;

        public void Init(Vector3 from, Vector3 to, float travel, float radius,
            FMODUnity.EventReference impact)
        {
            this.from = from; this.to = to;
            // Clamping travel to at least 0.05 keeps t / travel in Update from dividing by zero,
            // so a travel of 0 becomes a 0.05-second flight.
            this.travel = Mathf.Max(0.05f, travel); this.radius = radius; this.impact = impact;
            GameObject g = new GameObject("orb");
            g.transform.SetParent(transform, false);
            // Orb size grows with the blast radius: radius 4 gives 1.2 + 1.4 = 2.6.
            orb = g.AddComponent<GokuKitOrbFx>().Build(GokuFx.White, GokuFx.Sky, 1.2f + radius * 0.35f);
            g.transform.position = from;
            // Kill runs on the next round start or end, and OnDestroy unsubscribes both handlers
            // so the static events stop calling into a destroyed component.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            // Unity's overloaded comparison makes a destroyed component equal null, so a late call
            // does nothing.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (!burst)
            {
                // Flight progress: with travel 0.5 and t 0.25, k is 0.5 and the orb sits halfway.
                float k = Mathf.Clamp01(t / travel);
                if (orb != null) orb.transform.position = Vector3.Lerp(from, to, k);
                // Until arrival Update returns here, so the burst block below runs once, on the
                // first frame k reaches 1.
                if (k < 1f) return;
                burst = true;
                if (orb != null) Destroy(orb.gameObject);
                domeMat = Fx.Tinted(new Color(0.8f, 0.92f, 1f, 0.6f));
                dome = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f,
                    Vector3.zero, domeMat).transform;
                dome.position = to;
                GokuKitFx.Burst(to, GokuFx.White, 120, radius * 2f, 0.35f, 1.0f);
                GokuKitFx.Burst(to, GokuFx.Sky, 80, radius * 1.2f, 0.5f, 1.2f);
                Fx.GamePoof(to, radius * 0.5f);
                Fx.PlaySound(impact, to);
                Fx.Shake(to, radius * 4f, 0.6f);
                // Restart the clock so the dome phase measures its own 0.8 seconds from impact.
                t = 0f;
            }
            else
            {
                float k = Mathf.Clamp01(t / 0.8f);
                // Ease-out growth to a full diameter of 2 * radius: with radius 3 and k 0.5 the
                // scale is 6 * 0.75 = 4.5.
                if (dome != null) dome.localScale = Vector3.one * radius * 2f * (1f - (1f - k) * (1f - k));
                // Alpha falls linearly from 0.6 to 0 over the same 0.8 seconds.
                if (domeMat != null) Fx.SetColor(domeMat, new Color(0.8f, 0.92f, 1f, 0.6f * (1f - k)));
                // The object removes itself when the fade completes.
                if (k >= 1f) Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (domeMat != null) Destroy(domeMat);
        }
    }

    // The fist's charge at the caster's hand: a growing, pulsing ball with sparks drawn into it.
    internal class GonFistFx : FriezaKitFx
    {
        private YAPYAP.Pawn caster;
        private Transform ball;
        private Material mat;

        public void Init(YAPYAP.Pawn caster, float windup)
        {
            this.caster = caster;
            // The duration is the windup, floored at 0.05, plus 0.05, so a windup of 0.3 gives
            // 0.35.
            Begin(Mathf.Max(0.05f, windup) + 0.05f);
            mat = Glow(new Color(Fx.GonAura.r, Fx.GonAura.g, Fx.GonAura.b, 0.6f));
            ball = FriezaKit.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f,
                Vector3.zero, mat).transform;
            FriezaKit.Part(ball, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.5f,
                Vector3.zero, Glow(Color.white));
        }

        protected override void Tick(float k)
        {
            // If the caster disappears mid-charge, the effect removes itself rather than staying
            // at the last hand position.
            if (caster == null) { Destroy(gameObject); return; }
            Vector3 hand = Bones.Hand(caster, false);
            transform.position = hand;
            // The base size grows from 0.15 to 0.6 with k and is multiplied by a 12% sine pulse on
            // the inherited t, so at k 0.5 the base is 0.375.
            ball.localScale = Vector3.one * Mathf.Lerp(0.15f, 0.6f, k) * (1f + 0.12f * Mathf.Sin(t * 45f));
            ParticleSystem sparks = Sparks(60, 0f);
            // Two sparks per frame start 1.1 units out in a random direction, with a velocity of
            // four times the offset back toward the hand, so they converge on the ball.
            for (int i = 0; i < 2; i++)
            {
                Vector3 p = hand + Random.onUnitSphere * 1.1f;
                Fx.Emit(sparks, p, (hand - p) * 4f, 0.07f, 0.25f, Fx.GonAura);
            }
        }
    }

    // The crater: the hit's floor scorches, rock chunks lie around it, dust rises.
    internal class GonCraterFx : FriezaKitFx
    {
        private static readonly Color Scorch = new Color(0.12f, 0.1f, 0.08f, 0.8f);
        private Material scorch;
        private Transform disc;

        public void Init(Vector3 floor, float radius)
        {
            // The 0.03 lift keeps the scorch disc just above the floor surface.
            transform.position = floor + Vector3.up * 0.03f;
            Begin(6f);
            scorch = Glow(Scorch);
            // The disc spans 1.6 times the radius and is only 0.01 thick.
            disc = FriezaKit.Part(transform, PrimitiveType.Cylinder, Vector3.zero,
                new Vector3(radius * 1.6f, 0.01f, radius * 1.6f), Vector3.zero, scorch).transform;
            Material rock = FriezaKit.Solid(new Color(0.45f, 0.4f, 0.35f, 1f), 0f);
            // Twelve chunks are spaced 30 degrees apart with 10 degrees of jitter, placed 75 to 95
            // percent of the radius out and raised by 30 percent of their size.
            for (int i = 0; i < 12; i++)
            {
                float ang = i * 30f + Random.Range(-10f, 10f);
                Vector3 outward = Quaternion.Euler(0f, ang, 0f) * Vector3.forward;
                float size = Random.Range(0.2f, 0.45f);
                FriezaKit.Part(transform, PrimitiveType.Cube,
                    outward * radius * Random.Range(0.75f, 0.95f) + Vector3.up * size * 0.3f,
                    Vector3.one * size, new Vector3(Random.Range(0f, 40f), ang, Random.Range(0f, 40f)),
                    rock);
            }
            ParticleSystem dust = Sparks(60, 1f);
            // A single burst of 50 dust particles, thrown outward at 2 to 5 and upward at 3 to 6
            // from half the radius.
            for (int i = 0; i < 50; i++)
            {
                Vector3 d = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward;
                Fx.Emit(dust, floor + d * radius * 0.5f, d * Random.Range(2f, 5f) + Vector3.up * Random.Range(3f, 6f),
                    Random.Range(0.08f, 0.2f), 1.0f, new Color(0.5f, 0.45f, 0.4f, 1f));
            }
        }

        protected override void Tick(float k)
        {
            // Alpha holds at 1 for the first 70 percent, then falls linearly to 0, so k 0.85 gives
            // 0.5.
            float a = k < 0.7f ? 1f : 1f - (k - 0.7f) / 0.3f;
            FriezaKitFx.Fade(scorch, Scorch, a);
            // The crater shrinks only during the fade window, and the 0.01 floor keeps the scale
            // from reaching zero.
            if (k > 0.7f) transform.localScale = Vector3.one * Mathf.Max(0.01f, a);
        }
    }

    // The slash: a white edge over an aura-colored glow, sweeping an arc in front of the chest.
    internal class GonScissorsFx : FriezaKitFx
    {
        private Vector3 chest, flat;
        private float reach;
        private LineRenderer edge, glow;

        public void Init(Vector3 chest, Vector3 flat, float reach)
        {
            this.chest = chest;
            // A near-zero direction falls back to world forward so the arc math always has a unit
            // vector.
            this.flat = flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.forward;
            this.reach = reach;
            Begin(0.35f);
            edge = Line("edge", 20, Color.white, 0.08f);
            glow = Line("glow", 20, Fx.GonAura, 0.35f);
        }

        protected override void Tick(float k)
        {
            // Horizontal axis perpendicular to the facing; it sets the sideways direction the arc
            // swings through.
            Vector3 along = Vector3.Cross(Vector3.up, flat).normalized;
            // the stroke sweeps across the front
            float a = Mathf.Lerp(-70f, 70f, Mathf.Clamp01(k * 1.6f));
            int n = edge.positionCount;
            for (int i = 0; i < n; i++)
            {
                float f = i / (float)(n - 1);
                // Each point lies within a 60-degree tail behind the leading angle a, with the
                // last point on a.
                float off = Mathf.Lerp(a - 60f, a, f) * Mathf.Deg2Rad;
                Vector3 dir = flat * Mathf.Cos(off) + along * Mathf.Sin(off);
                // The stroke sits at 0.85 of reach and drops from +0.15 to -0.15 in height along
                // its length, so it slashes diagonally.
                Vector3 p = chest + dir * reach * 0.85f + Vector3.up * (0.25f - 0.5f * f) * 0.6f;
                edge.SetPosition(i, p);
                glow.SetPosition(i, p);
            }
            // Both lines fade with 1 - k and vanish at the end of the duration.
            Fx.SetLine(edge, Color.white, 1f - k, 0.1f);
            Fx.SetLine(glow, Fx.GonAura, (1f - k) * 0.8f, 0.4f);
        }
    }

    // A pawn fading from sight: dark gray pixels puff off them and drift away for the duration.
    internal class GonZetsuFx : FriezaKitFx
    {
        private YAPYAP.Pawn pawn;

        public void Init(YAPYAP.Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            Begin(seconds);
            ParticleSystem pixels = Sparks(80, -0.1f);
            // An initial puff of 30 particles spread over the body's height at the moment of
            // vanishing.
            for (int i = 0; i < 30; i++)
                Fx.Emit(pixels, pawn.transform.position + Vector3.up * Random.Range(0.2f, 1.8f) + Random.insideUnitSphere * 0.4f,
                    Random.insideUnitSphere * 0.8f, Random.Range(0.15f, 0.3f), 0.9f,
                    new Color(0.15f, 0.15f, 0.2f, 0.6f));
        }

        protected override void Tick(float k)
        {
            if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            // The local player in first person sees no pixels from themselves.
            if (pawn.isLocalPlayer && Bones.InFirstPerson(pawn)) return;
            // little pixels peel off for the whole duration
            if (Random.value > 0.25f) return;
            // Emission happens on about one frame in four, so the trail's density follows the
            // frame rate.
            Fx.Emit(Sparks(80, -0.1f),
                pawn.transform.position + Vector3.up * Random.Range(0.3f, 1.7f) + Random.insideUnitSphere * 0.35f,
                Vector3.up * 0.3f, Random.Range(0.12f, 0.22f), 1.2f,
                new Color(0.18f, 0.18f, 0.24f, 0.45f));
        }
    }
}
