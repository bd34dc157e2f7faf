/*
 * Emits steam around a pawn for a set time, scaled by PawnScaleFx.Of. Each Tick moves the object
 * onto the pawn and, at most every 0.05 s, emits one rising puff at a random point around the
 * body. It destroys itself when the pawn is gone or dead.
 */
using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Steam rising off the body while the Wall Alarm runs, scaled to the pawn's size.
    internal class ErenSteamFx : JinwooKitFx
    {
        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            life = seconds;
            steam = Fx.NewParticles(transform, "steam", 200, -0.08f);
            Hook();
        }

        protected override void Tick(float k)
        {
            if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            float s = PawnScaleFx.Of(pawn);
            Vector3 c = pawn.transform.position;
            transform.position = c;
            if (steam == null || Time.time < nextPuff) return;
            nextPuff = Time.time + 0.05f;
            Vector3 p = UnityEngine.Random.insideUnitSphere * 0.4f * s;
            // The height is overwritten, so a puff always starts 0.5–1.8 × s above the feet; for s
            // = 2 that is 1–3.6.
            p.y = UnityEngine.Random.Range(0.5f, 1.8f) * s;
            // The puff size is 0.3–0.6 × s × 0.6, which is 0.18–0.36 for a pawn of scale 1.
            Fx.Emit(steam, c + p, Vector3.up * UnityEngine.Random.Range(0.6f, 1.4f)
                + UnityEngine.Random.insideUnitSphere * 0.3f,
                UnityEngine.Random.Range(0.3f, 0.6f) * s * 0.6f,
                UnityEngine.Random.Range(1f, 1.8f), new Color(0.95f, 0.95f, 0.95f, 0.35f));
        }

        private Pawn pawn;
        private ParticleSystem steam;
        private float nextPuff;
    }
}
