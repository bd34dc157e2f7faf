/*
 * Keeps a foam circle of radius reach just above the feet and spawns a separate ripple object
 * every 0.8 of t. On roughly one call in five it also drops a foam particle at a random spot
 * inside the circle.
 */
using UnityEngine;

namespace JujutsuWand {
    // Calm water around the pawn's feet with slow ripples.
    internal class GiyuCalmFx : DemonSlayerFollow {
        private float reach;
        private LineRenderer disc;
        private float nextRipple;

        public void Init(YAPYAP.Pawn pawn, float seconds, float reach) {
            this.reach = reach;
            Begin(pawn, seconds, 120, -0.05f);
            disc = DemonSlayerKit.Line(transform, "disc", 56, true, true);
        }

        protected override void Emit(Vector3 feet, float k) {
            // Fades in over the first third of t and out over the last sixth of k; at k=0.9 the
            // fade-out factor is (1-0.9)*6=0.6.
            var a = Mathf.Clamp01((1f - k) * 6f) * Mathf.Clamp01(t * 3f);
            DemonSlayerKit.Circle(disc, feet + Vector3.up * 0.04f, reach, Vector3.right, Vector3.forward, 0f);
            Fx.SetLine(disc, GiyuFx.Foam, 0.55f * a, 0.06f);
            if (t >= nextRipple) {
                nextRipple = t + 0.8f;
                var go = new GameObject("MOD_GiyuRipple");
                go.AddComponent<GiyuRippleFx>().Init(feet + Vector3.up * 0.04f, reach, 1.6f, GiyuFx.Water);
            }
            if (Random.value < 0.2f) {
                var r = Random.insideUnitCircle * reach;
                Fx.Emit(ps, feet + new Vector3(r.x, 0.06f, r.y), Vector3.up * 0.05f, 0.05f, 1f, GiyuFx.Foam);
            }
        }
    }
}
