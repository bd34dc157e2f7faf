using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Pull gathering: streaks and dust converge from around the radius onto the
    // caster's hand. A ground ring contracts, and a dark core with a halo is held in
    // the hand.
    internal class PainPullFx : MonoBehaviour
    {
        // The streaks arrive during the rush; the core and halo fade out over the rest.
        private const float Life = 1.2f;
        private const float Rush = 0.55f;
        private const int Streaks = 30;

        private Vector3 feet;
        private float radius, scale;
        private Transform caster;
        private float t;
        private LineRenderer ring;
        private readonly LineRenderer[] streaks = new LineRenderer[Streaks];
        private readonly Vector3[] starts = new Vector3[Streaks];
        private readonly float[] delays = new float[Streaks];
        private ParticleSystem dust;
        private Transform core, halo;
        private Material coreMat, haloMat;
        private Light glow;

        public void Init(Vector3 feet, float radius, float scale, Transform caster)
        {
            this.feet = feet;
            this.radius = Mathf.Max(1f, radius);
            // Scale is clamped to 0.3–3 so that the heights, core and halo stay within a bounded
            // size.
            this.scale = Mathf.Clamp(scale, 0.3f, 3f);
            this.caster = caster;
            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = 72;
            for (int i = 0; i < Streaks; i++)
            {
                float a = Random.value * Mathf.PI * 2f;
                float r = this.radius * Random.Range(0.75f, 1.05f);
                starts[i] = feet + new Vector3(Mathf.Cos(a) * r, Random.Range(0.15f, 2.6f) * this.scale, Mathf.Sin(a) * r);
                // Start delays of up to 0.18 s stagger arrivals. The last streak lands at 0.73 s,
                // before Life.
                delays[i] = Random.Range(0f, 0.18f);

                LineRenderer s = Fx.NewLine(transform, "streak");
                s.sharedMaterial = Fx.SoftLine;
                s.numCapVertices = 0;
                streaks[i] = s;
            }
            dust = Fx.NewParticles(transform, "dust", 500, 0f);
            // Dust drifts in from around the radius. Start speed is set per particle
            // (the system's own is 0) so each one reaches the gathering point as it dies.
            for (int i = 0; i < 140; i++)
            {
                float a = Random.value * Mathf.PI * 2f;
                float r = this.radius * Random.Range(0.4f, 1f);
                Vector3 from = feet + new Vector3(Mathf.Cos(a) * r, Random.Range(0.05f, 0.6f), Mathf.Sin(a) * r);
                float life = Random.Range(0.45f, 0.7f);
                // The dust aims at a fixed point 0.5 above the feet, not at the live hand
                // position, because emission happens only once here.
                Vector3 hand = feet + Vector3.up * 0.5f;
                // Velocity is distance divided by lifetime. A particle 5 units away with a 0.5 s
                // life moves at 10 units/s and reaches the point as its life runs out.
                Fx.Emit(dust, from, (hand - from) / life, Random.Range(0.25f, 0.7f), life,
                    new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.4f));
            }
            // The gathered pain as a volume: a dark core and a violet halo in the hand.
            coreMat = Fx.Solid(Fx.PainDark, 0f, false);
            haloMat = Fx.Tinted(new Color(Fx.PainViolet.r, Fx.PainViolet.g, Fx.PainViolet.b, 0f));
            core = Fx.Part(transform, PrimitiveType.Sphere, HandPoint(), Vector3.one * 0.12f * this.scale,
                Vector3.zero, coreMat).transform;
            halo = Fx.Part(transform, PrimitiveType.Sphere, HandPoint(), Vector3.one * 0.3f * this.scale,
                Vector3.zero, haloMat).transform;
            glow = Fx.AddLight(core.gameObject, Fx.PainViolet, 5f);
        }

        // Where the gathered pain is held: the caster's hand, or a point above the
        // feet when there is no pawn.
        private Vector3 HandPoint()
        {
            Pawn pawn = caster != null ? caster.GetComponent<Pawn>() : null;
            // With no pawn, Life (1.2) is reused as a height, so the core floats 1.2 times scale
            // above the feet.
            return pawn != null ? Bones.Hand(pawn, false) : feet + Vector3.up * Life * scale;
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life) { Destroy(gameObject); return; }
            Vector3 hand = HandPoint();
            float progress = Mathf.Clamp01(t / Rush);
            // Quadratic ease-in: the ring and streaks start slowly and speed up toward the hand.
            float eased = progress * progress;
            Fx.Circle(ring, feet + Vector3.up * 0.08f, Vector3.right, Vector3.forward, Mathf.Lerp(radius, 0.4f, eased));
            // The ring's alpha follows a sine over the rush and peaks at progress 0.5.
            Fx.SetLine(ring, Fx.PainViolet, Mathf.Sin(progress * Mathf.PI) * 0.9f + 0.05f * (1f - progress),
                0.5f * (1f - progress) + 0.06f);
            for (int i = 0; i < Streaks; i++)
            {
                LineRenderer s = streaks[i];
                float localT = Mathf.Clamp01((t - delays[i]) / Rush);
                // Streaks that are still waiting or have already arrived are hidden by zero width.
                // Their stale positions are not cleared.
                if (localT <= 0f || localT >= 1f) { s.widthMultiplier = 0f; continue; }
                float travel = localT * localT;
                Vector3 head = Vector3.Lerp(starts[i], hand, travel);
                // The tail lags 0.28 in eased travel behind the head, clamped at the start point
                // so the tail never runs backward.
                Vector3 tail = Vector3.Lerp(starts[i], hand, Mathf.Max(0f, travel - 0.28f));
                s.SetPosition(0, tail);
                s.SetPosition(1, head);
                Fx.SetLine(s, Fx.PainForce, Mathf.Sin(localT * Mathf.PI), 0.1f);
            }
            if (core != null)
            {
                core.position = hand;
                halo.position = hand;
                // The pulse swings the size by ±35% at about 4.8 Hz.
                float pulse = 1f + 0.35f * Mathf.Sin(t * 30f);
                // After the rush the core shrinks and the halo and glow fade out.
                float fade = 1f - Mathf.Clamp01((t - Rush) / (Life - Rush));
                // The core shrinks with the fade but is floored at 5% of its size, so it never
                // collapses to zero scale.
                core.localScale = Vector3.one * 0.12f * scale * pulse * Mathf.Max(0.05f, fade);
                halo.localScale = Vector3.one * 0.32f * scale * pulse;
                Fx.SetColor(haloMat, new Color(Fx.PainViolet.r, Fx.PainViolet.g, Fx.PainViolet.b, 0.35f * fade));
                if (glow != null) glow.intensity = 2.5f * fade * (0.6f + 0.4f * progress);
            }
        }
        /// <summary>
        /// The core and halo materials belong to this effect and are released with it.
        /// </summary>
        private void OnDestroy() { if (coreMat != null) Destroy(coreMat); if (haloMat != null) Destroy(haloMat); }
    }
}
