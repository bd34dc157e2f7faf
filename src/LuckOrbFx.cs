/*
 * Runs in two phases switched by the burst flag. During travel, Update lerps the root from start
 * to target over the travel time, pulses the orb and halo, redraws four short arcs and emits
 * sparks. On arrival it hides those parts and fires arcs, sparks, a shake and a poof once. It then
 * grows a ring of the given radius and destroys the object 1.2 s after impact; the two materials
 * made in Init are destroyed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// MISS LUCK travel: a white-purple orb flies wand->drawing with arcing
    /// lightning snapping off it and sparks; lands in a purple fireball + AoE
    /// lightning ring (the toy's radius), then fades. Renderer-only.
    internal class LuckOrbFx : MonoBehaviour
    {
        private Vector3 from;
        private Vector3 to;
        private float travel;
        private float radius;
        private float t;
        private Transform orb;
        private Material orbMat;
        private Material haloMat;
        private Transform halo;
        private readonly List<LineRenderer> arcs = new List<LineRenderer>();
        private ParticleSystem sparks;
        private bool burst;
        private float burstAt;
        private LineRenderer ring;

        public void Init(Vector3 from, Vector3 to, float travel, float radius)
        {
            this.from = from;
            this.to = to;
            this.travel = travel;
            this.radius = radius;
            transform.position = from;

            orbMat = Fx.Tinted(Fx.LuckCore);
            haloMat = Fx.Tinted(new Color(
                Fx.LuckGlow.r,
                Fx.LuckGlow.g,
                Fx.LuckGlow.b,
                0.35f));
            orb = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.32f, Vector3.zero, orbMat).transform;
            halo = Fx.Part(
                transform,
                PrimitiveType.Sphere,
                Vector3.zero,
                Vector3.one * 0.6f,
                Vector3.zero,
                haloMat).transform;
            for (int i = 0; i < 4; i++)
            {
                var a = Fx.NewLine(transform, "arc");
                a.positionCount = 7;
                arcs.Add(a);
            }
            sparks = Fx.NewParticles(transform, "sparks", 300, 0.6f);

            // The ring stays hidden until impact enables it.
            ring = CharmyShared.Ring(transform, "ring", 40);
            ring.sharedMaterial = Fx.SoftLine;
            ring.enabled = false;

            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (!burst)
            {
                // Progress runs from 0 to 1, and the 0.05 floor avoids dividing by zero. For
                // example, travel 0.5 s at t 0.25 s gives k 0.5.
                float k = Mathf.Clamp01(t / Mathf.Max(0.05f, travel));
                Vector3 p = Vector3.Lerp(from, to, k);
                transform.position = p;
                // wob swings between 0.88 and 1.12. The halo uses 2 - wob, so it shrinks while the
                // orb grows.
                float wob = 1f + Mathf.Sin(t * 40f) * 0.12f;
                orb.localScale = Vector3.one * 0.32f * wob;
                halo.localScale = Vector3.one * 0.62f * (2f - wob);
                // One buffer is reused for all arcs, since SetPositions copies it.
                var buf = new Vector3[7];
                foreach (var a in arcs)
                {
                    Vector3 far = p + Random.onUnitSphere * 0.2f;
                    Vector3 end = p + Random.onUnitSphere * 0.45f;
                    Fx.Jagged(buf, far, end, 0.12f);
                    a.SetPositions(buf);
                    Fx.SetLine(a, Random.value < 0.5f ? Fx.LuckGlow : Fx.LuckEdge, 0.9f, 0.035f);
                }
                if (Random.value < 0.8f)
                    Fx.Emit(sparks, p, Random.insideUnitSphere * 1.5f, Random.Range(0.03f, 0.07f), 0.35f, Fx.LuckGlow);

                // The burst flag makes this block run once; later frames take the else branch.
                if (k >= 1f)
                {
                    // Impact: lightning ring at the stored radius.
                    burst = true;
                    burstAt = t;
                    orb.gameObject.SetActive(false);
                    halo.gameObject.SetActive(false);
                    foreach (var a in arcs) a.enabled = false;
                    ring.enabled = true;
                    // Six arcs from the impact point reach 0.6 to 1.1 times the radius.
                    for (int i = 0; i < 6; i++)
                        Fx.LuckArc(to, to + Random.onUnitSphere * radius * Random.Range(0.6f, 1.1f), 0.35f);
                    for (int i = 0; i < 50; i++)
                        Fx.Emit(sparks, to, Random.insideUnitSphere * 7f,
                            Random.Range(0.04f, 0.1f), 0.6f,
                            Random.value < 0.5f ? Fx.LuckGlow : Fx.LuckEdge);
                    Fx.Shake(to, radius * 4f, 0.3f);
                    Fx.GamePoof(to, 0.5f);
                }
            }
            else
            {
                // k runs from 0 to 1 over 0.5 s. The ring's radius is radius * sqrt(k), so at k
                // 0.25 it is already half, while the third SetLine value falls as 1 - k.
                float k = Mathf.Clamp01((t - burstAt) / 0.5f);
                Vector3 right;
                Vector3 up;
                // The axes are fetched from the impact point every frame.
                CharmyShared.ViewAxes(to, out right, out up);
                CharmyShared.SetRing(ring, to, right, up, radius * Mathf.Sqrt(k), 0f);
                Fx.SetLine(ring, Fx.LuckGlow, 1f - k, 0.25f);
                // The object outlives the ring's 0.5 s expansion and is destroyed 1.2 s after
                // impact.
                if (t - burstAt > 1.2f) Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Init created these materials for this instance, so they are destroyed here along
            // with it.
            if (orbMat != null) Destroy(orbMat);
            if (haloMat != null) Destroy(haloMat);
        }
    }
}
