/*
 * Two timed HeroAnim effects. The base's Begin sets the running time, and it calls Tick with
 * elapsed t and total life. The punch effect builds a rock fist and splits time into equal
 * windows, one per hit. Each window spends 45% striking and 55% returning, with impact effects
 * fired once per window through shown. The charge effect records the pawn's path as a short trail
 * and emits dust while the stance lasts. In the final 0.4 s it drains the trail one point per
 * Tick.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// Punch barrage: a rock fist strikes forward once per hit, alternating
    /// sides, with a burst, ring and sound at each impact; the last hit is larger.
    internal class KirishimaPunchFx : HeroAnim
    {
        private Pawn pawn;
        private int hits;
        private float every;
        /// <summary>
        /// Forward distance of the strike; impacts land at 80% of it.
        /// </summary>
        private float reach;
        private EventReference impact;
        private Transform fist;

        public void Init(Pawn pawn, int hits, float every, float reach, EventReference impact)
        {
            this.pawn = pawn;
            this.hits = hits;
            this.every = every;
            this.reach = reach;
            this.impact = impact;
            var metal = Solid(Fx.KirishimaRock, 0.03f);
            var red = Solid(Fx.KirishimaRed, 0.25f);
            fist = new GameObject("fist").transform;
            fist.SetParent(transform, false);
            HeroDraw.Piece(fist, PrimitiveType.Cube, Vector3.zero, new Vector3(0.26f, 0.22f, 0.30f),
                new Vector3(0f, 0f, 8f), metal);
            HeroDraw.Piece(fist, PrimitiveType.Cube, new Vector3(0f, 0.09f, 0.05f),
                new Vector3(0.2f, 0.08f, 0.22f), new Vector3(10f, 25f, 0f), metal);
            HeroDraw.Piece(fist, PrimitiveType.Cube, new Vector3(0.10f, -0.06f, -0.04f),
                new Vector3(0.08f, 0.12f, 0.24f), new Vector3(0f, 0f, -20f), red);
            HeroDraw.Piece(fist, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.32f),
                new Vector3(0.16f, 0.25f, 0.16f), new Vector3(90f, 0f, 0f), metal);
            // Adds 0.3 s after the last hit for the fist to fade. For example, 5 hits every 0.2 s
            // run 1.3 s.
            Begin(hits * every + 0.3f);
        }

        protected override void Tick(float k)
        {
            if (pawn == null || fist == null)
            {
                Destroy(gameObject);
                return;
            }
            // Current hit index, capped at the last hit. For example, with every 0.2 s, t 0.5
            // gives hit 2 at k2 0.5. Past the last window k2 exceeds 1, so phase turns negative
            // and clamps the fist at guard.
            int arm = Mathf.FloorToInt(Mathf.Min(hits - 1, t / every));
            float k2 = (t - arm * every) / every;
            // The local player punches where the camera looks; other pawns punch along their body
            // facing.
            Vector3 f = pawn.isLocalPlayer && Camera.main != null
                ? HeroKit.Flat(Camera.main.transform.forward)
                : HeroKit.Flat(pawn.transform.forward);
            // Left/right strikes: they alternate, each offset to its own side.
            Vector3 side = Vector3.Cross(Vector3.up, f) * (arm % 2 == 0 ? 0.25f : -0.25f);
            Vector3 guard = pawn.transform.position + Vector3.up * 1.25f + side + f * 0.3f;
            // Side offset is cut to 30% at impact, so alternating strikes converge in front.
            Vector3 impactAt = pawn.transform.position + Vector3.up * 1.15f + side * 0.3f
                + f * reach * 0.8f;
            // Snap forward, then draw back to the guard before the next hit.
            float phase = k2 < 0.45f ? k2 / 0.45f : 1f - (k2 - 0.45f) / 0.55f;
            fist.position = Vector3.Lerp(guard, impactAt, Mathf.Clamp01(phase));
            fist.rotation = Quaternion.LookRotation(f);
            // After the last window the fist shrinks to nothing over 0.3 s.
            fist.localScale = Vector3.one * (t > hits * every
                ? Mathf.Clamp01(1f - (t - hits * every) / 0.3f) : 1f)
                * (arm == hits - 1 ? 1.4f : 1f); // the final punch swells
            // Fires once per hit when its strike reaches the impact point, even if a frame skips
            // past exactly 45%.
            if (arm != shown && k2 >= 0.45f)
            {
                shown = arm;
                HeroDraw.Burst(impactAt, Fx.KirishimaRock, 10, 3f, 0.10f, 0.4f, 3f, Fx.KirishimaRed);
                HeroDraw.Ring(impactAt, f, 0.10f, arm == hits - 1 ? 1.2f : 0.7f,
                    Fx.KirishimaCrack, 0.06f, 0.25f);
                Fx.PlaySound(impact, impactAt);
            }
        }

        /// <summary>
        /// Starts at -1 so hit 0 also triggers its impact.
        /// </summary>
        private int shown = -1;
    }

    /// Charge stance: rock and red dust rise around him and a red streak
    /// trails behind, winding down at the end.
    internal class KirishimaChargeFx : HeroAnim
    {
        private Pawn pawn;
        private ParticleSystem dust;
        private LineRenderer streak;
        /// <summary>
        /// Newest chest-height positions, capped at 14 points.
        /// </summary>
        private List<Vector3> trail = new List<Vector3>();

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            dust = Fx.NewParticles(transform, "dust", 200, 2f);
            streak = Line("streak", 2, true);
            // Extra 0.4 s is the wind-down in which the trail drains.
            Begin(seconds + 0.4f);
        }

        protected override void Tick(float k)
        {
            if (pawn == null)
            {
                Destroy(gameObject);
                return;
            }
            Vector3 p = pawn.transform.position + Vector3.up * 1.1f;
            // Records the trail and emits three dust specks per Tick, 70% rock-coloured, until the
            // wind-down starts.
            if (t < life - 0.4f)
            {
                trail.Add(p);
                if (trail.Count > 14) trail.RemoveAt(0);
                if (dust != null)
                    for (int i = 0; i < 3; i++)
                        Fx.Emit(dust, pawn.transform.position + UnityEngine.Random.insideUnitSphere * 0.4f,
                            UnityEngine.Random.insideUnitSphere * 2f + Vector3.up * 1.5f,
                            UnityEngine.Random.Range(0.06f, 0.14f), 0.5f,
                            UnityEngine.Random.value < 0.7f ? Fx.KirishimaRock : Fx.KirishimaRed);
            }
            else if (trail.Count > 0) trail.RemoveAt(0); // the streak winds down at release
            // A line needs two points; below that its width is set to zero so it disappears.
            if (trail.Count >= 2)
            {
                streak.positionCount = trail.Count;
                streak.SetPositions(trail.ToArray());
                Fx.SetLine(streak, Fx.KirishimaRed, 0.6f, 0.6f);
            }
            else Fx.SetLine(streak, Fx.KirishimaRed, 0f, 0.1f);
        }
    }
}
