/*
 * Draws one flat ring 0.1 above the point over a 1.2 run. Its radius is 0.5 + 9k and its alpha 0.6
 * × (1 − k), so at k = 0.5 the radius is 5 and the alpha 0.3.
 */
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>the shockwave: one ring spreading out and fading.</summary>
    internal class AstaPulseFx : MayuriAnim
    {
        private LineRenderer ring;
        private Vector3 at;

        public void Init(Vector3 at)
        {
            this.at = at + Vector3.up * 0.1f;
            ring = Line("ring", 48, null);
            Begin(1.2f);
        }

        protected override bool Tick(float k, float dt)
        {
            Ring(ring, at, Vector3.right, Vector3.forward, 0.5f + k * 9f);
            Fx.SetLine(ring, Fx.AstaEdge, (1f - k) * 0.6f, 0.06f);
            return true;
        }
    }
}
