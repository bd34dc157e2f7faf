/*
 * Keeps at most one set of seven orbiting spheres per caster through a static map from caster to
 * effect. Show clears the caster's old set, builds a new object and records it. End and OnDestroy
 * both drop the entry, but OnDestroy only does so while the map still points at itself, so a
 * replaced set cannot evict its successor. Each tick re-centres the orbs on the caster, and the
 * effect ends once he is gone or dead.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Seven coloured orbs orbiting a caster at rising heights, sparkling behind them, with a white
    // flash as they appear. One set per caster; gone when he dies.
    internal class EeveeBoostFx : VenusaurTimedFx
    {
        private static readonly Dictionary<Pawn, EeveeBoostFx> Active = new Dictionary<Pawn, EeveeBoostFx>();
        private Pawn pawn;
        private readonly Transform[] orbs = new Transform[7];
        private ParticleSystem trail;

        // Start the orbs on a caster, replacing the old set.
        public static void Show(Pawn pawn, float seconds)
        {
            End(pawn);
            EeveeBoostFx fx = new GameObject("MOD_EeveeBoost").AddComponent<EeveeBoostFx>();
            fx.Init(pawn, seconds);
            Active[pawn] = fx;
        }

        // Remove the orbs from a caster.
        public static void End(Pawn pawn)
        {
            EeveeBoostFx fx;
            if (pawn != null && Active.TryGetValue(pawn, out fx) && fx != null)
                Destroy(fx.gameObject);
            if (pawn != null)
                Active.Remove(pawn);
        }

        private void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // The duration is held to 0.5-120 s, then half a second is added; for example, 10 s
            // gives a life of 10.5.
            life = Mathf.Clamp(seconds, 0.5f, 120f) + 0.5f;
            trail = Fx.NewParticles(transform, "trail", 400, 0f);
            for (int i = 0; i < orbs.Length; i++)
            {
                Material m = Mat(Fx.EeveeBoostColors[i]);
                orbs[i] = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.16f, Vector3.zero, m).transform;
            }
            new GameObject("MOD_EeveeBoostFlash").AddComponent<EeveeFlashFx>().Init(pawn.transform.position + Vector3.up, Color.white);
        }

        protected override void Tick(float k)
        {
            if (pawn == null || pawn.IsDead)
            {
                Kill();
                return;
            }
            Vector3 c = pawn.transform.position;
            for (int i = 0; i < orbs.Length; i++)
            {
                // The orbs share one angle that advances 3.2 rad per second and are spaced evenly
                // by 2π/7.
                float ang = t * 3.2f + i * Mathf.PI * 2f / orbs.Length;
                // Each orb sits 0.2 higher than the last (0.4 up to 1.6) and bobs ±0.08 with its
                // own phase.
                Vector3 p = c + new Vector3(Mathf.Cos(ang) * 0.85f, 0.4f + i * 0.2f + Mathf.Sin(t * 4f + i) * 0.08f, Mathf.Sin(ang) * 0.85f);
                orbs[i].position = p;
                if (Random.value < 0.35f)
                    Fx.Emit(trail, p, Vector3.zero, 0.08f, 0.4f, Fx.EeveeBoostColors[i]);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            EeveeBoostFx fx;
            if (pawn != null && Active.TryGetValue(pawn, out fx) && fx == this)
                Active.Remove(pawn);
        }
    }
}
