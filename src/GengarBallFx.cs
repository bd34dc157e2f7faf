/*
 * Two client-side Gengar effects, each ending itself by timer and removed early by
 * RoundEvents.Started or Ended. GengarBallFx moves a pulsing, spinning orb from start to end over
 * travel seconds, shedding violet and dark wisps. On arrival it removes the orb, turns off its
 * light, stops emission, plays the impact sound and bursts at the end point. GengarRingsFx sends
 * five staggered rings along the line from a start point to a moving target for 1.3 s.
 */
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    internal class GengarBallFx : MonoBehaviour
    {
        private Vector3 from, to;
        private float travel;
        private FMODUnity.EventReference impact;
        private Transform orb;
        private ParticleSystem wisps;
        private Light glow;
        private float t;
        private bool done;

        public void Init(Vector3 from, Vector3 to, float travel, FMODUnity.EventReference impact)
        {
            this.from = from;
            this.to = to;
            // Kept at least 0.05 so that t / travel below never divides by zero.
            this.travel = Mathf.Max(0.05f, travel);
            this.impact = impact;
            transform.position = from;
            orb = new GameObject("orb").transform;
            orb.SetParent(transform, false);
            // Both orb shells get runtime tinted materials, which are passed to OwnedMaterials.Own
            // together with this component.
            Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.45f, Vector3.zero, OwnedMaterials.Own(this, Fx.Tinted(Fx.GengarDark)));
            Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.7f, Vector3.zero, OwnedMaterials.Own(this, Fx.Tinted(new Color(0.45f, 0.1f, 0.7f, 0.35f))));
            wisps = Fx.NewParticles(transform, "wisps", 300, -0.1f);
            glow = CharizardKitFx.AddLight(gameObject, Fx.GengarViolet, 4f, 2f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            // After impact the object stays until travel+1.2 s so wisps already emitted can
            // finish, then removes itself.
            if (done)
            {
                if (t > travel + 1.2f) Destroy(gameObject);
                return;
            }
            float k = Mathf.Clamp01(t / travel);
            Vector3 p = Vector3.Lerp(from, to, k);
            transform.position = p;
            if (orb != null)
            {
                orb.Rotate(90f * Time.deltaTime, 200f * Time.deltaTime, 0f);
                // The scale pulses by ±12% while the orb spins around two axes.
                orb.localScale = Vector3.one * (1f + 0.12f * Mathf.Sin(t * 18f));
            }
            for (int i = 0; i < 4; i++)
            {
                Vector3 dir = Random.onUnitSphere;
                // Four wisps per frame start 0.3 out from the orb, drifting outward and 0.8
                // backward along the path, which leaves a trail behind it.
                Fx.Emit(wisps, p + dir * 0.3f, dir * 0.5f - (to - from).normalized * 0.8f,
                    Random.Range(0.08f, 0.2f), Random.Range(0.3f, 0.6f), Random.value < 0.6f ? Fx.GengarViolet : Fx.GengarDark);
            }
            // The done flag runs the impact steps a single time.
            if (k >= 1f)
            {
                done = true;
                if (orb != null) Destroy(orb.gameObject);
                if (glow != null) glow.enabled = false;
                wisps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                Fx.PlaySound(impact, to);
                CharizardKitFx.Burst(to, 1.4f, Fx.GengarPink, Fx.GengarDark, 50);
            }
        }
        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    internal class GengarRingsFx : MonoBehaviour
    {
        private Vector3 from;
        private Transform target;
        private LineRenderer[] rings;
        private float t;

        public void Init(Vector3 from, Transform target)
        {
            this.from = from;
            this.target = target;
            rings = new LineRenderer[5];
            for (int i = 0; i < rings.Length; i++)
            {
                rings[i] = Fx.NewLine(transform, "ring" + i);
                rings[i].sharedMaterial = Fx.SoftLine;
                rings[i].loop = true;
                rings[i].positionCount = 24;
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            // Ends after 1.3 s, or as soon as the target transform is gone.
            if (t > 1.3f || target == null)
            {
                Destroy(gameObject);
                return;
            }
            // Aims 1.2 units above the target's origin. The value is recomputed each frame, so the
            // rings track a moving target.
            Vector3 to = target.position + Vector3.up * 1.2f;
            Vector3 fwd = (to - from);
            if (fwd.sqrMagnitude < 0.0001f) fwd = Vector3.forward;
            // right and up form the plane each ring is drawn in, perpendicular to the path. The
            // fallbacks cover a zero or vertical path.
            Vector3 right = Vector3.Cross(fwd.normalized, Vector3.up).normalized;
            if (right.sqrMagnitude < 0.0001f) right = Vector3.right;
            Vector3 up = Vector3.Cross(fwd.normalized, right).normalized;
            for (int i = 0; i < rings.Length; i++)
            {
                // Ring i starts 0.12·i s late and takes 0.7 s to reach the target. Ring 4 starts
                // at 0.48 s and arrives at 1.18 s.
                float k = Mathf.Clamp01((t - i * 0.12f) / 0.7f);
                // Rings that have not started yet are drawn with zero alpha and zero width.
                if (k <= 0f) { Fx.SetLine(rings[i], Fx.GengarViolet, 0f, 0f); continue; }
                Vector3 mid = Vector3.Lerp(from, to, k);
                CharizardKitFx.Circle(rings[i], mid, Mathf.Lerp(0.1f, 0.6f, k), right, up, 0.05f, t * 10f + i);
                // Even rings are violet and odd rings are pink. The radius widens from 0.1 to 0.6
                // along the way. After arriving, each ring fades to zero over a third of a second.
                Fx.SetLine(rings[i], i % 2 == 0 ? Fx.GengarViolet : Fx.GengarPink, k < 1f ? 0.9f : Mathf.Clamp01(1f - (t - i * 0.12f - 0.7f) * 3f), 0.05f);
            }
        }
        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
