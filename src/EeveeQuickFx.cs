/*
 * Draws a dash from a start point: a two-point streak from the start to the caster at head height,
 * cream particles blown backward for as long as the travel lasts and, if the dash struck, a single
 * burst at the end point. Init fixes the route and the travel time, and Tick reads them every
 * frame.
 */
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    // A dash: a fading white streak from the start to the caster and cream sparkles streaming
    // behind him while he travels. On a hit the target's spot bursts in white and star colour.
    internal class EeveeQuickFx : VenusaurTimedFx
    {
        private Pawn pawn;
        private Vector3 from;
        private Vector3 to;
        private float travel;
        private bool struck;
        private ParticleSystem lines;
        private LineRenderer streak;
        private bool hitShown;

        public void Init(Pawn pawn, Vector3 from, Vector3 to, float travel, bool struck)
        {
            this.pawn = pawn;
            this.from = from;
            this.to = to;
            // Travel is held to 0.05-3 s, and the effect lingers 0.45 s after it.
            this.travel = Mathf.Clamp(travel, 0.05f, 3f);
            this.struck = struck;
            life = this.travel + 0.45f;
            lines = Fx.NewParticles(transform, "lines", 200, 0f);
            streak = Line("streak", 2);
        }

        protected override void Tick(float k)
        {
            // Without a caster, the head is interpolated along the route by elapsed time over
            // travel time.
            Vector3 h = (pawn != null ? pawn.transform.position : Vector3.Lerp(from, to, Mathf.Clamp01(t / travel))) + Vector3.up;
            Vector3 dir = to - from;
            // A zero-length route falls back to forward, so the particles still get a direction.
            Vector3 fd = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
            streak.SetPosition(0, from + Vector3.up);
            streak.SetPosition(1, h);
            Fx.SetLine(streak, Color.white, (1f - k) * 0.6f, 0.35f);
            if (t < travel)
            {
                for (int i = 0; i < 3; i++)
                    Fx.Emit(lines, h + Random.insideUnitSphere * 0.7f, -fd * 14f, Random.Range(0.04f, 0.07f), 0.15f, Fx.EeveeCream);
            }
            // hitShown makes the burst fire once, on the first tick at or past the travel time.
            if (struck && !hitShown && t >= travel)
            {
                hitShown = true;
                for (int i = 0; i < 24; i++)
                    Fx.Emit(lines, to + Vector3.up, Random.onUnitSphere * 5f, Random.Range(0.08f, 0.16f), 0.3f, i % 2 == 0 ? Color.white : Fx.EeveeStar);
            }
        }
    }
}
