using UnityEngine;

namespace JujutsuWand {
    // A colored ki aura rises off Gohan so the other players see him powered up.
    // Hidden for the local player in first person.
    internal class GohanKiAuraFx : FriezaKitFx {
        private YAPYAP.Pawn pawn;
        private Color color;

        public void Init(YAPYAP.Pawn pawn, float seconds, Color color) {
            this.pawn = pawn; this.color = color;
            Begin(seconds);
        }

        protected override void Tick(float k) {
            // Ends the aura at once when the pawn is gone or dead, rather than waiting out its
            // lifetime.
            if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            // The local first-person player gets no particles, but the lifetime still runs.
            if (pawn.isLocalPlayer && Bones.InFirstPerson(pawn)) return;
            var sp = Sparks(120, -0.6f);
            var o = pawn.transform.position;
            // Two particles per Tick, so density follows frame rate.
            for (int i = 0; i < 2; i++) {
                var ring = (Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f)) * Vector3.forward;
                // Sparks start on a 0.45 ring at heights from 0 to 1.6. They rise and drift
                // slightly inward.
                Fx.Emit(sp, o + ring * 0.45f + Vector3.up * UnityEngine.Random.Range(0f, 1.6f),
                    Vector3.up * UnityEngine.Random.Range(1.5f, 3f) - ring * 0.3f,
                    UnityEngine.Random.Range(0.08f, 0.18f), UnityEngine.Random.Range(0.25f, 0.5f),
                    new Color(color.r, color.g, color.b, 0.7f));
            }
        }
    }
}
