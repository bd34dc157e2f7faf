/*
 * A hand built with GuanyinFx.BuildHand drops from a point above the target onto it, then lands
 * with dust, sound, shake and an expanding ground ring while the hand shrinks away. Init must be
 * called first. It clamps fall and radius, picks the start from the headroom above the target, and
 * builds the hand, streak, ring, particles and light. Update has a falling phase while t < fall,
 * then calls Land once, then runs the aftermath until the object destroys itself 1.2 s after
 * landing.
 */
using FMODUnity;
using UnityEngine;

namespace JujutsuWand
{
    // a gilded Kannon hand coming down out of the sky
    internal class GuanyinPalmFx : MonoBehaviour
    {
        private Vector3 start;
        private Vector3 point;
        private float fall;
        private float radius;
        private float t;
        /// <summary>
        /// Ensures Land runs only once, on the first frame with t ≥ fall.
        /// </summary>
        private bool landed;
        private EventReference impact;
        private Transform palm;
        private LineRenderer streak;
        private LineRenderer ring;
        private ParticleSystem dust;
        private Light flash;
        private bool wood;
        private Color Accent => wood ? HashiramaWood.Glow : Fx.Gold;

        public void Init(Vector3 point, Vector3 from, float fall, float radius, EventReference impact, bool wood = false)
        {
            this.wood = wood;
            this.point = point;
            // The drop lasts 0.05 to 1 second.
            this.fall = Mathf.Clamp(fall, 0.05f, 1f);
            this.radius = Mathf.Clamp(radius, 1f, 6f);
            this.impact = impact;

            Vector3 away = DomainHelpers.Flat(point - from);
            float sky = Combat.HeadroomAbove(point + Vector3.up * 0.3f, null, 6.5f);
            // HeadroomAbove minus 0.4 sets the drop height, with a minimum of 1.5 (6.5 gives 6.1).
            // The start is then moved 1.6 units against away.
            start = point + Vector3.up * Mathf.Max(1.5f, sky - 0.4f) - away * 1.6f;

            // the palm faces down the shaft
            palm = new GameObject("palm").transform;
            palm.SetParent(transform, false);
            // The palm's forward points down and its up follows away.
            palm.rotation = Quaternion.LookRotation(Vector3.down, away);
            Transform hand = new GameObject("hand").transform;
            hand.SetParent(palm, false);
            hand.localPosition = new Vector3(0f, -0.5f * this.radius, 0f);
            // The hand is 1.15 times radius in size and hangs half a radius below the palm pivot.
            GuanyinFx.BuildHand(hand, this.radius * 1.15f, wood ? HashiramaWood.Statue : Fx.GoldSolid);
            palm.position = start;

            streak = Fx.NewLine(transform, "streak");
            streak.sharedMaterial = Fx.SoftLine;
            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = 40;
            // The ring stays hidden until Land enables it.
            ring.enabled = false;

            dust = Fx.NewParticles(transform, "dust", 120, 0.3f);
            GameObject g = new GameObject("flash");
            g.transform.SetParent(transform, false);
            g.transform.position = point + Vector3.up * 0.8f;
            flash = Fx.AddLight(g, Accent, this.radius * 4f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The whole effect lives fall + 1.2 s.
            if (t > fall + 1.2f)
            {
                Destroy(gameObject);
                return;
            }

            if (t < fall)
            {
                float k = t / fall;
                // Squaring k makes the fall accelerate: at half the fall time the palm has covered
                // only a quarter of the way.
                Vector3 p = Vector3.Lerp(start, point + Vector3.up * 0.15f, k * k); // accelerates down
                palm.position = p;
                streak.SetPosition(0, start);
                streak.SetPosition(1, p);
                Fx.SetLine(streak, Accent, 0.5f * k, radius * 0.7f);
                // Returns early so the landing code waits until the fall ends.
                return;
            }

            if (!landed)
            {
                Land();
            }

            // after the drop: the column fades, the hand withdraws, the circle expands
            float a = t - fall;
            // The streak fades out within 0.125 s of landing.
            Fx.SetLine(streak, Accent, Mathf.Max(0f, 0.5f - a * 4f), radius * 0.7f);
            // The hand shrinks to nothing between 0.12 s and 0.37 s after landing.
            float shrink = Mathf.Clamp01((a - 0.12f) / 0.25f);
            palm.localScale = Vector3.one * Mathf.Max(0.001f, 1f - shrink);

            // The ring grows to 1.8 × radius over 0.35 s while its width drops from 0.32 to 0.02
            // and it fades.
            float grow = Mathf.Clamp01(a / 0.35f);
            Fx.Circle(ring, point + Vector3.up * 0.08f, Vector3.right, Vector3.forward, radius * 1.8f * grow);
            Fx.SetLine(ring, Accent, 1f - grow, 0.3f * (1f - grow) + 0.02f);
            if (flash != null)
            {
                // The flash falls from 8 to 0 over 0.4 s.
                flash.intensity = 8f * Mathf.Clamp01(1f - a / 0.4f);
            }
        }

        private void Land()
        {
            landed = true;
            // Snaps the palm to the target, because the last falling frame ends with k below 1.
            palm.position = point + Vector3.up * 0.15f;
            ring.enabled = true;
            for (int k = 0; k < 30; k++)
            {
                // Thirty dust particles spawn between 0.3 and radius from the centre and fly
                // outward and up.
                Vector2 c = Random.insideUnitCircle.normalized * Random.Range(0.3f, radius);
                Fx.Emit(dust, point + new Vector3(c.x, 0.1f, c.y), new Vector3(c.x, 0f, c.y).normalized * Random.Range(2f, 5f)
                    + Vector3.up * Random.Range(0.5f, 2f), Random.Range(0.15f, 0.4f), Random.Range(0.4f, 0.9f),
                    wood ? (Random.value < 0.5f ? Fx.YamatoDirt : Fx.YamatoChip) : (Random.value < 0.4f ? Fx.Gold : new Color(0.7f, 0.62f, 0.5f, 0.8f)));
            }
            if (wood)
            {
                // Wood landings also throw 10 splinters, with a spread of 0.45 × radius clamped to
                // 0.6 to 2.
                Fx.YamatoSplinters(point + Vector3.up * 0.3f, Vector3.up, 10, Mathf.Clamp(radius * 0.45f, 0.6f, 2f));
            }
            Fx.PlaySound(impact, point);
            Fx.Shake(point, 14f, 0.25f);
        }
    }
}
