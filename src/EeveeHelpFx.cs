using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Two gold and cream rings spinning round a caster, with rising motes now and then, for the
    // given duration. One per caster; gone when he dies.
    internal class EeveeHelpFx : VenusaurTimedFx
    {
        /// <summary>
        /// Shared by all instances; holds at most one loop per pawn.
        /// </summary>
        private static readonly Dictionary<Pawn, EeveeHelpFx> Active = new Dictionary<Pawn, EeveeHelpFx>();
        private Pawn pawn;
        private LineRenderer ring;
        private LineRenderer ring2;
        private ParticleSystem motes;

        // Start the loop on a caster, replacing his old one.
        public static void Show(Pawn pawn, float seconds)
        {
            // Destroy is deferred, so the old loop's OnDestroy runs after Active[pawn] already
            // holds the new one; its fx == this check leaves the new entry alone.
            Hide(pawn);
            EeveeHelpFx fx = new GameObject("MOD_EeveeHelp").AddComponent<EeveeHelpFx>();
            fx.Init(pawn, seconds);
            Active[pawn] = fx;
        }

        // End the loop on a caster.
        public static void Hide(Pawn pawn)
        {
            EeveeHelpFx fx;
            // A destroyed Unity object compares equal to null, so a stale entry is skipped here
            // but still removed.
            if (pawn != null && Active.TryGetValue(pawn, out fx) && fx != null)
                Destroy(fx.gameObject);
            if (pawn != null)
                Active.Remove(pawn);
        }

        private void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // Clamped to 0.5..120 s, plus 0.5 s.
            life = Mathf.Clamp(seconds, 0.5f, 120f) + 0.5f;
            ring = Line("ring", 41);
            ring2 = Line("ring2", 41);
            motes = Fx.NewParticles(transform, "motes", 100, -0.2f);
        }

        protected override void Tick(float k)
        {
            if (pawn == null || pawn.IsDead)
            {
                Kill();
                return;
            }
            // Ring round the caster: shoulder height or so, slow spin, with a bit of tilt.
            Vector3 c = pawn.transform.position + Vector3.up * (1.1f + Mathf.Sin(t * 2f) * 0.15f);
            // Tilts up to 15° either way and turns 60° a second.
            Quaternion rot = Quaternion.Euler(15f * Mathf.Sin(t), t * 60f, 15f * Mathf.Cos(t));
            Ring(ring, c, rot * Vector3.right, rot * Vector3.forward, 0.75f, 0.02f, t);
            Ring(ring2, c + Vector3.up * 0.3f, Vector3.right, Vector3.forward, 0.55f, 0.05f, -t * 3f);
            Fx.SetLine(ring, Fx.EeveeGold, Envelope(k, 0.02f, 0.02f) * 0.9f, 0.05f);
            Fx.SetLine(ring2, Fx.EeveeCream, Envelope(k, 0.02f, 0.02f) * 0.5f, 0.03f);
            // Roughly 30% of frames emit a mote, so the rate follows the frame rate.
            if (Random.value < 0.3f)
                Fx.Emit(motes, c + Random.insideUnitSphere * 0.8f, Vector3.up * 0.4f, 0.07f, 0.8f, Fx.EeveeGold);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            EeveeHelpFx fx;
            // Only drop the entry if it still points here; a newer loop may own it.
            if (pawn != null && Active.TryGetValue(pawn, out fx) && fx == this)
                Active.Remove(pawn);
        }
    }
}
