using UnityEngine;

namespace JujutsuWand
{
    // A flash of colour on someone: a ring that puffs out and fades plus a sparkle puff, in one
    // of the powers' own colours.
    internal class EeveeFlashFx : VenusaurTimedFx
    {
        private Vector3 at;
        private Color color;
        private LineRenderer ring;
        private ParticleSystem bits;

        public void Init(Vector3 at, Color color)
        {
            this.at = at;
            this.color = color;
            life = 0.6f;
            ring = Line("ring", 33);
            bits = Fx.NewParticles(transform, "bits", 60, 0f);
            // All 30 sparkles leave at once here; Tick only draws the ring.
            for (int i = 0; i < 30; i++)
                Fx.Emit(bits, at, Random.onUnitSphere * 4f, Random.Range(0.06f, 0.12f), 0.5f, color);
        }

        protected override void Tick(float k)
        {
            Camera cam = Camera.main;
            // Camera axes keep the ring facing the viewer; world axes stand in without a camera.
            Vector3 right = cam != null ? cam.transform.right : Vector3.right;
            Vector3 up = cam != null ? cam.transform.up : Vector3.up;
            // Radius is 0.3 + 1.4k, e.g. 1.0 at k = 0.5.
            Ring(ring, at, right, up, 0.3f + k * 1.4f, 0f, 0f);
            Fx.SetLine(ring, color, 1f - k, 0.08f);
        }
    }
}
