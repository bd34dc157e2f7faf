/*
 * Emits one ring of dust particles at a landing point, all at once in Init. Update then only
 * counts time and destroys the object after the given life plus a margin.
 */
namespace JujutsuWand
{
    using FMODUnity;
    using UnityEngine;

    // Snorlax landing: a ring of dust bursting outward from the drop spot.
    internal class SnorlaxDustFx : MonoBehaviour
    {
        private ParticleSystem ps;
        private float life;
        private float t;

        public void Init(Vector3 at, float radius, int count, float life)
        {
            // The object outlives the given life by 1.2, and no particle lifetime exceeds that
            // life.
            this.life = life + 1.2f;
            this.transform.position = at;
            // There is room for count particles plus 8.
            this.ps = Fx.NewParticles(this.transform, "dust", count + 8, -0.05f);
            for (int i = 0; i < count; i++)
            {
                float ang = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                Vector3 dir = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                Vector3 spot = at + dir * UnityEngine.Random.Range(0.1f, 0.5f) + Vector3.up * 0.15f;
                // Outward speed scales with radius, while upward speed does not.
                Vector3 vel = dir * UnityEngine.Random.Range(0.8f, 1.6f) * radius + Vector3.up * UnityEngine.Random.Range(0.3f, 1.4f);
                Color c = Color.Lerp(Fx.SnorlaxDust, Color.white, UnityEngine.Random.Range(0f, 0.25f));
                c.a = 0.55f;
                // The size factor is radius / 3, clamped to 0.6 to 1.6. For example, a radius of 6
                // gives 2, which is capped to 1.6.
                Fx.Emit(this.ps, spot, vel, UnityEngine.Random.Range(0.35f, 0.8f) * Mathf.Clamp(radius / 3f, 0.6f, 1.6f),
                    UnityEngine.Random.Range(0.6f, life), c);
            }
        }

        private void Update()
        {
            this.t += Time.deltaTime;
            if (this.t >= this.life)
            {
                Destroy(this.gameObject);
            }
        }
    }
}
