/*
 * Drops one oversized hand from overhead onto a ground point, then plays a landing burst and
 * destroys itself. Init places the hand above and behind the target, builds it with
 * GuanyinFx.BuildHand, and creates the streak, ring, dust and light. Update lerps the hand down
 * over fall seconds, calls Land once when the fall ends, then spends 1.2 s fading the streak,
 * shrinking the hand, spreading the ring and dimming the light.
 */
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>one giant palm dropping from above and slamming the ground.
    /// Gold by default; the wood version is a living-wood palm that throws splinters when it lands</summary>
    internal class GuanyinPalmFx : MonoBehaviour
    {
        public void Init(Vector3 point, Vector3 from, float fall, float radius, FMODUnity.EventReference impact, bool wood = false)
        {
            this.wood = wood;
            this.point = point;
            this.fall = Mathf.Clamp(fall, 0.05f, 1f);
            this.radius = Mathf.Clamp(radius, 1f, 6f);
            this.impact = impact;

            // toward is the flattened direction from source to point; the start is pulled 1.6 back
            // along it so the hand comes down at a slant, and raised to 0.4 below the
            // Combat.HeadroomAbove value but never less than 1.5 above the point.
            Vector3 toward = DomainHelpers.Flat(point - from);
            float ceiling = Combat.HeadroomAbove(point + Vector3.up * 0.3f, null, 6.5f);
            start = point + Vector3.up * Mathf.Max(1.5f, ceiling - 0.4f) - toward * 1.6f;

            palm = new GameObject("palm").transform;
            palm.SetParent(transform, false);
            palm.rotation = Quaternion.LookRotation(Vector3.down, toward);     // fingers point at the target

            var h = new GameObject("hand").transform;
            h.SetParent(palm, false);
            // Palm's local up is toward, so this offset shifts the hand half a radius back against
            // toward, and the fingers BuildHand lays along local +y reach toward the target.
            h.localPosition = new Vector3(0, -0.5f * this.radius, 0);
            GuanyinFx.BuildHand(h, this.radius * 1.15f, wood ? HashiramaWood.Statue : Fx.GoldSolid);
            palm.position = start;

            streak = Fx.NewLine(transform, "streak");
            streak.sharedMaterial = Fx.SoftLine;
            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = 40;
            // Hidden until Land enables it.
            ring.enabled = false;

            dust = Fx.NewParticles(transform, "dust", 120, 0.3f);

            var flashT = new GameObject("flash");
            flashT.transform.SetParent(transform, false);
            flashT.transform.position = point + Vector3.up * 0.8f;
            flash = Fx.AddLight(flashT, Accent, this.radius * 4f);

        }

        private UnityEngine.Color Accent => wood ? HashiramaWood.Glow : Fx.Gold;

        private Vector3 start, point;
        private float fall, radius, t;
        private bool landed, wood;
        private FMODUnity.EventReference impact;
        private Transform palm;
        private LineRenderer streak, ring;
        private ParticleSystem dust;
        private Light flash;

        private void Update()
        {
            t += Time.deltaTime;
            // With fall clamped to 0.05–1, the object lives at most 2.2 s.
            if (t > fall + 1.2f) { Destroy(gameObject); return; }

            if (t < fall)
            {
                float k = t / fall;
                // k*k makes the drop accelerate: with fall 0.5 at t 0.25, k is 0.5 and the hand
                // has covered a quarter of the way; it ends 0.15 above the point, where Land snaps
                // it.
                var at = Vector3.Lerp(start, point + Vector3.up * 0.15f, k * k);
                palm.position = at;
                streak.SetPosition(0, start);
                streak.SetPosition(1, at);
                Fx.SetLine(streak, Accent, 0.5f * k, radius * 0.7f);
                return;
            }
            // The landed flag keeps Land to a single run.
            if (!landed) Land();

            float d = t - fall;
            // The streak fades from 0.5 to zero within 0.125 s of landing.
            Fx.SetLine(streak, Accent, Mathf.Max(0f, 0.5f - d * 4f), radius * 0.7f);
            // the palm shrinks away shortly after landing
            float scaleK = Mathf.Clamp01((d - 0.12f) / 0.25f);
            // Between 0.12 s and 0.37 s after landing the scale drops from 1 to the 0.001 floor.
            palm.localScale = Vector3.one * Mathf.Max(0.001f, 1f - scaleK);

            float grow = Mathf.Clamp01(d / 0.35f);
            // Over 0.35 s the ring expands to 1.8 radii, 5.4 units for radius 3, while alpha falls
            // to zero and width from 0.32 to 0.02.
            Fx.Circle(ring, point + Vector3.up * 0.08f, Vector3.right, Vector3.forward, radius * 1.8f * grow);
            Fx.SetLine(ring, Accent, 1f - grow, 0.30f * (1f - grow) + 0.02f);
            if (flash != null) flash.intensity = 8f * Mathf.Clamp01(1f - d / 0.4f);
        }

        private void Land()
        {
            landed = true;
            // The last falling frame stops short of k = 1, so the hand is snapped to its resting
            // spot.
            palm.position = point + Vector3.up * 0.15f;
            ring.enabled = true;
            for (int i = 0; i < 30; i++)
            {
                // Normalizing the circle sample puts the whole distance in Random.Range, so dust
                // starts between 0.3 and radius out and flies outward along that direction.
                var o = Random.insideUnitCircle.normalized * Random.Range(0.3f, radius);
                Fx.Emit(dust, point + new Vector3(o.x, 0.1f, o.y),
                    new Vector3(o.x, 0, o.y).normalized * Random.Range(2f, 5f) + Vector3.up * Random.Range(0.5f, 2f), Random.Range(0.15f, 0.4f), Random.Range(0.4f, 0.9f),
                    wood ? (Random.value < 0.5f ? Fx.YamatoDirt : Fx.YamatoChip) : (Random.value < 0.4f ? Fx.Gold : new Color(0.70f, 0.62f, 0.50f, 0.8f)));
            }
            if (wood)
            {
                Fx.YamatoSplinters(point + Vector3.up * 0.3f, Vector3.up, 10, Mathf.Clamp(radius * 0.45f, 0.6f, 2f));
            }
            Fx.PlaySound(impact, point);
            Fx.Shake(point, 14f, 0.25f);
        }
    }
}
