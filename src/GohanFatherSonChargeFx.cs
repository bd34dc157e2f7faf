/*
 * Init builds a glowing orb with a white inner sphere, and a ghost made of mirrored capsule and
 * sphere pairs plus a body capsule that all share one material. Each Tick re-anchors both to 1.3
 * above the caster along the caster's facing. The orb grows in front, the ghost hangs behind and
 * above, and sparks fly in toward the orb from a 1.4-unit shell. The effect destroys itself if the
 * caster is gone or dead.
 */
using UnityEngine;

namespace JujutsuWand {
    // A blue orb gathers in front of Gohan while sparks converge on it,
    // and a ghostly figure hovers behind and above him.
    internal class GohanFatherSonChargeFx : FriezaKitFx {
        private YAPYAP.Pawn caster;
        private static readonly Color Ghost = new Color(0.65f, 0.85f, 1f, 0.35f);
        private Transform orb;
        private Material orbMat;
        private Transform ghost;
        private Material ghostMat;

        public void Init(YAPYAP.Pawn caster, float windup) {
            this.caster = caster;
            // The lifetime is the windup, raised to at least 0.1, plus 0.15.
            Begin(Mathf.Max(0.1f, windup) + 0.15f);
            orbMat = Glow(Fx.GohanBlue);
            orb = FriezaKit.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f, Vector3.zero, orbMat).transform;
            FriezaKit.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.55f, Vector3.zero, Glow(Color.white));
            ghost = new GameObject("ghost").transform;
            ghost.SetParent(transform, false);
            ghostMat = Glow(Ghost);
            // i takes only -1 and 1, so each pair of parts is mirrored across the ghost's local x
            // axis.
            for (int i = -1; i <= 1; i += 2) {
                FriezaKit.Part(ghost, PrimitiveType.Capsule, new Vector3(0.32f * i, 0f, 0.25f), new Vector3(0.16f, 0.3f, 0.16f), new Vector3(80f, 0f, 0f), ghostMat);
                FriezaKit.Part(ghost, PrimitiveType.Capsule, new Vector3(0.2f * i, -0.05f, 0.75f), new Vector3(0.14f, 0.28f, 0.14f), new Vector3(88f, 0f, -8f * i), ghostMat);
                FriezaKit.Part(ghost, PrimitiveType.Sphere, new Vector3(0.1f * i, -0.05f, 1.08f), new Vector3(0.2f, 0.22f, 0.12f), Vector3.zero, ghostMat);
            }
            FriezaKit.Part(ghost, PrimitiveType.Capsule, new Vector3(0f, 0.15f, -0.1f), new Vector3(0.55f, 0.45f, 0.3f), Vector3.zero, ghostMat); // body
        }

        protected override void Tick(float k) {
            if (caster == null || caster.IsDead) { Destroy(gameObject); return; }
            var fwd = Bones.Facing(caster);
            var o = caster.transform.position + Vector3.up * 1.3f;
            orb.position = o + fwd * 0.9f;
            orb.localScale = Vector3.one * Mathf.Lerp(0.1f, 0.8f, k) * (1f + 0.08f * Mathf.Sin(t * 35f));
            Fade(orbMat, Fx.GohanBlue, 0.9f);
            // Spirit: behind and above, pulsing.
            ghost.position = o - fwd * 0.55f + Vector3.up * 0.35f;
            ghost.rotation = Quaternion.LookRotation(fwd);
            ghost.localScale = Vector3.one * 1.15f;
            // The factor passed to Fade rises to full by k=1/3, then swings between 0.35 and 0.85
            // with the sine.
            Fade(ghostMat, Ghost, Mathf.Clamp01(k * 3f) * (0.6f + 0.25f * Mathf.Sin(t * 8f)));
            var sp = Sparks(60, 0f);
            if (UnityEngine.Random.value < 0.8f) {
                var pos = orb.position + UnityEngine.Random.onUnitSphere * 1.4f;
                // Velocity is 3.5 times the offset, so a spark starting 1.4 away moves at 4.9
                // toward where the orb was at emission.
                Fx.Emit(sp, pos, (orb.position - pos) * 3.5f, 0.07f, 0.3f, Fx.GohanBlue);
            }
        }
    }
}
