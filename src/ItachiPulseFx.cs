/*
 * Draws an expanding ring: after AddComponent, Init builds a 56-point looping line, and each frame
 * Step widens it with an ease-out and fades it until the object destroys itself after 0.75 s.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace JujutsuWand
{
    // Itachi's Dratavex: a red ring that spreads out across the ground and fades.
    internal class ItachiPulseFx : MonoBehaviour
    {
        const float Life = 0.75f;

        LineRenderer ring;
        Vector3 center;
        float radius, t;

        public void Init(Vector3 at, float radius)
        {
            // Raised 0.08 above the given point.
            center = at + Vector3.up * 0.08f;
            this.radius = radius;
            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = 56;
            Step();
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t >= Life) { Destroy(gameObject); return; }
            Step();
        }

        void Step()
        {
            float a = Mathf.Clamp01(t / Life);
            // Halfway through, a = 0.5 gives e = 0.75.
            float e = 1f - (1f - a) * (1f - a);          // ease-out: fast start, settles
            float r = radius * e;
            // The floor of 0.05 keeps the first frame's circle from collapsing to a point.
            Fx.Circle(ring, center, Vector3.right, Vector3.forward, Mathf.Max(0.05f, r));
            // Width shrinks from 0.5 to 0.05 as alpha falls to zero.
            Fx.SetLine(ring, Fx.ItachiRed, 1f - a, 0.45f * (1f - a) + 0.05f);
        }
    }
}
