/*
 * Runs a two-phase beam effect between start and end. While charging, a black ball grows at start
 * with a spinning green ring and dark motes drawn inward. Once the charge time is reached it
 * fires, plays the impact sound and burst at end, and for 0.7 s draws a black beam wrapped in two
 * rotating green spirals as everything fades. Round start or end destroys it early, and OnDestroy
 * unsubscribes and frees the ball material.
 */
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Ulquiorra's Cero Oscuras — a black ball charges at the caster's hand (a ring
    /// spins around it while it gathers), then one heavy black beam fires straight ahead,
    /// wrapped in two green spirals. An impact burst at the end.
    /// </summary>
    class UlquiorraOscurasFx : MonoBehaviour
    {
        Vector3 start, end;
        float charge, width;
        FMODUnity.EventReference impact;
        float t;
        bool fired;
        Transform ball;
        Material ballMat;
        LineRenderer rim;
        readonly LineRenderer[] spirals = new LineRenderer[2];
        LineRenderer beam;
        ParticleSystem dark;

        public void Init(Vector3 start, Vector3 end, float charge, float width,
                         FMODUnity.EventReference impact)
        {
            this.start = start;
            this.end = end;
            this.charge = charge;
            this.width = width;
            this.impact = impact;
            transform.position = start;

            ballMat = Fx.Tinted(new Color(0.02f, 0.03f, 0.03f, 0.95f));
            ball = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.05f,
                           Vector3.zero, ballMat).transform;
            rim = OrihimeKit.Line(transform, "rim", 32, true);
            beam = OrihimeKit.Line(transform, "beam", 2, false);
            // The beam and the spirals stay hidden until the charge completes.
            beam.enabled = false;
            for (int i = 0; i < 2; i++)
            {
                spirals[i] = OrihimeKit.Line(transform, "spiral" + i, 80, false);
                spirals[i].enabled = false;
            }
            dark = Fx.NewParticles(transform, "dark", 300, 0f);

            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            Vector3 dir = (end - start).normalized;
            OrihimeKit.Across(dir, out Vector3 a, out Vector3 b);

            if (!fired)
            {
                // ---- gathering ball
                float p = charge > 0f ? Mathf.Clamp01(t / charge) : 1f;
                // The radius grows from 0.05 to 0.8 times width; a charge of zero or less gives p
                // = 1, so the effect fires on the first frame.
                float r = Mathf.Lerp(0.05f, width * 0.8f, p);
                ball.localScale = Vector3.one * r * 2f;
                // Both ring axes turn at 6 rad/s about the beam direction, so the ring tumbles
                // around the ball at 1.15 times its radius.
                OrihimeKit.Ring(rim, start, a * Mathf.Cos(t * 6f) + b * Mathf.Sin(t * 6f),
                            Vector3.Cross(dir, a * Mathf.Cos(t * 6f) + b * Mathf.Sin(t * 6f)),
                            r * 1.15f);
                Fx.SetLine(rim, Fx.UlquiorraGreen, 0.9f, 0.05f);
                // darkness gathers inward
                Vector3 from = Random.onUnitSphere * width * 2f;
                // A velocity of -2 times the offset would reach the centre in 0.5 s, so the 0.45 s
                // life ends each mote just short of it.
                Fx.Emit(dark, start + from, -from * 2f, Random.Range(0.08f, 0.16f), 0.45f,
                        Random.value < 0.7f ? Fx.UlquiorraBlack : Fx.UlquiorraGreen);
                if (p >= 1f)
                {
                    fired = true;
                    // Resetting t makes the beam phase time itself from the moment of firing.
                    t = 0f;
                    beam.enabled = true;
                    foreach (LineRenderer lr in spirals) lr.enabled = true;
                    // The sound and the burst play at end as soon as the beam appears.
                    Fx.PlaySound(impact, end);
                    OrihimeBurstFx.Spawn(end, width * 1.6f, Fx.UlquiorraPale, Fx.UlquiorraGreen, 0.6f);
                }
                // Returns here, so the beam phase first runs on the next frame.
                return;
            }

            // ---- the beam: fades out over ~0.7s while the impact burst spreads
            float life = 0.7f;
            // f runs from 0 to 1 over the 0.7 s beam life.
            float f = t / life;
            if (f >= 1f) { Destroy(gameObject); return; }
            rim.enabled = false;
            ball.localScale = Vector3.one * width * 1.6f * (1f - f);

            // straight black core, fading and thinning as it goes
            beam.SetPosition(0, start);
            beam.SetPosition(1, end);
            // Alpha falls as 1 minus f squared, staying high early (about 0.71 at f = 0.5), while
            // the width narrows from 1.8 to 1.08 times width.
            Fx.SetLine(beam, Fx.UlquiorraBlack, 0.95f * (1f - f * f), width * 1.8f * (1f - f * 0.4f));

            float dist = Vector3.Distance(start, end);
            for (int i = 0; i < 2; i++)
            {
                LineRenderer lr = spirals[i];
                for (int s = 0; s < 80; s++)
                {
                    float u = s / 79f;
                    // The phase advances 2.2 rad per unit of distance and slides at 18 rad/s over
                    // time; the second spiral is offset by pi, so it runs on the opposite side of
                    // the beam.
                    float angle = u * dist * 2.2f - t * 18f + i * Mathf.PI;
                    lr.SetPosition(s, start + dir * (dist * u)
                                   + (a * Mathf.Cos(angle) + b * Mathf.Sin(angle)) * width * 1.05f);
                }
                Fx.SetLine(lr, Fx.UlquiorraGreen, 1f - f, 0.07f);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // The ball's tinted material, made by Fx.Tinted in Init, is destroyed along with the
            // effect.
            if (ballMat != null) Destroy(ballMat);
        }
    }
}
