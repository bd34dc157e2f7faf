using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Rain inside the patch's radius for its whole life: drops fall from just under the ceiling
    // as short downward streaks, a quarter of them kick up a small splash on the ground, and a
    // dark haze drifts up top. Everything eases in and out at both ends.
    internal class BlastoiseRainFx : MonoBehaviour
    {
        private Vector3 spot;
        private float seconds;
        private float radius;
        private float height;
        private float t;
        private ParticleSystem drops;
        private ParticleSystem splashes;
        private ParticleSystem haze;
        private float dropBudget;    // drops owed from the last frame
        private float nextHaze;

        public void Init(Vector3 spot, float seconds, float radius, float height)
        {
            this.spot = spot;
            this.seconds = seconds;
            this.radius = radius;
            // Example: a height of 4 gives 3.8, and a height of 2 is raised to 2.5.
            this.height = Mathf.Max(2.5f, height - 0.2f); // under the ceiling, but never too low
            transform.position = spot;
            drops = Fx.NewParticles(transform, "drops", 1500, 0f);
            // Stretch turns each drop's sprite into a short streak along its velocity, so the
            // rain reads as falling water instead of identical dots.
            var dr = drops.GetComponent<ParticleSystemRenderer>();
            if (dr != null)
            {
                dr.renderMode = ParticleSystemRenderMode.Stretch;
                dr.velocityScale = 0.06f; // shallow streak — just enough to read as falling water, not laser beams
                dr.lengthScale = 1f;
            }
            splashes = Fx.NewParticles(transform, "splashes", 400, 0.8f);
            haze = Fx.NewParticles(transform, "haze", 200, 0f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            // The effect ends 1.5s after the rain itself, so the fade-out can play.
            if (t >= seconds + 1.5f) { Destroy(gameObject); return; }

            // Everything eases in and out at both ends (0..1 strength): drop, splash and haze rates.
            float env = Mathf.Clamp01(t / 1.2f) * (1f - Mathf.Clamp01((t - seconds) / 1.2f));

            // Each drop lives just long enough to fall from the top to the ground at 13 per second.
            float length = height / 13f;

            // Rain: dropBudget banks the frame's share of the rate and emits whole drops from it,
            // so the rate holds at any frame rate.
            dropBudget += Time.deltaTime * Mathf.Min(900f, radius * radius * 4f) * env;
            // Rate is radius² × 4 per second, capped at 900 from radius 15 on. Radius 10 gives 400
            // a second. The fraction left over carries into the next frame. env is zero from
            // seconds + 1.2, so the last 0.3s emits nothing.
            while (dropBudget >= 1f)
            {
                dropBudget--;
                // Shared by the drop and its splash, so the splash lands right under its drop.
                Vector2 flat = Random.insideUnitCircle * radius;
                Vector3 from = spot + new Vector3(flat.x, height, flat.y);
                var col = new Color(0.7f, 0.82f, 1f, 0.5f);
                // At height 3.9 each drop lives 0.3s.
                Fx.Emit(drops, from, Vector3.down * 13f, 0.035f, length, col);
                if (Random.value < 0.25f) // a quarter of the drops splash on the ground below them
                    Fx.Emit(splashes, spot + new Vector3(flat.x, 0.05f, flat.y), new Vector3(Random.Range(-0.6f, 0.6f), Random.Range(0.8f, 1.6f), Random.Range(-0.6f, 0.6f)), 0.04f,
                        0.25f, new Color(0.85f, 0.92f, 1f, 0.6f));
            }

            // Haze every 0.12s, about 8 a second, skipped while env is below 0.05. Its alpha also
            // scales with env.
            if (env > 0.05f && Time.time >= nextHaze)
            {
                nextHaze = Time.time + 0.12f;
                Vector2 flat = Random.insideUnitCircle * radius;
                Fx.Emit(haze, spot + new Vector3(flat.x, height - 0.2f, flat.y), new Vector3(Random.Range(-0.2f, 0.2f), 0f, Random.Range(-0.2f, 0.2f)),
                    Random.Range(2f, 3.5f), 3f, new Color(0.15f, 0.18f, 0.25f, 0.25f * env));
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
