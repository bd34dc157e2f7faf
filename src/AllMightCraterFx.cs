using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>detroit smash: the landing - a shockwave, snow and dust thrown out, and the ground left dark where the blow fell.</summary>
    internal class AllMightCraterFx : HeroAnim
    {
        private Vector3 at;
        private float radius;
        private Material dark;
        private Transform pit;

        public void Init(Vector3 at, float radius)
        {
            this.at = at;
            this.radius = radius;

            // a dark disc laid on the ground
            dark = Mat(new Color(0.12f, 0.10f, 0.09f, 0.75f));
            // The disc sits 0.02 above the impact point, just off the ground surface.
            pit = HeroDraw.Piece(transform, PrimitiveType.Cylinder, at + Vector3.up * 0.02f, new Vector3(radius * 0.7f, 0.01f, radius * 0.7f), Vector3.zero, dark);

            // The wide wind ring reaches 1.4 × radius. The gold ring sits higher and spans just
            // the radius.
            HeroDraw.Ring(at + Vector3.up * 0.1f, Vector3.up, 0.5f, radius * 1.4f, Fx.MightWind, 0.35f, 0.6f);
            HeroDraw.Ring(at + Vector3.up * 0.4f, Vector3.up, 0.3f, radius, Fx.MightGold, 0.2f, 0.5f);

            HeroDraw.Burst(at + Vector3.up * 0.4f, new Color(0.55f, 0.50f, 0.45f, 0.9f), 50, radius * 0.9f, 0.18f, 1f, 4f, Fx.MightGold);
            HeroDraw.Shape(PrimitiveType.Sphere, at + Vector3.up * 0.5f, Quaternion.identity, Vector3.one, Vector3.one * radius * 1.6f, new Color(1f, 0.9f, 0.6f, 0.5f), 0.35f, 0.1f);

            Begin(3f);
        }

        protected override void Tick(float k)
        {
            // the dark patch on the ground outlives the smoke - it's what shows where the blow landed
            if (dark != null) Fx.SetColor(dark, new Color(0.12f, 0.1f, 0.09f, 0.75f * (1f - k * k)));
        }
    }
}
