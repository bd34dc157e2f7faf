/*
 * Trails smoke and optional streaks behind a moving pawn until the run ends or the pawn is gone or
 * dead. Tick derives velocity from the frame-to-frame change in position. It emits smoke at about
 * seventy puffs per second, drifting against the motion. When streaks is set and speed exceeds 2,
 * it adds two stretched line particles per frame.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>sprint and gale: a dark smoke trace behind the dash, with drifting light lines.</summary>
    internal class AstaTrailFx : MayuriAnim
    {
        private Pawn pawn;
        private bool streaks;
        private ParticleSystem smoke;
        private ParticleSystem lines;
        private Vector3 last;

        public void Init(Pawn pawn, float seconds, bool streaks)
        {
            this.pawn = pawn;
            this.streaks = streaks;

            smoke = Particles("smoke", 300, -0.05f);
            lines = Particles("lines", 200, 0f);

            // the "lines" are particles stretched along their own motion
            var r = lines.GetComponent<ParticleSystemRenderer>();
            if (r != null)
            {
                r.renderMode = ParticleSystemRenderMode.Stretch;
                // Stretch mode sizes each line particle by its speed, scaled by 0.1.
                r.velocityScale = 0.1f;
                r.lengthScale = 1f;
                r.sharedMaterial = Fx.SoftLine;
            }

            // Seeding last with the current position keeps the first velocity from being measured
            // from an unrelated point.
            last = pawn.transform.position;
            Begin(seconds);
        }

        protected override bool Tick(float k, float dt)
        {
            if (pawn == null || pawn.IsDead) return false;

            Vector3 at = pawn.transform.position;
            // Flooring dt at 0.0001 avoids dividing by zero on a zero-length frame.
            Vector3 vel = (at - last) / Mathf.Max(dt, 0.0001f);
            // A speed above 50 (sqrMagnitude 2500) is treated as zero, so neither smoke drift nor
            // streaks follow it.
            last = at;

            // a teleport isn't a trail worth leaving
            if (vel.sqrMagnitude > 2500f) vel = Vector3.zero;

            // About 70 puffs a second: a 0.016 frame gives ceil(1.12) = 2.
            int count = Mathf.CeilToInt(dt * 70f);
            for (int i = 0; i < count; i++)
            {
                Vector3 p = at + new Vector3(Random.Range(-0.3f, 0.3f), Random.Range(0.2f, 1.7f), Random.Range(-0.3f, 0.3f));
                Fx.Emit(smoke, p, -vel * 0.1f + Vector3.up * 0.3f, Random.Range(0.25f, 0.5f), 0.6f, Fx.AstaSmoke);
            }

            // sqrMagnitude 4 means streaks appear only above 2 units per second.
            if (streaks && vel.sqrMagnitude > 4f)
            {
                for (int i = 0; i < 2; i++)
                {
                    Vector3 p = at + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(0.2f, 1.8f), Random.Range(-0.5f, 0.5f));
                    Fx.Emit(lines, p, -vel * 0.6f, Random.Range(0.06f, 0.12f), 0.25f, Fx.AstaInk);
                }
            }

            return true;
        }
    }
}
