/*
 * Provides the flame palette and two timed effects built on NoelleFxBase, each of which sets life,
 * builds its parts and then calls Hook. After that, Tick receives a progress value k that these
 * classes use as running from 0 to 1. The flying fist moves from its start to its target over
 * travel seconds while trailing wake particles. On arrival it hides itself and calls Burst, which
 * spawns the game's explosion effect when enabled, plays the sound, calls Fx.Shake, and creates a
 * MereoleonaBurstFx that scatters sparks and draws an expanding, fading ring.
 */
using FMODUnity;
using Mirror;
using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The flame visual set: its colours, the impact burst of sparks and a
    /// ring, and the flying fist that bursts where it lands.
    /// </summary>
    internal static class MereoleonaColors
    {
        public static readonly Color Core = new Color(1f, 0.93f, 0.6f, 1f);
        public static readonly Color Flame = new Color(1f, 0.5f, 0.1f, 1f);
        public static readonly Color Deep = new Color(0.85f, 0.15f, 0.03f, 1f);
        public static readonly Color Ember = new Color(1f, 0.35f, 0.05f, 1f);

        public static Color Random3()
        {
            float r = UnityEngine.Random.value;
            // The thresholds give Core 30%, Flame 45% and Deep 25% of picks.
            return r < 0.3f ? Core : r < 0.75f ? Flame : Deep;
        }

        public static void Burst(Vector3 at, float radius, EventReference sound)
        {
            // Any exception from the game's effect is swallowed, so the sound, shake and burst
            // still run.
            try
            {
                if (Cfg.GameEffects.Value && GameParts.ExplosionVfx != null && VfxManager.Instance != null)
                {
                    VfxManager.Instance.SpawnVfx(GameParts.ExplosionVfx, at, Quaternion.identity, null, 3f);
                }
            }
            catch (Exception)
            {
            }
            Fx.PlaySound(sound, at);
            // The shake strength is radius * 4 with a floor of 8: radius 3 gives 12, and radius 1
            // gives 8.
            Fx.Shake(at, Mathf.Max(8f, radius * 4f), 0.3f);
            new GameObject("MOD_MereoleonaBurst").AddComponent<MereoleonaBurstFx>().Init(at, radius);
        }
    }

    internal class MereoleonaBurstFx : NoelleFxBase
    {
        private Vector3 at;
        private float radius;
        private LineRenderer ring;
        private ParticleSystem fire;

        /// <summary>
        /// The burst lasts 0.9 s. All 45 sparks are emitted here at once, and Tick only animates
        /// the ring.
        /// </summary>
        public void Init(Vector3 at, float radius)
        {
            this.at = at;
            this.radius = radius;
            life = 0.9f;
            ring = NoelleKit.Line(transform, "ring", 40, true, true);
            fire = Fx.NewParticles(transform, "fire", 160, -0.3f);
            for (int i = 0; i < 45; i++)
            {
                Vector3 spread = UnityEngine.Random.onUnitSphere;
                // The vertical part of each spark's direction is forced into 0.2 to 1.0, so sparks
                // only fly level or upward.
                spread.y = Mathf.Abs(spread.y) * 0.8f + 0.2f;
                // Spark speed scales with sqrt(radius / 2): radius 2 gives a factor of 1, and
                // radius 8 gives 2.
                Fx.Emit(fire, at, spread * UnityEngine.Random.Range(1.5f, 5f) * Mathf.Sqrt(radius / 2f),
                    UnityEngine.Random.Range(0.2f, 0.5f), UnityEngine.Random.Range(0.4f, 0.8f), MereoleonaColors.Random3());
            }
            Hook();
        }

        protected override void Tick(float k)
        {
            // The square root makes the ring grow fast early on, e.g. at k 0.25 it is already
            // halfway from 0.3 to the full radius.
            NoelleKit.Circle(ring, at + Vector3.up * 0.1f, Mathf.Lerp(0.3f, radius, Mathf.Sqrt(k)), Vector3.right, Vector3.forward, k, 0.1f, 7);
            Fx.SetLine(ring, MereoleonaColors.Flame, 0.85f * (1f - k), 0.25f * (1f - k) + 0.04f);
        }
    }

    internal class MereoleonaFistFx : NoelleFxBase
    {
        private Vector3 from;
        private Vector3 to;
        private float travel;
        private float radius;
        private EventReference impact;
        private Transform fist;
        private ParticleSystem wake;
        private bool landed;

        public void Init(Vector3 from, Vector3 to, float travel, float radius, EventReference impact)
        {
            this.from = from;
            this.to = to;
            // The 0.05 floor keeps t / travel in Tick from dividing by zero.
            this.travel = Mathf.Max(0.05f, travel);
            this.radius = radius;
            this.impact = impact;
            // Life outlasts travel by 0.1, which leaves Tick time to reach progress 1 and land.
            life = this.travel + 0.1f;
            fist = new GameObject("fist").transform;
            fist.SetParent(transform, false);
            Color red = new Color(1f, 0.55f, 0.12f, 0.85f);
            Color gold = new Color(1f, 0.88f, 0.45f, 0.9f);
            NoelleKit.Shape(fist, PrimitiveType.Sphere, new Vector3(0, 0, -0.15f), new Vector3(0.9f, 0.75f, 0.85f), red, mats);
            for (int i = 0; i < 4; i++)
            {
                NoelleKit.Shape(fist, PrimitiveType.Sphere, new Vector3(-0.3f + i * 0.2f, 0.12f, 0.32f), new Vector3(0.24f, 0.26f, 0.26f), gold, mats);
            }
            NoelleKit.Shape(fist, PrimitiveType.Sphere, new Vector3(-0.42f, -0.15f, 0.12f), new Vector3(0.22f, 0.22f, 0.4f), red, mats);
            wake = Fx.NewParticles(transform, "wake", 260, -0.4f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // After landing nothing else is drawn, and the object only waits out its remaining
            // life.
            if (landed)
            {
                return;
            }
            float progress = Mathf.Clamp01(t / travel);
            // When start and target coincide, the fist faces forward instead of normalising a zero
            // vector.
            Vector3 dir = (to - from).sqrMagnitude > 0.0001f ? (to - from).normalized : Vector3.forward;
            Vector3 at = Vector3.Lerp(from, to, progress);
            fist.position = at;
            fist.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(0f, 0f, Mathf.Sin(t * 20f) * 6f);
            // The fist grows from 0.5 to 1.15 scale over its first 0.12 s.
            fist.localScale = Vector3.one * Mathf.Lerp(0.5f, 1.15f, Mathf.Clamp01(t / 0.12f));
            if (wake != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    Fx.Emit(wake, at + UnityEngine.Random.insideUnitSphere * 0.35f, -dir * UnityEngine.Random.Range(1f, 3f) + Vector3.up * 0.5f, UnityEngine.Random.Range(0.15f, 0.35f), 0.4f, MereoleonaColors.Random3());
                }
            }
            if (progress >= 1f)
            {
                // Setting landed here makes the burst fire once, even though Tick keeps being
                // called.
                landed = true;
                fist.gameObject.SetActive(false);
                MereoleonaColors.Burst(to, radius, impact);
                if (wake != null)
                {
                    // The wake is detached so it no longer moves with this object, and it gets its
                    // own one-second lifetime.
                    wake.transform.SetParent(null, true);
                }
                if (wake != null)
                {
                    Destroy(wake.gameObject, 1f);
                }
            }
        }
    }
}
