using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// Powerful Person: a crackling ring around its creator, following the synced
    /// position of a, with a lightning tether to b while b is found. An optional
    /// lightning arc from the wand on start. Renderer-only - dies when its time
    /// runs out or the round starts or ends.
    internal class LuckChainFx : MonoBehaviour
    {
        /// <summary>
        /// a and b are ids passed to CharmyShared.Center. A b of 0 means there is no tether at all.
        /// </summary>
        private uint a;
        private uint b;
        private float until;
        private Vector3 pa;
        private Vector3 pb;
        private LineRenderer link;
        private LineRenderer linkGlow;
        private LineRenderer ringA;
        private readonly Vector3[] pts = new Vector3[16];
        private float t;

        public void Init(uint a, uint b, float seconds, Vector3 at, Vector3 wand, bool fromWand)
        {
            this.a = a;
            this.b = b;
            until = Time.time + seconds;
            // Both ends start at at, so the ring sits there until a is found.
            pa = at;
            pb = at;
            link = Fx.NewLine(transform, "link");
            link.positionCount = pts.Length;
            linkGlow = Fx.NewLine(transform, "glow");
            linkGlow.sharedMaterial = Fx.SoftLine;
            linkGlow.positionCount = pts.Length;
            ringA = CharmyShared.Ring(transform, "ring", 24);
            if (fromWand) Fx.LuckArc(wand, at, 0.3f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            // If a cannot be found this frame, the ring stays at its last known position.
            if (CharmyShared.Center(a, out Vector3 c)) pa = c;
            bool hasB = b != 0 && CharmyShared.Center(b, out pb);

            // Fades in at the start and out in the last half second.
            float hold = Mathf.Clamp01((until - Time.time) * 2f) * Mathf.Clamp01(t * 5f);
            float flick = Random.value < 0.15f ? 0.35f : 1f;
            if (hasB)
            {
                // The jag is rerolled on about 60% of frames; otherwise the previous shape stays.
                if (Random.value < 0.6f)
                {
                    Fx.Jagged(pts, pa, pb, 0.35f);
                    link.SetPositions(pts);
                    linkGlow.SetPositions(pts);
                }
                Fx.SetLine(link, Fx.LuckCore, hold * flick, 0.05f);
                Fx.SetLine(linkGlow, Fx.LuckGlow, hold * flick * 0.7f, 0.3f);
            }
            else
            {
                link.enabled = false;
                linkGlow.enabled = false;
            }
            CharmyShared.Flat(out Vector3 right, out Vector3 up2);
            int ringN = ringA.positionCount;
            for (int i = 0; i < ringN; i++)
            {
                float ang = i / (float)ringN * Mathf.PI * 2f + t * 3f;
                // Radius 0.8 ±0.08 and height ±0.1 are rerolled per point each frame, which gives
                // the crackle. The orbit turns at 3 rad/s.
                float r = 0.8f + Random.Range(-0.08f, 0.08f); // crackling orbit
                ringA.SetPosition(i, pa + (right * Mathf.Cos(ang) + up2 * Mathf.Sin(ang)) * r
                    + Vector3.up * Random.Range(-0.1f, 0.1f));
            }
            Fx.SetLine(ringA, Fx.LuckEdge, hold * flick, 0.05f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
