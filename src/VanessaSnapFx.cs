using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A snapped fate-thread: a crimson ring widens and fades while sparks burst from the cut point.
    // `at` is the cut point; `pawn` (when it's a player) is followed so the ring sits on them.
    internal class VanessaSnapFx : NoelleFxBase
    {
        private Vector3 at;
        private Pawn pawn;
        private LineRenderer ring;
        private ParticleSystem ends;

        public void Init(Vector3 at, Pawn pawn)
        {
            this.at = at; this.pawn = pawn;
            // The snap effect always runs for 0.9 s, whatever the fate reading's length.
            life = 0.9f;
            ring = NoelleKit.Line(transform, "ring", 32, true, true);
            ends = Fx.NewParticles(transform, "ends", 60, 0.6f);
            // Sparks off the severed thread.
            for (int i = 0; i < 30; i++)
                Fx.Emit(ends, at, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(1f, 3f),
                    UnityEngine.Random.Range(0.04f, 0.09f), 0.8f,
                    UnityEngine.Random.value < 0.7f ? VanessaColors.Fate : VanessaColors.Glint);
            Hook();
        }

        protected override void Tick(float k)
        {
            // The ring follows the pawn while it exists, and falls back to the fixed cut point
            // once it is gone.
            Vector3 c = pawn != null ? pawn.transform.position + Vector3.up : at;
            // The radius grows from 0.4 to 1.3 over the lifetime while its alpha falls from 0.9 to
            // 0.
            NoelleKit.Circle(ring, c, Mathf.Lerp(0.4f, 1.3f, k), Vector3.right, Vector3.forward, k * 3f, 0.1f, 5);
            Fx.SetLine(ring, VanessaColors.Fate, 0.9f * (1f - k), 0.06f);
        }
    }
}
