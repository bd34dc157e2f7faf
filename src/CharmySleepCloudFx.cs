/*
 * Draws a short-lived sleep cloud over a disc. Init emits 70 puffs that drift down from 1.5–3.2
 * above the ground, creates a ring line and subscribes Kill to round events. For 2.6 seconds
 * Update widens and fades the ring and sometimes adds a rising puff near the ground, then the
 * object destroys itself.
 */
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Chill Zone's cloud: puffs filling the air above the ground inside the radius.
    /// </summary>
    internal class CharmySleepCloudFx : MonoBehaviour
    {
        /// <summary>
        /// Life is also the upper bound of the first puffs' lifetimes.
        /// </summary>
        private const float Life = 2.6f;
        private float radius;
        private float t;
        private ParticleSystem puffs;
        private LineRenderer ring;

        public void Init(Vector3 at, float radius)
        {
            this.radius = radius;
            transform.position = at;
            puffs = Fx.NewParticles(transform, "puffs", 400, 0.02f);
            ring = CharmyShared.Ring(transform, "ring", 40);
            ring.sharedMaterial = Fx.SoftLine;
            for (int i = 0; i < 70; i++)
            {
                Vector2 p = Random.insideUnitCircle * radius;
                Vector3 hang = at + new Vector3(p.x, Random.Range(1.5f, 3.2f), p.y);
                Fx.Emit(puffs, hang, new Vector3(Random.Range(-0.2f, 0.2f), -Random.Range(0.4f, 0.9f), Random.Range(-0.2f, 0.2f)),
                    Random.Range(0.35f, 0.8f), Random.Range(1.8f, Life),
                    Random.value < 0.2f ? Fx.CharmyPink : Fx.CharmyCotton);
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null) { Object.Destroy(gameObject); }
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life) { Object.Destroy(gameObject); return; }
            float life = t / Life;
            Vector3 right, fwd;
            CharmyShared.Flat(out right, out fwd);
            CharmyShared.SetRing(ring, transform.position + Vector3.up * 0.06f, right, fwd,
                radius * Mathf.Lerp(0.6f, 1f, Mathf.Sqrt(life)), t * 0.4f);
            // Alpha is 0 at both ends and peaks at 0.8 at 1.3 seconds.
            Fx.SetLine(ring, Fx.CharmyCotton, Mathf.Sin(life * Mathf.PI) * 0.8f, 0.25f);
            // About half of the frames add a ground puff, so the rate follows the frame rate.
            if (puffs != null && Random.value < 0.5f)
            {
                Vector2 p = Random.insideUnitCircle * radius;
                Fx.Emit(puffs, transform.position + new Vector3(p.x, 0.2f, p.y), Vector3.up * 0.2f,
                    Random.Range(0.3f, 0.6f), 1.2f, Fx.CharmyCotton);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
