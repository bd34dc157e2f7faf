/*
 * Draws a beam from a point 0.8 ahead of and 0.35 below the eye to the end point. It uses two
 * eight-point lines, an outer jittering one and a thinner steady core, plus one burst at the end.
 * Init must run before Tick, because Tick writes into the lines that Init creates. Each Tick
 * resamples the points, pulses and narrows the widths, and scatters sparks along the beam.
 */
using UnityEngine;

namespace JujutsuWand {
    // Generic beam: a jittering colored line with a core line, an impact burst and sparks along it.
    internal class FriezaKitBeamFx : FriezaKitFx {
        private Vector3 from;
        private Vector3 to;
        private float width;
        private Color color;
        private Color coreColor;
        private LineRenderer outer;
        private LineRenderer inner;

        public void Init(Vector3 eye, Vector3 end, float width, Color color, Color coreColor, float seconds) {
            var dir = end - eye;
            // A near-zero aim falls back to world forward, so normalizing the direction always
            // gives a usable offset for the start point.
            if (dir.sqrMagnitude < 0.0001f) dir = Vector3.forward;
            from = eye + dir.normalized * 0.8f - Vector3.up * 0.35f;
            to = end; this.width = width; this.color = color; this.coreColor = coreColor;
            Begin(seconds);
            outer = Line("outer", 8, color, width);
            inner = Line("inner", 8, coreColor, width * 0.4f);
            FriezaKitBurst.At(end, width * 1.5f, color, 40);
        }

        protected override void Tick(float k) {
            for (int i = 0; i < 8; i++) {
                var u = i / 7f;
                var p = Vector3.Lerp(from, to, u);
                var jitter = UnityEngine.Random.insideUnitSphere * 0.05f * width;
                outer.SetPosition(i, p + jitter);
                inner.SetPosition(i, p);
            }
            // The beam stays fully visible until k is 0.6, then fades linearly; at k=0.8 this
            // gives 1-0.2/0.4=0.5.
            var vis = k < 0.6f ? 1f : 1f - (k - 0.6f) / 0.4f;
            var pulse = 1f + 0.1f * Mathf.Sin(t * 50f);
            Fx.SetLine(outer, color, vis, width * pulse * (1f - k * 0.3f));
            Fx.SetLine(inner, coreColor, vis, width * 0.4f * pulse * (1f - k * 0.3f));
            var sp = Sparks(80, 0f);
            if (k < 0.6f) {
                var p = Vector3.Lerp(from, to, UnityEngine.Random.value);
                Fx.Emit(sp, p, UnityEngine.Random.onUnitSphere * 2f, 0.1f, 0.3f, color);
            }
        }
    }
}
