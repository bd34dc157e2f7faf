/*
 * Keeps at most one aura object per pawn. Begin either extends the registered instance or builds a
 * new GameObject with two looping 32-point lines. Update then redraws those lines around the
 * pawn's head each frame until the pawn is gone or dead or the time runs out. Dodged and round
 * start or end destroy it early, and OnDestroy unsubscribes and clears the registry entry.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// Ki-aura tag: twin blue spirit rings spinning above the target's head with a
    /// rising shimmer, so you know *who* the aura is on - for all of Lucario's
    /// beats. One instance per target; re-applying refreshes instead of stacking.
    /// Long life using Time.time (the duration isn't network state): client-local.
    internal class LucarioDetectFx : MonoBehaviour
    {
        /// <summary>
        /// Static registry shared by all instances. A destroyed instance can still sit here, which
        /// is why every lookup also tests the value against null.
        /// </summary>
        private static readonly Dictionary<Pawn, LucarioDetectFx> Active = new Dictionary<Pawn, LucarioDetectFx>();

        private Pawn pawn;
        private float until;
        private LineRenderer ring;
        private LineRenderer ring2;
        private float t;

        public static void Begin(Pawn pawn, float seconds)
        {
            if (Active.TryGetValue(pawn, out LucarioDetectFx existing) && existing != null)
            {
                // Max means a re-apply can only lengthen the tag: with 3 s left, Begin(pawn, 1)
                // leaves until unchanged.
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                return;
            }
            // Without the line material nothing is created or registered.
            if (Fx.LineMaterial == null) return;
            var go = new GameObject("MOD_LucarioDetect");
            var fx = go.AddComponent<LucarioDetectFx>();
            fx.pawn = pawn;
            fx.until = Time.time + seconds;
            fx.ring = Fx.NewLine(fx.transform, "ring");
            fx.ring.sharedMaterial = Fx.SoftLine;
            fx.ring.loop = true;
            fx.ring.positionCount = 32;
            fx.ring2 = Fx.NewLine(fx.transform, "ring2");
            fx.ring2.sharedMaterial = Fx.SoftLine;
            fx.ring2.loop = true;
            fx.ring2.positionCount = 32;
            Active[pawn] = fx;
            RoundEvents.Started += fx.Kill;
            RoundEvents.Ended += fx.Kill;
        }

        // Dodged: a burst at the given position, then the tag on that pawn stops.
        public static void Dodged(Pawn pawn, Vector3 at)
        {
            if (Fx.LineMaterial == null) return;
            CharizardKitFx.Burst(at + Vector3.up * 1.0f, 1.1f, Fx.LucarioCore, Fx.LucarioBlue, 40);
            if (pawn != null && Active.TryGetValue(pawn, out LucarioDetectFx fx) && fx != null) Destroy(fx.gameObject);
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }

            Vector3 c = pawn.transform.position + Vector3.up * 1.15f;
            // axis turns around the vertical at 2 rad/s and orth is its horizontal perpendicular.
            // The upper, smaller ring gets the pair swapped and a reversed phase.
            var axis = new Vector3(Mathf.Cos(t * 2.0f), 0f, Mathf.Sin(t * 2.0f));
            var orth = Vector3.Cross(Vector3.up, axis);
            CharizardKitFx.Circle(ring, c, 0.75f, axis, orth, wobble: 0.04f, phase: t * 5.0f);
            CharizardKitFx.Circle(ring2, c + Vector3.up * 0.5f, 0.45f, orth, axis, wobble: 0.04f, phase: -t * 5.0f);
            // Pulses between 0.2 and 0.9, one full cycle about every 0.9 s.
            float glow = 0.55f + 0.35f * Mathf.Sin(t * 7.0f);
            Fx.SetLine(ring, Fx.LucarioBlue, glow, 0.05f);
            Fx.SetLine(ring2, Fx.LucarioCore, glow, 0.04f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // The identity check keeps an older instance's teardown from removing a newer instance
            // registered for the same pawn.
            if (pawn != null && Active.TryGetValue(pawn, out LucarioDetectFx cur) && cur == this)
                Active.Remove(pawn);
        }
    }
}
