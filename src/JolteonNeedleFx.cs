/*
 * Flies a short streak from one point to another at 70 m/s, with the flight time clamped. On
 * arrival Update hides the streak and bursts sparks, 12 for a hit and 4 for a miss. The object is
 * destroyed 0.5 s after the flight time.
 */
using UnityEngine;

namespace JujutsuWand
{
    // One needle flying the few metres to its target.
    internal class JolteonNeedleFx : MonoBehaviour
    {
        Vector3 from, to;
        bool hit;
        float travel, t;
        LineRenderer streak;
        ParticleSystem sparks;
        bool arrived;

        public void Init(Vector3 from, Vector3 to, bool hit)
        {
            this.from = from;
            this.to = to;
            this.hit = hit;
            // A 7 m flight takes 0.1 s. A 50 m flight would need 0.71 s but is capped at 0.5 s, so
            // long shots fly faster.
            travel = Mathf.Clamp(Vector3.Distance(from, to) / 70f, 0.03f, 0.5f);      // the needle covers 70 metres a second

            streak = Fx.NewLine(transform, "streak");
            streak.sharedMaterial = Fx.SoftLine;
            sparks = Fx.NewParticles(transform, "sparks", 30, 0.6f);
        }

        void Update()
        {
            t += Time.deltaTime;
            float f = Mathf.Clamp01(t / travel);
            Vector3 delta = to - from;
            // Falls back to a fixed direction when both points coincide, avoiding normalizing a
            // zero vector.
            Vector3 dir = delta.sqrMagnitude > 0.0001f ? delta.normalized : Vector3.forward;
            if (!arrived)
            {
                Vector3 tip = from + delta * f;
                // The tail trails up to 1.4 m behind the tip, and less early in the flight.
                streak.SetPosition(0, tip - dir * Mathf.Min(1.4f, delta.magnitude * f));
                streak.SetPosition(1, tip);
                Fx.SetLine(streak, Fx.JolteonWhite, 1f, 0.05f);
                if (f >= 1f)
                {
                    arrived = true;
                    streak.gameObject.SetActive(false);
                    int n = hit ? 12 : 4;
                    for (int i = 0; i < n; i++)
                        Fx.Emit(sparks, to, (Random.onUnitSphere - dir) * Random.Range(1.5f, 4f),
                            Random.Range(0.03f, 0.07f), Random.Range(0.15f, 0.35f),
                            Random.value < 0.6f ? Fx.JolteonYellow : Fx.JolteonWhite);
                }
                // Returns before the destroy check, so destruction only follows arrival.
                return;
            }
            if (t > travel + 0.5f) Destroy(gameObject);
        }
    }
}
