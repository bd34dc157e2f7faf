/*
 * Emits one burst of sparks with a flash of light at a point, then fades the light and destroys
 * itself after 1.2 s. Init does all the emitting at once; Update only dims the light and counts
 * down the lifetime.
 */
using UnityEngine;

namespace JujutsuWand
{
    // A short burst of sparks with a quickly fading flash of light.
    internal class HidanSparkFx : MonoBehaviour
    {
        private ParticleSystem ps;
        private Light glow;
        private float t;

        public void Init(Vector3 at, float size, Color color)
        {
            transform.position = at;
            ps = Fx.NewParticles(transform, "sparks", 80, 0.7f);
            // The spark count is 14 per unit of size, clamped to 6–60; size 2 gives 28.
            int count = Mathf.Clamp(Mathf.RoundToInt(14f * size), 6, 60);
            for (int i = 0; i < count; i++)
            {
                Vector3 d = Random.onUnitSphere;
                // The vertical part is forced into 0.2–1.0, so no spark starts heading downward.
                d.y = Mathf.Abs(d.y) * 0.8f + 0.2f;
                // Each spark's colour lies between the given colour and a version of it at 40%
                // brightness.
                Color c = Color.Lerp(color, new Color(color.r * 0.4f, color.g * 0.4f, color.b * 0.4f, 1f), Random.value);
                // Speed and particle size scale with the square root of size, so size 4 doubles
                // both.
                Fx.Emit(ps, at + Random.insideUnitSphere * 0.08f, d * Random.Range(1.6f, 4.2f) * Mathf.Sqrt(size),
                    Random.Range(0.04f, 0.09f) * Mathf.Sqrt(size), Random.Range(0.3f, 0.65f), c);
            }
            GameObject lightGo = new GameObject("flash");
            lightGo.transform.SetParent(transform, false);
            glow = Fx.AddLight(lightGo, color, 2.5f + size);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Update replaces the starting intensity with 2.2, which falls linearly to 0 at 0.25
            // s.
            if (glow != null) glow.intensity = Mathf.Max(0f, 2.2f * (1f - t / 0.25f));
            if (t > 1.2f) Object.Destroy(gameObject);
        }
    }
}
