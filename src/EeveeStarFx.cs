/*
 * Animates one star that waits out a delay, then flies along an arc from a start point to an NPC's
 * centre, drawn each tick in the camera's plane by EeveeStarShape.Draw. On landing it bursts, then
 * grows as it fades. The target is resolved once from its id in Init. Tick follows the target's
 * centre while it lives and otherwise aims at the last position seen. Init sets the flight time
 * and lifetime from distance and speed, so it must run before any tick.
 */
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    // A shooting star drawn flat to the viewer. It flies on a bent path toward the target's
    // centre at the given speed, with a sparkle trail behind it, then bursts into glints at the hit.
    internal class EeveeStarFx : VenusaurTimedFx
    {
        private Vector3 from;
        private NpcBehaviour npc;
        private Vector3 lastTarget;
        private float speed;
        private float delay;
        private float flight;
        private Vector3 bend;
        private LineRenderer star;
        private LineRenderer trail;
        private ParticleSystem glints;
        private bool burst;

        public void Init(Vector3 from, uint npcId, float speed, float delay, int i)
        {
            this.from = from;
            npc = NpcOf(npcId);
            lastTarget = npc != null ? npc.CenterPosition : from;
            this.speed = Mathf.Clamp(speed, 2f, 80f);
            this.delay = delay;
            // For example, 10 units at speed 20 gives 0.5 s; the result is held to 0.1-4 s.
            flight = Mathf.Clamp(Vector3.Distance(from, lastTarget) / this.speed, 0.1f, 4f);
            life = delay + flight + 0.5f;
            // Each index turns the 1.2-unit bend by 72° about z, so indices 0 to 4 give five
            // distinct directions round the circle.
            bend = Quaternion.Euler(0f, 0f, i * 72f) * Vector3.up * 1.2f;
            star = Line("star", 11);
            star.loop = true;
            trail = Line("trail", 12);
            glints = Fx.NewParticles(transform, "glints", 60, 0f);
        }

        protected override void Tick(float k)
        {
            if (npc != null && !npc.IsKilled)
                lastTarget = npc.CenterPosition;
            // f is flight progress: negative during the delay, 0 to 1 in flight and above 1 after
            // landing.
            float f = (t - delay) / flight;
            if (f < 0f)
            {
                // During the delay both lines are hidden by zero alpha and zero width.
                Fx.SetLine(star, Fx.EeveeStar, 0f, 0f);
                Fx.SetLine(trail, Fx.EeveeStar, 0f, 0f);
                return;
            }
            Camera cam = Camera.main;
            Vector3 facing = cam != null ? cam.transform.forward : Vector3.forward;
            Vector3 right = Vector3.Cross(facing, Vector3.up).normalized;
            if (right.sqrMagnitude < 0.0001f)
                right = Vector3.right;
            Vector3 up = Vector3.Cross(right, facing).normalized;
            if (f < 1f)
            {
                Vector3 rot = (cam != null ? cam.transform.rotation : Quaternion.identity) * bend;
                for (int i = 0; i < trail.positionCount; i++)
                {
                    // Each trail point lags the one ahead by 0.03 of progress, so the 12 points
                    // span 0.33 behind the head, clamped at the start.
                    float lf = Mathf.Max(0f, f - (trail.positionCount - 1 - i) * 0.03f);
                    trail.SetPosition(i, Vector3.Lerp(from, lastTarget, lf) + rot * Mathf.Sin(lf * Mathf.PI));
                }
                Vector3 head = Vector3.Lerp(from, lastTarget, f) + rot * Mathf.Sin(f * Mathf.PI);
                EeveeStarShape.Draw(star, head, right, up, 0.22f, t * 14f);
                Fx.SetLine(star, Fx.EeveeStar, 1f, 0.05f);
                Fx.SetLine(trail, Fx.EeveeStarEdge, 0.5f, 0.06f);
                return;
            }
            if (!burst)
            {
                burst = true;
                for (int i = 0; i < 14; i++)
                    Fx.Emit(glints, lastTarget, Random.onUnitSphere * 3f, Random.Range(0.06f, 0.12f), 0.4f, Fx.EeveeStar);
            }
            // u falls from 1 to 0 over the 0.3 s after landing, fading the star while its size
            // grows from 0.22 to 0.72.
            float u = 1f - Mathf.Clamp01((t - delay - flight) / 0.3f);
            EeveeStarShape.Draw(star, lastTarget, right, up, 0.22f + (1f - u) * 0.5f, t * 14f);
            Fx.SetLine(star, Fx.EeveeStar, u, 0.05f);
            Fx.SetLine(trail, Fx.EeveeStar, 0f, 0f);
        }
    }
}
