/*
 * Shows a grapple release for a pawn: two cables reach from either side of the body to points
 * beside an anchor, and gas puffs stream out behind. Init creates two 2-point lines and a gas
 * particle system, and it plays a small burst at the anchor. Each Tick re-reads the pawn's
 * transform, so the cables follow the pawn. Tick also stretches the cables out, fades them near
 * the end, and emits puffs on a timer.
 */
using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Releasing: two cables stream from the sides of the body and go tense at the anchor,
    // and puffs of gas come off the back.
    internal class ErenGearFx : JinwooKitFx
    {
        public void Init(Pawn pawn, Vector3 anchor, float time)
        {
            this.pawn = pawn;
            this.anchor = anchor;
            // The lifetime is clamped to 0.3–4 s: 10 becomes 4.
            life = Mathf.Clamp(time, 0.3f, 4f);
            left = Line("left", 2, false);
            right = Line("right", 2, false);
            gas = Fx.NewParticles(transform, "gas", 80, -0.05f);
            JinwooKitBurstFx.Play(anchor, 0.4f, ErenFx.Steel, ErenFx.Spark, 8, false);
            Hook();
        }

        protected override void Tick(float k)
        {
            if (pawn == null) { Destroy(gameObject); return; }
            Transform o = pawn.transform;
            Vector3 eye = o.position + Vector3.up * 0.9f;
            Vector3 side = o.right * 0.25f;
            // The cables reach the anchor over the first 0.12 s. At t = 0.06 each cable end is
            // halfway there.
            float reach = Mathf.Clamp01(t / 0.12f);
            // side is 0.25 units, so each cable ends 0.1 units to its own side of the anchor.
            Vector3 la = anchor + side * 0.4f;
            Vector3 ra = anchor - side * 0.4f;
            left.SetPosition(0, eye - side);
            left.SetPosition(1, Vector3.Lerp(eye - side, ra, reach));
            right.SetPosition(0, eye + side);
            right.SetPosition(1, Vector3.Lerp(eye + side, la, reach));

            // The cables fade over the last 0.2 s: with 0.1 s left, alpha is 0.85 × 0.5 = 0.425.
            float fade = Mathf.Clamp01((life - t) / 0.2f);
            Fx.SetLine(left, ErenFx.Steel, 0.85f * fade, 0.025f);
            Fx.SetLine(right, ErenFx.Steel, 0.85f * fade, 0.025f);

            if (gas != null && Time.time >= nextPuff)
            {
                // At most one puff goes out every 0.04 s. Each puff starts 0.3 units behind the
                // cable origin and is pushed backward with random scatter.
                nextPuff = Time.time + 0.04f;
                Fx.Emit(gas, eye - o.forward * 0.3f, -o.forward * 2f
                    + UnityEngine.Random.insideUnitSphere, UnityEngine.Random.Range(0.12f, 0.25f),
                    0.5f, ErenFx.Gas);
            }
        }

        private Pawn pawn;
        private Vector3 anchor;
        private LineRenderer left, right;
        private ParticleSystem gas;
        private float nextPuff;
    }
}
