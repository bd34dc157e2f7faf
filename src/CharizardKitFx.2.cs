/*
 * Two short-lived visual effects: a burst that sprays particles from a point while a ring expands
 * and a light fades, and a ground ring that widens over a set time. Each is configured by Init
 * after being added, redraws its ring each frame in Update from the elapsed time t, and destroys
 * its own GameObject when its time runs out or a round starts or ends. OnDestroy removes those
 * round handlers.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class CharizardBurstFx : MonoBehaviour
    {
        private ParticleSystem ps;
        private LineRenderer ring;
        private Color glow;
        private float radius;
        private float t;

        public void Init(Vector3 at, float radius, Color core, Color glow, int count)
        {
            transform.position = at;
            // The 0.3 floor keeps the ring, particle speed and particle size from collapsing.
            this.radius = Mathf.Max(0.3f, radius);
            this.glow = glow;
            // Capacity is twice the count, clamped to 20..400, so a count of 5 gets 20 and a count
            // of 300 gets 400.
            ps = Fx.NewParticles(transform, "burst", Mathf.Clamp(count * 2, 20, 400), 0.2f);
            for (int i = 0; i < count; i++)
            {
                Vector3 n = UnityEngine.Random.onUnitSphere;
                // Speed scales with radius, so radius 2 gives 1.8 to 5.4, while size grows only
                // with its square root.
                Fx.Emit(ps, at + n * 0.2f, n * UnityEngine.Random.Range(1.5f, 4.5f) * this.radius * 0.6f,
                    UnityEngine.Random.Range(0.15f, 0.45f) * Mathf.Sqrt(this.radius),
                    UnityEngine.Random.Range(0.35f, 0.8f), Color.Lerp(core, glow, UnityEngine.Random.value));
            }
            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = 36;
            CharizardKitFx.AddLight(gameObject, glow, this.radius * 3f, 2.5f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
            Destroy(gameObject, 1.4f);
        }

        private void Kill()
        {
            // Unity's overloaded equality reports a destroyed component as null, so a late event
            // does nothing.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The ring reaches full radius at 0.45 s. At t = 0.225, f = 0.5, so alpha is 0.5 and
            // width is 0.095.
            float f = Mathf.Clamp01(t / 0.45f);
            if (ring != null)
            {
                CharizardKitFx.Circle(ring, transform.position, radius * f, Vector3.right, Vector3.forward, 0.04f, t * 9f);
                Fx.SetLine(ring, glow, 1f - f, 0.15f * (1f - f) + 0.02f);
            }
            Light light = GetComponent<Light>();
            // The light fades linearly to zero at 0.6 s, and Max keeps it from going negative.
            if (light != null) light.intensity = Mathf.Max(0f, 2.5f * (1f - t / 0.6f));
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    internal class CharizardRingFx : MonoBehaviour
    {
        private LineRenderer ring;
        private Color color;
        private float radius;
        private float time;
        private float width;
        private float t;

        public void Init(Vector3 at, float radius, float time, Color color, float width)
        {
            transform.position = at + Vector3.up * 0.08f;
            this.radius = radius;
            this.time = Mathf.Max(0.1f, time);
            this.color = color;
            this.width = width;
            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = 48;
            ring.alignment = LineAlignment.TransformZ;
            // With TransformZ alignment, this tilt lays the ring flat on the ground.
            ring.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / time);
            if (k >= 1f) { Destroy(gameObject); return; }
            // The square root makes the ring grow quickly at first: at k = 0.25 it is halfway from
            // 0.2 to the radius. Alpha 1 − k² is still 0.75 at k = 0.5.
            CharizardKitFx.Circle(ring, transform.position, Mathf.Lerp(0.2f, radius, Mathf.Sqrt(k)),
                Vector3.right, Vector3.forward, 0.02f, t * 4f);
            Fx.SetLine(ring, color, 1f - k * k, width);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
