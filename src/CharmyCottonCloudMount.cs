/*
 * Builds a cotton cloud mount from puffs under the root supplied by the MountFx base. Each frame
 * it bobs the cloud body and trails wisp particles behind the rider. The overridden properties
 * give the base its form and vanish times, seat offset and bank and pitch limits.
 */
using UnityEngine;

namespace JujutsuWand
{
    // Charmy Pavlov's Cotton Cloud: a
    // pastel cloud he sits inside and flies on, banking a little when you drift.
    internal class CharmyCottonCloudMount : MountFx
    {
        private Transform body;
        private ParticleSystem wisps;

        protected override float FormTime { get { return 0.7f; } }
        protected override float VanishTime { get { return 0.9f; } }
        protected override Vector3 Seat { get { return new Vector3(0f, -0.08f, 0f); } }
        protected override float MaxBank { get { return 14f; } }
        protected override float MaxPitch { get { return 8f; } }

        protected override void Build(Transform root)
        {
            body = new GameObject("cloud").transform;
            body.SetParent(root, false);
            Material mat = Mat(Fx.CharmyCotton, 0.15f), shade = Mat(Fx.CharmyCottonShade, 0.08f), pink = Mat(Fx.CharmyPink, 0.2f);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0, -0.2f, 0), new Vector3(1.7f, 0.42f, 1.5f), Vector3.zero, mat);
            // Puffy rim — the soft, layered "pastel cotton" cloud.
            for (int i = 0; i < 11; i++)
            {
                // Puff radius, height and size are random, so each cloud's outline differs; z is
                // scaled by 0.9 for an oval rim.
                float th = i / 11f * Mathf.PI * 2f, r = Random.Range(0.6f, 0.85f);
                // Indices 0, 5 and 10 are pink, the other even indices use the shade, and odd ones
                // use the base cotton.
                Fx.CharmyPuff(body, new Vector3(Mathf.Cos(th) * r, Random.Range(-0.3f, -0.12f), Mathf.Sin(th) * r * 0.9f), Random.Range(0.5f, 0.75f), i % 5 == 0 ? pink : (i % 2 == 0 ? shade : mat));
            }
            for (int i = 0; i < 5; i++) // bottom tuft
            {
                float th = i / 5f * Mathf.PI * 2f + 0.3f;
                Fx.CharmyPuff(body, new Vector3(Mathf.Cos(th) * 0.35f, -0.45f, Mathf.Sin(th) * 0.35f), 0.6f, shade);
            }
            wisps = Fx.NewParticles(transform, "wisps", 300, -0.02f);
        }

        protected override void Animate(float dt)
        {
            if (body != null) body.localPosition = Vector3.up * Mathf.Sin(T * 2.2f) * 0.05f;
            // Emits on about 60% of frames when there is a rider. Wisps drift against Velocity at
            // a fifth of its speed, and their size follows Scale.
            if (wisps != null && Rider != null && Random.value < 0.6f)
                Fx.Emit(wisps, Rider.transform.position + Vector3.down * 0.3f + Random.insideUnitSphere * 0.7f, -Velocity * 0.2f + Random.insideUnitSphere * 0.3f, Random.Range(0.15f, 0.35f) * Scale, 1f, Random.value < 0.2f ? Fx.CharmyPink : Fx.CharmyCotton);
        }
    }
}
