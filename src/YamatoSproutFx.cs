/*
 * Draws six tendrils of bark that spiral up out of the ground around a point, with a burst of
 * leaves at riseAt, before they shrink and fade away. Init creates all the cylinder segments once,
 * at zero size, and throws up dirt. Each frame after that, Update computes fresh joint points for
 * each tendril and stretches the segments between them. The object destroys itself 2.2 seconds
 * after riseAt.
 */
using UnityEngine;

namespace JujutsuWand
{
    // Thin roots twist up out of the ground around a point; as they rise, leaves burst out.
    internal class YamatoSproutFx : MonoBehaviour
    {
        private const int Tendrils = 6;
        private const int Segments = 5;

        private Vector3 at;
        private float riseAt;
        private float t;
        /// <summary>
        /// Flat list of Tendrils × Segments = 30 cylinders, where tendril ti's segment s is at
        /// index ti*Segments+s.
        /// </summary>
        private readonly System.Collections.Generic.List<Transform> parts = new System.Collections.Generic.List<Transform>();
        private readonly System.Collections.Generic.List<Renderer> rends = new System.Collections.Generic.List<Renderer>();
        private bool rendsHidden;
        private ParticleSystem bits;
        /// <summary>
        /// Scratch buffer of Segments + 1 joint points, refilled for each tendril in turn.
        /// </summary>
        private readonly Vector3[] pts = new Vector3[Segments + 1];

        public void Init(Vector3 at, float riseAt)
        {
            this.at = at;
            // The 0.1 s floor keeps the growth divisor in Update above zero.
            this.riseAt = Mathf.Max(0.1f, riseAt);
            for (int i = 0; i < Tendrils * Segments; i++)
            {
                GameObject s = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero, Vector3.zero, Vector3.zero, YamatoWood.Bark);
                parts.Add(s.transform);
                rends.Add(s.GetComponent<Renderer>());
            }
            bits = Fx.NewParticles(transform, "bits", 200, 0.3f);
            for (int i = 0; i < 24; i++)
            {
                Fx.Emit(bits, at + Random.insideUnitSphere * 0.4f + Vector3.up * 0.05f,
                    Random.insideUnitSphere * 1.2f + Vector3.up * Random.Range(1f, 2.5f),
                    Random.Range(0.08f, 0.2f), Random.Range(0.5f, 0.9f), Fx.YamatoDirt);
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // With riseAt=0.5, growth finishes at 0.9 s, fading runs from 1.5 to 2.3 s, and the
            // object is destroyed at 2.7 s.
            float life = riseAt + 2.2f;
            if (t >= life)
            {
                Object.Destroy(gameObject);
                return;
            }
            float growAll = Mathf.Clamp01(t / (riseAt + 0.4f));
            float fade = Mathf.Clamp01((t - riseAt - 1f) / 0.8f);
            float TAU = Mathf.PI * 2f;
            for (int ti = 0; ti < Tendrils; ti++)
            {
                float angle = ti / (float)Tendrils * TAU;
                for (int s = 0; s <= Segments; s++)
                {
                    float along = s / (float)Segments;
                    // Each tendril spirals upward, drawing in toward the middle as it grows,
                    // and sinks back as it fades.
                    float reach = along * (0.3f + 1.6f * growAll) * (1f - fade);
                    // The angle depends on the height along the tendril and on time, which twists
                    // the tendril and keeps it turning.
                    float swirl = angle + along * 2.4f + t * 1.4f;
                    // Tendrils start wide at the base and pull inward toward their tips as they
                    // grow.
                    float spread = Mathf.Lerp(0.55f, 0.18f, along * growAll);
                    pts[s] = at + new Vector3(Mathf.Cos(swirl) * spread, reach - 0.05f, Mathf.Sin(swirl) * spread);
                }
                for (int s = 0; s < Segments; s++)
                {
                    Transform segment = parts[ti * Segments + s];
                    // Segments taper toward the tip and thin by up to 70% while fading.
                    float thick = Mathf.Lerp(0.08f, 0.025f, s / (float)Segments) * (1f - fade * 0.7f);
                    Fx.PlaceBone(segment, pts[s], pts[s + 1], thick);
                }
            }
            YamatoView.Cull(rends, at + Vector3.up * 1f, 1.8f, ref rendsHidden);
            // A burst of leaves at the moment of rising
            if (t >= riseAt && t - dt < riseAt)
            {
                for (int i = 0; i < 16; i++)
                {
                    Fx.Emit(bits, at + Vector3.up * Random.Range(0.4f, 1.6f) + Random.insideUnitSphere * 0.3f,
                        Random.insideUnitSphere * 1.5f, Random.Range(0.06f, 0.12f), Random.Range(0.8f, 1.3f), Fx.YamatoLeafGreen);
                }
            }
        }
    }
}
