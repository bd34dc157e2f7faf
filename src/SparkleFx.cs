/*
 * Plays a one-shot sparkle at a point. Init emits all the motes at once and builds a ring line and
 * a light; Update then grows and fades the ring and dims the light until the object destroys
 * itself at 1.4 s.
 */
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// An animated sparkle at the feet — sparkles spiral up from the ground, a ring of
    /// light spreads out on the floor, and a soft glow fades under your feet.
    /// </summary>
    class SparkleFx : MonoBehaviour
    {
        const float Life = 1.4f;
        LineRenderer ring;
        Color color;
        float size;
        float t;
        Light glow;

        public void Init(Vector3 at, Color color, float size)
        {
            this.color = color;
            this.size = size;
            transform.position = at;
            var motes = Fx.NewParticles(transform, "motes", 160, -0.15f);
            // The mote count grows with size: size 1 gives 55 motes, and size 2 gives 80.
            int count = Mathf.RoundToInt(30f + 25f * size);
            for (int i = 0; i < count; i++)
            {
                float angle = Random.value * Mathf.PI * 2f;
                Vector3 from = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle))
                               * Random.Range(0.2f, 0.6f) * size;
                // This is perpendicular to the radial offset in the ground plane, so the motes
                // swirl around the centre as they rise.
                Vector3 outward = new Vector3(-from.z, 0f, from.x).normalized;
                Fx.Emit(motes, at + from + Vector3.up * Random.Range(0f, 1.6f) * size,
                        outward * Random.Range(0.4f, 1.2f) + Vector3.up * Random.Range(0.5f, 1.6f),
                        Random.Range(0.04f, 0.11f) * Mathf.Sqrt(size),
                        Random.Range(0.6f, 1.2f),
                        Random.value < 0.7f ? color : Color.white);
            }
            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = 40;
            var lightGo = new GameObject("glow");
            lightGo.transform.SetParent(transform, false);
            lightGo.transform.localPosition = Vector3.up * 0.8f * size;
            glow = Fx.AddLight(lightGo, color, 3f + 2f * size);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t >= Life) { Destroy(gameObject); return; }
            // grow reaches 1 at 0.5 s; after that the ring stays at its full radius of 1.4 times
            // size and is fully transparent.
            float grow = Mathf.Clamp01(t / 0.5f);
            Fx.Circle(ring, transform.position + Vector3.up * 0.06f, Vector3.right, Vector3.forward,
                      Mathf.Lerp(0.2f, Life, grow) * size);
            Fx.SetLine(ring, color, 1f - grow, 0.18f * (1f - grow) + 0.02f);
            // Overrides the light's starting intensity from the first frame, falling linearly from
            // 2.5 to zero by 0.8 s.
            if (glow != null) glow.intensity = 2.5f * (1f - Mathf.Clamp01(t / 0.8f));
        }
    }
}
