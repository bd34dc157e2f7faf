/*
 * Spawns dust and air particles around a moving transform for a short fixed time. Init must run
 * before the first Update, since it stores the target, records its starting position and creates
 * the particle system. Update derives speed from the position change each frame and emits four
 * particles per frame while the target moves fast during the first 1.2 s, then destroys itself at
 * 2.2 s.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Dust and air trailing a leaping player, shed against their motion while they move fast.
    /// </summary>
    internal class LeapTrailFx : MonoBehaviour
    {
        private Transform target;
        private ParticleSystem air;
        private Vector3 last;
        private float t;

        public void Init(Transform target)
        {
            this.target = target;
            last = target.position;
            air = Fx.NewParticles(transform, "air", 300, 0f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t > 2.2f)
            {
                Destroy(gameObject);
                return;
            }
            // Stop feeding the trail after a short while; let the last particles fade out.
            if (target == null || t > 1.2f) return;

            Vector3 now = target.position;
            // The Max guards against a zero frame time.
            Vector3 vel = (now - last) / Mathf.Max(Time.deltaTime, 0.0001f);
            last = now;
            // A squared speed below 4 means under 2 m/s, so nothing is emitted; last is already
            // updated.
            if (vel.sqrMagnitude < 4f) return;

            // Spread and particle size follow the target's vertical scale, never below 0.3.
            float scale = Mathf.Max(0.3f, target.lossyScale.y);
            for (int i = 0; i < 4; i++)
            {
                Vector3 p = now + Vector3.up * UnityEngine.Random.Range(0.2f, 1.7f) * scale
                          + UnityEngine.Random.insideUnitSphere * 0.35f * scale;
                bool dirt = UnityEngine.Random.value < 0.35f;
                Fx.Emit(air, p, -vel * 0.08f + UnityEngine.Random.insideUnitSphere * 0.4f,
                    UnityEngine.Random.Range(0.18f, 0.45f) * scale, UnityEngine.Random.Range(0.25f, 0.45f),
                    dirt ? new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.5f)
                         : new Color(1f, 1f, 1f, 0.35f));
            }
        }
    }
}
