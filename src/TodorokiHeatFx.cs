/*
 * Shows a timed cold-then-fire blast at a point: Init places the effect, draws an icy ring and
 * sparks, and adds a pale mist sphere, then Tick grows and fades the mist until t reaches freeze.
 * At that moment the mist is hidden and a single blast fires with a flash, a fire ring, sparks, a
 * camera shake and the impact sound. Begin is given freeze plus 0.8, so the effect keeps running
 * briefly after the blast.
 */
using UnityEngine;
using FMODUnity;

namespace JujutsuWand
{
    /// <summary>R3: a cold mist swells over the field, then detonates in fire.</summary>
    internal class TodorokiHeatFx : LawKitAnim
    {
        private float radius;
        private float freeze;
        private EventReference impact;
        private bool blasted;
        private Transform mist;
        private Material mistMat;

        public void Init(Vector3 center, float radius, float freeze, EventReference impact)
        {
            this.radius = radius;
            // Freeze is never below 0.2; a freeze of 0 becomes 0.2, giving Begin(1.0).
            this.freeze = Mathf.Max(0.2f, freeze);
            this.impact = impact;
            Begin(this.freeze + 0.8f);
            transform.position = center;

            // Without a line material, Init returns before the mist is made, so mist stays null
            // and Tick skips the growth but still fires the blast and shake.
            if (Fx.LineMaterial == null) return;
            LawKitFx.Ring(center - Vector3.up * 0.8f, Vector3.up, Fx.TodorokiIce, radius, 0.5f, 0.35f);
            LawKitFx.Sparks(center, Fx.TodorokiIce, 50, radius * 0.8f, 0.14f, 0.8f, 0.2f);

            mistMat = Mat(new Color(0.8f, 0.92f, 1.0f, 0.18f));
            mist = Part(PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f,
                        Vector3.zero, mistMat, null).transform;
        }

        protected override void Tick(float k)
        {
            if (mist != null && t < freeze)
            {
                // The mist reaches full size at t = 0.4. Its scale is twice the radius, so radius
                // 3 gives a scale of 6.
                float grow = Mathf.Clamp01(t / 0.4f);
                mist.localScale = Vector3.one * radius * 2f * grow;
                // Alpha drops over the last 0.3 before freeze: with freeze 1.0 it is 0.18 at t 0.7
                // and 0.09 at t 0.85.
                Fx.SetColor(mistMat, new Color(0.8f, 0.92f, 1.0f,
                    0.18f * (1f - Mathf.Clamp01((t - freeze + 0.3f) / 0.3f))));
            }

            // The blasted flag makes the blast happen only once, even though later ticks still see
            // t past freeze.
            if (t >= freeze && !blasted)
            {
                blasted = true;
                if (mist != null) mist.gameObject.SetActive(false);
                LawKit.Boom(transform.position, 5f);
                if (Fx.LineMaterial != null)
                {
                    LawKitFx.Flash(transform.position, new Color(1.0f, 0.6f, 0.25f, 0.7f), radius * 1.2f, 0.45f);
                    LawKitFx.Ring(transform.position - Vector3.up * 0.8f, Vector3.up, Fx.TodorokiFire, radius * 1.2f, 0.6f, 0.5f);
                    LawKitFx.Sparks(transform.position, Fx.TodorokiFire, 60, radius, 0.16f, 0.8f, -0.1f);
                }
                Fx.Shake(transform.position, radius * 3f, 0.6f);
                Fx.PlaySound(impact, transform.position);
            }
        }
    }
}
