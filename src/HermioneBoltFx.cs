/*
 * Spawns a one-shot projectile effect: Fly creates a host object, and Init builds the ball, a
 * two-point trail and a particle emitter. The ball is a capsule cluster for slugs, or a sphere
 * with a halo otherwise, and seal adds two spinning rings of cubes. Update moves the ball along an
 * arched path over the travel time. On arrival it hides the ball, emits one burst and fades the
 * trail, and a round start or end destroys the object early.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // A spell ball that travels with a short trail and vanishes the instant it arrives,
    // finishing with a burst at the impact point (slugs scatter upwards).
    internal class HermioneBoltFx : MonoBehaviour
    {
        public enum Kind
        {
            Fire,
            Slugs,
            Seal
        }

        private Kind kind;
        private Vector3 from, to;
        private float travel, t;
        private bool burst;
        private Color core, edge;
        private float size;
        private Transform ball;
        private LineRenderer trail;
        private ParticleSystem bits;
        private readonly List<Transform> rings = new List<Transform>();
        private readonly List<Material> owned = new List<Material>();

        public static void Fly(Kind kind, Vector3 from, Vector3 to, float travel, Color core, Color edge, float size)
        {
            // Without Fx.LineMaterial the whole effect is skipped and no object is created.
            if (Fx.LineMaterial == null) return;
            var o = new GameObject("MOD_W10Bolt");
            var b = o.AddComponent<HermioneBoltFx>();
            b.Init(kind, from, to, travel, core, edge, size);
        }

        private void Init(Kind k, Vector3 a, Vector3 b, float travelTime, Color c1, Color c2, float sz)
        {
            kind = k;
            from = a;
            to = b;
            // The clamp keeps the divisor used in Update positive and bounded: 0.01 becomes 0.05
            // seconds, and 10 becomes 6.
            travel = Mathf.Clamp(travelTime, 0.05f, 6f);
            core = c1;
            edge = c2;
            size = sz;

            ball = new GameObject("ball").transform;
            ball.SetParent(transform, false);
            var solid = Fx.Solid(c1, 3f);
            // Every material made in Init goes into owned so OnDestroy can destroy it; the
            // Fx.SoftLine set on the trail is not added.
            owned.Add(solid);
            if (k == Kind.Slugs)
            {
                for (int i = 0; i < 4; i++)
                    Fx.Part(ball, PrimitiveType.Capsule, Random.insideUnitSphere * sz * 0.4f,
                        new Vector3(sz * 0.35f, sz * 0.6f, sz * 0.35f), Random.insideUnitSphere * 180f, solid);
            }
            else
            {
                Fx.Part(ball, PrimitiveType.Sphere, Vector3.zero, Vector3.one * sz, Vector3.zero, solid);
                var halo = Fx.Tinted(new Color(c2.r, c2.g, c2.b, 0.35f));
                owned.Add(halo);
                Fx.Part(ball, PrimitiveType.Sphere, Vector3.zero, Vector3.one * sz * 1.9f, Vector3.zero, halo);
                if (k == Kind.Seal)
                {
                    // a target ring (two, spinning): pale rings read as "locked in"
                    var lock1 = Fx.Solid(c2, 2f);
                    owned.Add(lock1);
                    for (int ring = 0; ring < 2; ring++)
                    {
                        var r = new GameObject("ring").transform;
                        r.SetParent(ball, false);
                        // Ten cubes at 36-degree steps go once round a circle whose radius is 1.3
                        // times size.
                        for (int s = 0; s < 10; s++)
                            Fx.Part(r, PrimitiveType.Cube, Quaternion.Euler(0f, 0f, s * 36f) * Vector3.up * sz * 1.3f,
                                new Vector3(sz * 0.6f, sz * 0.12f, sz * 0.12f), new Vector3(0f, 0f, s * 36f + 90f), lock1);
                        rings.Add(r);
                    }
                }
            }

            trail = Fx.NewLine(transform, "trail");
            trail.sharedMaterial = Fx.SoftLine;
            bits = Fx.NewParticles(transform, "bits", 160, k == Kind.Slugs ? 1.5f : -0.2f);
            // With both round events hooked, a bolt still in flight is destroyed when a round
            // starts or ends.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            // The null check covers a handler call reaching a component Unity has already
            // destroyed.
            if (this != null) Object.Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            float u = Mathf.Clamp01(t / travel);
            if (!burst)
            {
                // A straight lerp plus a sine lift that is zero at both ends: at u = 0.5, slugs
                // rise 0.6 above the line and other kinds rise 0.1.
                Vector3 p = Vector3.Lerp(from, to, u) + Vector3.up * Mathf.Sin(u * Mathf.PI) * (kind == Kind.Slugs ? 0.6f : 0.1f);
                ball.position = p;
                ball.Rotate(Random.insideUnitSphere * 400f * Time.deltaTime);
                foreach (var r in rings) r.Rotate(0f, 0f, 540f * Time.deltaTime, Space.Self);
                // The trail's tail sits 0.15 of the route behind on the straight line, without the
                // arc, and is held at from while u is under 0.15.
                Vector3 back = Vector3.Lerp(from, to, Mathf.Max(0f, u - 0.15f));
                trail.SetPosition(0, back);
                trail.SetPosition(1, p);
                Fx.SetLine(trail, edge, 0.6f, size * 0.8f);
                if (Random.value < 0.7f)
                    Fx.Emit(bits, p, Random.insideUnitSphere * 0.6f, size * Random.Range(0.25f, 0.5f), 0.4f, Random.value < 0.5f ? core : edge);
                // u reaches 1 only once t passes travel; burst switches later frames to the fade
                // branch, and resetting t restarts timing for that fade.
                if (u >= 1f)
                {
                    burst = true;
                    t = 0f;
                    ball.gameObject.SetActive(false);
                    int n = kind == Kind.Fire ? 40 : 26;
                    for (int i = 0; i < n; i++)
                    {
                        Vector3 dir = Random.onUnitSphere * Random.Range(1.5f, 4.5f);
                        if (kind == Kind.Slugs) dir.y = Mathf.Abs(dir.y);
                        Fx.Emit(bits, to, dir, size * Random.Range(0.35f, 0.9f), Random.Range(0.4f, 0.8f), Random.value < 0.5f ? core : edge);
                    }
                }
            }
            else
            {
                // Because t was reset on arrival, the trail alpha falls from 0.6 to zero at 0.3
                // seconds, while the object itself lives until t passes 1 second.
                Fx.SetLine(trail, edge, 0.6f * (1f - t / 0.3f), size * 0.8f);
                if (t > 1f) Object.Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            foreach (var m in owned)
                if (m != null) Object.Destroy(m);
        }
    }
}
