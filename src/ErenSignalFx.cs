using System;
using UnityEngine;

namespace JujutsuWand
{
    // The signal flare: it climbs over the spot, pops at its full height, and then a
    // column of smoke hangs there, thinning out over the last seconds.
    internal class ErenSignalFx : JinwooKitFx
    {
        public void Init(Vector3 at, float seconds, float head)
        {
            this.at = at;
            // Height is held to 1–12, and the pop sits 1.5 + 0.9 × head above the spot. With head
            // 12 that is 12.3 m.
            this.head = Mathf.Clamp(head, 1f, 12f);
            life = seconds;
            transform.position = at;

            flareMat = Mat(ErenFx.Smoke);
            flare = Part(transform, PrimitiveType.Sphere, Vector3.up * 1.5f,
                Vector3.one * 0.15f, Vector3.zero, flareMat);
            smoke = Fx.NewParticles(transform, "smoke", 250, -0.03f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // The flare climbs for 0.6 s.
            float up = Mathf.Clamp01(t / 0.6f);
            Vector3 top = at + Vector3.up * (1.5f + head * 0.9f);
            if (!popped)
            {
                flare.position = Vector3.Lerp(at + Vector3.up * 1.5f, top, up);
                // The burst plays once, and the flare is hidden from then on.
                if (up >= 1f)
                {
                    popped = true;
                    flare.gameObject.SetActive(false);
                    JinwooKitBurstFx.Play(top, 1.5f, ErenFx.Smoke, ErenFx.Spark, 24, false);
                }
            }
            if (smoke == null || Time.time < nextPuff) return;

            // Smoke alpha thins over the last 3 seconds. With 1.5 s left, new puffs get alpha
            // 0.225.
            float left = Mathf.Clamp01((life - t) / 3f);
            // The plume: quick puffs behind the rising flare, then slower ones spread
            // along the column once it has popped.
            nextPuff = Time.time + (popped ? 0.08f : 0.03f);
            // After the pop, puffs land anywhere from 0.5 m up to the top, spread by 0.4 m.
            Vector3 p = popped
                ? Vector3.Lerp(at + Vector3.up * 0.5f, top, UnityEngine.Random.value)
                  + UnityEngine.Random.insideUnitSphere * 0.4f
                : flare.position;
            Fx.Emit(smoke, p, Vector3.up * 0.4f + UnityEngine.Random.insideUnitSphere * 0.2f,
                UnityEngine.Random.Range(0.4f, 0.8f), 2.5f,
                new Color(ErenFx.Smoke.r, ErenFx.Smoke.g, ErenFx.Smoke.b, 0.45f * left));
        }

        private Vector3 at;
        private float head;
        private Transform flare;
        private Material flareMat;
        private ParticleSystem smoke;
        private float nextPuff;
        private bool popped;
    }
}
