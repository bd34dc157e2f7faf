using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>detroit smash: a gold air trail that hangs in the air behind the jump, fading a beat after landing.</summary>
    internal class AllMightLeapFx : HeroAnim
    {
        private const int Keep = 20;

        private Pawn pawn;
        private LineRenderer trail;
        private readonly List<Vector3> pts = new List<Vector3>();

        public void Init(Pawn pawn, float air)
        {
            this.pawn = pawn;
            trail = Line("trail", 2, true);
            // The extra 0.4 s is the dispel phase, when points are only removed.
            Begin(air + 0.4f);
        }

        protected override void Tick(float k)
        {
            if (pawn == null)
            {
                Destroy(gameObject);
                return;
            }

            // grows while the jump lasts; once the air runs out, the oldest points drop off and it dispels
            if (t < life - 0.4f)
                pts.Add(pawn.transform.position + Vector3.up * 1f);
            else if (pts.Count > 0)
                pts.RemoveAt(0);

            // One point is added per frame, so the trail covers at most the last 20 frames of the
            // jump.
            if (pts.Count > Keep) pts.RemoveAt(0);

            // A line needs two points, so a shorter trail is drawn invisible rather than as a
            // stub. This is also how the trail ends once the dispel has emptied it.
            if (pts.Count < 2)
            {
                Fx.SetLine(trail, Fx.MightGold, 0f, 0.1f);
                return;
            }

            trail.positionCount = pts.Count;
            trail.SetPositions(pts.ToArray());
            Fx.SetLine(trail, Fx.MightGold, 0.7f, 0.5f);
        }
    }
}
