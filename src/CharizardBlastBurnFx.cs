/*
 * Draws an expanding ring of fire that throws up flames where it passes, then fades out. Init
 * builds two particle systems, a looping line ring and a light, and subscribes Kill to the round
 * start and end events. Each Update advances one timer that drives everything. While the front
 * grows over spread seconds, it redraws the ring at the current radius and emits bursts of flame
 * and ember particles on it. Afterwards the ring fades and the light dims, and the object destroys
 * itself 2.2 seconds after spread; OnDestroy removes the event handlers.
 */
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Blast Burn: a ring of fire races out from the centre, throwing up flames where it passes, then fades.
    /// </summary>
    internal class CharizardBlastBurnFx : MonoBehaviour
    {
        private Vector3 center;
        private float radius;
        private float spread;
        private ParticleSystem fire;
        private ParticleSystem embers;
        private LineRenderer ring;
        private Light glow;
        private float t;
        private int spawned;

        public void Init(Vector3 center, float radius, float spread)
        {
            this.center = center;
            this.radius = radius;
            // Update divides by spread to get the front, so it is floored at 0.2 seconds to keep
            // that division positive and non-zero.
            this.spread = Mathf.Max(0.2f, spread);
            transform.position = center;
            fire = Fx.NewParticles(transform, "fire", 1500, -0.3f);
            ParticleSystem.SizeOverLifetimeModule size = fire.sizeOverLifetime;
            size.enabled = true;
            size.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.3f));
            embers = Fx.NewParticles(transform, "embers", 300, 0.3f);
            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = 64;
            glow = CharizardKitFx.AddLight(gameObject, Fx.CharizardFireMid, radius * 2f, 4f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            // The Unity null check makes a Kill that arrives after destruction do nothing.
            if (this != null) { Object.Destroy(gameObject); }
        }

        private void Update()
        {
            t += Time.deltaTime;
            float front = Mathf.Clamp01(t / spread);
            // The 0.6 lead keeps the ring from starting at zero size; with radius 5 and front 0.5
            // it is 3.1, and it is capped at radius.
            float travelled = Mathf.Min(radius, radius * front + 0.6f);
            if (t > spread + 2.2f) { Object.Destroy(gameObject); return; }

            // front is below 1 exactly while t < spread, so this branch really runs until spread +
            // 0.1 and draws the full ring briefly before fading.
            if (front < 1f || t < spread + 0.1f)
            {
                CharizardKitFx.Circle(ring, center + Vector3.up * 0.1f, travelled, Vector3.right, Vector3.forward, 0.05f, t * 12f);
                Fx.SetLine(ring, Fx.CharizardFireCore, 1f, 0.25f);
                // Up to 40 bursts are spread over the expansion, and spawned counts the ones
                // already emitted. For example, front 0.5 wants 20, so a long frame emits every
                // missed burst at once.
                int desired = Mathf.RoundToInt(front * 40f);
                while (spawned < desired)
                {
                    spawned++;
                    // Larger rings get more flames: travelled 3.1 gives count 19. Integer division
                    // then makes 4 points with 4 flames each.
                    int count = Mathf.RoundToInt(10f + travelled * 3f);
                    for (int i = 0; i < count / 4; i++)
                    {
                        float ang = Random.Range(0f, Mathf.PI * 2f);
                        Vector3 at = center + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * travelled;
                        for (int k = 0; k < 4; k++)
                        {
                            float roll = Random.value;
                            // Roughly 30% core, 40% mid and 30% deep colour.
                            Color c = roll < 0.3f ? Fx.CharizardFireCore : roll < 0.7f ? Fx.CharizardFireMid : Fx.CharizardFireDeep;
                            Fx.Emit(fire, at + Random.insideUnitSphere * 0.3f,
                                Vector3.up * Random.Range(4f, 9f) + Random.insideUnitSphere * 0.8f,
                                Random.Range(0.35f, 0.7f), Random.Range(0.4f, 0.8f), c);
                        }
                        if (Random.value < 0.4f)
                        {
                            Fx.Emit(embers, at, Vector3.up * Random.Range(3f, 7f) + Random.insideUnitSphere * 2f,
                                Random.Range(0.05f, 0.1f), Random.Range(1f, 1.8f), Fx.CharizardFireCore);
                        }
                    }
                }
            }
            else
            {
                // Alpha falls from 1 at t = spread to 0 half a second later.
                Fx.SetLine(ring, Fx.CharizardFireMid, Mathf.Clamp01(1f - (t - spread) * 2f), 0.2f);
            }
            // Before t reaches spread the factor exceeds 1: with spread 1.5, intensity is 8 at t =
            // 0. It falls linearly to 0 at spread + 1.5.
            if (glow != null) { glow.intensity = Mathf.Max(0f, 4f * (1f - (t - spread) / 1.5f)); }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
