/*
 * Animates a Cero shot in two phases on a MayuriAnim base. While t is below travel, a short blue
 * segment runs from the start point toward the end point. Afterwards a one-time burst plays the
 * impact sound and sprays ten sparks, while the tail fades and a white ring grows over 0.35 s, its
 * plane fixed from the camera direction at impact.
 */
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Cero bolt: a blue streak from the muzzle to the impact point, then a spray of blue
    /// sparks and a growing white ring facing the camera at the hit.
    /// </summary>
    internal class StarrkCeroShotFx : MayuriAnim
    {
        private Vector3 from;
        private Vector3 to;
        private float travel;
        private FMODUnity.EventReference impact;
        private LineRenderer tail;
        private LineRenderer ring;
        private ParticleSystem sparks;
        private bool burst;
        private Vector3 view;

        public void Init(Vector3 from, Vector3 to, float travel, FMODUnity.EventReference impact)
        {
            this.from = from;
            this.to = to;
            this.travel = travel;
            this.impact = impact;
            tail = Line("tail", 2, null);
            ring = Line("ring", 20, null);
            ring.loop = true;
            sparks = Particles("sparks", 40, 0.2f);
            // The duration covers the flight plus the 0.35 s burst phase timed in Tick.
            Begin(travel + 0.35f);
        }

        protected override bool Tick(float k, float dt)
        {
            if (t < travel)
            {
                float f = t / travel;
                Vector3 head = Vector3.Lerp(from, to, f);
                // The trailing end lags 18% of the path behind the head, clamped at the start. At
                // f = 0.1 the segment spans from the start to the 10% point.
                Vector3 trail = Vector3.Lerp(from, to, Mathf.Max(0f, f - 0.18f));
                tail.SetPosition(0, trail);
                tail.SetPosition(1, head);
                Fx.SetLine(tail, Fx.StarrkBlue, 1f, 0.12f);
                // Keeps the ring at zero during flight.
                Fx.SetLine(ring, Fx.StarrkWhite, 0f, 0f);
                return true;
            }
            if (!burst)
            {
                burst = true;
                Fx.PlaySound(impact, to);
                var cam = Camera.main;
                // The view direction is captured once at impact, so the ring keeps that
                // orientation even if the camera moves.
                view = cam != null ? (to - cam.transform.position).normalized : Vector3.forward;
                for (int i = 0; i < 10; i++)
                    Fx.Emit(sparks, to, Random.onUnitSphere * Random.Range(2f, 5f), Random.Range(0.05f, 0.12f), 0.3f, Fx.StarrkBlue);
            }
            float e = Mathf.Clamp01((t - travel) / 0.35f);
            Fx.SetLine(tail, Fx.StarrkBlue, 1f - e, 0.12f);
            Vector3 rt = Vector3.Cross(view, Vector3.up).normalized;
            // If the view is straight up or down, the cross product vanishes, so a fixed right
            // axis is used instead.
            if (rt.sqrMagnitude < 0.001f) rt = Vector3.right;
            // The ring radius grows from 0.2 to 1.2 as e goes from 0 to 1.
            Ring(ring, to, rt, Vector3.Cross(view, rt).normalized, Mathf.Lerp(0.2f, 1.2f, e));
            Fx.SetLine(ring, Fx.StarrkWhite, 1f - e, 0.08f);
            return true;
        }
    }
}
