/*
 * Plays a 0.6 s shockwave on the ground. Init snaps the object just above the ground, creates two
 * line rings and throws 40 dust particles outward. Update grows and fades both rings, then
 * destroys the object, and a round start or end kills it early.
 */
using UnityEngine;

namespace JujutsuWand
{
    // Charmy Pavlov — Cotton Stomp: a fast cotton shockwave crashing out over the ground.
    internal class CharmyStompFx : MonoBehaviour
    {
        private const float Life = 0.6f;
        private float radius, t;
        private LineRenderer ring, inner;
        private ParticleSystem dust;

        public void Init(Vector3 at, float radius)
        {
            this.radius = radius;
            // Probes from 0.4 above the cast point and lifts the rings 0.05 off the surface.
            transform.position = Combat.GroundBelow(at + Vector3.up * 0.4f) + Vector3.up * 0.05f;
            ring = CharmyShared.Ring(transform, "ring", 48); inner = CharmyShared.Ring(transform, "inner", 40);
            ring.sharedMaterial = Fx.SoftLine;
            dust = Fx.NewParticles(transform, "dust", 200, 0.4f);
            for (int i = 0; i < 40; i++)
            {
                float a = Random.value * Mathf.PI * 2f;
                Vector3 d = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Fx.Emit(dust, transform.position + d * Random.Range(0.3f, 1f), d * Random.Range(3f, 7f) + Vector3.up * Random.Range(0.5f, 2f), Random.Range(0.2f, 0.5f), 0.8f, Random.value < 0.3f ? Fx.CharmyPink : Fx.DustColor);
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null) Object.Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life) { Object.Destroy(gameObject); return; }
            float f = t / Life;
            CharmyShared.Flat(out Vector3 u, out Vector3 n);
            // Radius follows the square root of progress, fast at first and then slowing: at t =
            // 0.15 (f = 0.25) the outer ring is already at half radius.
            CharmyShared.SetRing(ring, transform.position, u, n, radius * Mathf.Sqrt(f), 0f);
            // Life doubles as a size ratio here, so the inner ring stays at 0.6 of the outer.
            CharmyShared.SetRing(inner, transform.position, u, n, radius * Life * Mathf.Sqrt(f), 0f);
            Fx.SetLine(ring, Fx.CharmyCotton, 1f - f, 0.5f);
            Fx.SetLine(inner, Fx.CharmyPink, (1f - f) * 0.7f, 0.15f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
        }
    }
}
