using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Gunk Shot as the clients see it: a sludge ball flying from the wand to the burst point over
    /// the flight time, dripping on the way, then a splash over the blast radius with the impact
    /// sound.
    /// </summary>
    internal class GunkFx : MonoBehaviour
    {
        private Vector3 from, to;
        private float travel, radius, t;
        private SpellData sounds;
        private Transform ball;
        private ParticleSystem drips;
        private bool burst;

        public void Init(Spell spell, Vector3 from, Vector3 to, float travel, float radius, SpellData sounds)
        {
            this.from = from; this.to = to; this.travel = travel; this.radius = radius; this.sounds = sounds;
            transform.position = from;
            drips = Fx.NewParticles(transform, "gunk", 300, 1f);
            ball = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.35f, Vector3.zero,
                Fx.Solid(Fx.GunkPurple, 0.4f)).transform;
            if (sounds != null) Fx.PlaySound(sounds.startEvent, from);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (!burst)
            {
                float k = Mathf.Clamp01(t / travel);
                // A low arc: 0.6 above the straight line at the midpoint.
                Vector3 p = Vector3.Lerp(from, to, k) + Vector3.up * (0.6f * 4f * k * (1f - k));
                ball.position = p;
                Fx.Emit(drips, p, Random.insideUnitSphere * 0.4f, Random.Range(0.05f, 0.1f), 0.5f,
                    Random.value < 0.6f ? Fx.GunkPurple : Fx.GunkDark);
                if (k < 1f) return;
                burst = true;
                ball.gameObject.SetActive(false);
                for (int i = 0; i < 60; i++)
                    Fx.Emit(drips, to, Random.onUnitSphere * Random.Range(1f, 3f) * radius, Random.Range(0.08f, 0.2f),
                        Random.Range(0.4f, 0.9f), Random.value < 0.5f ? Fx.GunkPurple : Fx.GunkLight);
                Fx.PlaySound(sounds != null ? sounds.impactEvent : default, to);
                Fx.Shake(to, Mathf.Max(6f, radius * 3f), 0.3f);
            }
            // The splash drops settle within a second.
            else if (t > travel + 1.2f) Destroy(gameObject);
        }
    }
}
