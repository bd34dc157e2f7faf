/*
 * Runs two phases on one timer. During windup it follows a point 2.3 above and 0.3 ahead of the
 * caster, swelling a gold orb and pulling sparks inward. After windup it locks its position once
 * and bursts at the target. For the last 0.45 it draws a straight beam with a white core while the
 * orb shrinks and everything fades.
 */
using UnityEngine;

namespace JujutsuWand {
    // A gold ball forms over Gohan's head and fires a straight beam.
    internal class GohanMasenkoFx : FriezaKitFx {
        private YAPYAP.Pawn caster;
        private Vector3 target;
        private float windup;
        private float radius;
        private Transform orb;
        private Material orbMat;
        private LineRenderer beam;
        private LineRenderer core;
        private Vector3 fireFrom;
        private bool fired;

        public void Init(YAPYAP.Pawn caster, Vector3 target, float windup, float radius) {
            this.caster = caster; this.target = target;
            // Clamping windup to 0.05 keeps t / windup from dividing by zero; the lifetime adds
            // 0.45 for the firing phase.
            this.windup = Mathf.Max(0.05f, windup); this.radius = radius;
            Begin(this.windup + 0.45f);
            orbMat = Glow(Fx.GohanGold);
            orb = FriezaKit.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f, Vector3.zero, orbMat).transform;
            FriezaKit.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.6f, Vector3.zero, Glow(Color.white));
            beam = Line("beam", 2, Fx.GohanGold, 0f);
            core = Line("core", 2, Color.white, 0f);
            transform.position = Overhead();
        }

        private Vector3 Overhead() {
            if (caster == null) return transform.position;
            return caster.transform.position + Vector3.up * 2.3f + Bones.Facing(caster) * 0.3f;
        }

        protected override void Tick(float k) {
            var sp = Sparks(60, -0.2f);
            if (t < windup) {
                transform.position = Overhead();
                var g = t / windup;
                orb.localScale = Vector3.one * Mathf.Lerp(0.1f, 0.65f, g) * (1f + 0.1f * Mathf.Sin(t * 40f));
                Fade(orbMat, Fx.GohanGold, 0.9f);
                if (UnityEngine.Random.value < 0.7f) {
                    var p = transform.position + UnityEngine.Random.onUnitSphere * 1.2f;
                    Fx.Emit(sp, p, (transform.position - p) * 3f, 0.08f, 0.3f, Fx.GohanGold);
                }
                return;
            }
            // fired makes the capture of fireFrom and the burst happen once; later ticks reuse
            // fireFrom even if the caster moves.
            if (!fired) {
                fired = true;
                fireFrom = transform.position;
                FriezaKitBurst.At(target, radius, Fx.GohanGold, 30);
            }
            // f runs from 0 to 1 over the firing phase; 0.225 after windup gives 0.5, so the beam
            // is 0.7*(1-0.3)=0.49 wide at half opacity.
            var f = Mathf.Clamp01((t - windup) / 0.45f);
            orb.localScale = Vector3.one * Mathf.Lerp(0.65f, 0f, f);
            beam.SetPosition(0, fireFrom); beam.SetPosition(1, target);
            core.SetPosition(0, fireFrom); core.SetPosition(1, target);
            Fx.SetLine(beam, Fx.GohanGold, 1f - f, 0.7f * (1f - f * 0.6f));
            Fx.SetLine(core, Color.white, 1f - f, 0.25f * (1f - f * 0.6f));
        }
    }
}
