/*
 * Creates fire effects. The static RoyFx class holds the palette and shared helpers and spawns two
 * components. RoySnapFx sends a streak from one point to a target, where it bursts into flame, a
 * fireball, smoke and a light. RoyLaneFx samples ground points ahead of the caster and runs a fire
 * front along them, then lets the burned trail fade. Both call Hook in Init, set the inherited
 * life and do their work in Tick from the inherited elapsed time t.
 */
using UnityEngine;
using FMODUnity;

namespace JujutsuWand
{
    static class RoyFx
    {
        public static readonly Color Flame = new Color(1f, 0.5f, 0.1f);
        public static readonly Color Core = new Color(1f, 0.93f, 0.6f);
        public static readonly Color Deep = new Color(0.9f, 0.16f, 0.03f);
        public static readonly Color Smoke = new Color(0.16f, 0.14f, 0.13f);
        public static readonly Color Air = new Color(0.75f, 0.88f, 1f);

        /// <summary>
        /// Picks Core 30% of the time, Flame 45% and Deep 25%.
        /// </summary>
        public static Color FireColor()
        {
            float r = Random.value;
            return r < 0.3f ? Core : r < 0.75f ? Flame : Deep;
        }

        public static void Snap(Vector3 from, Vector3 to, float radius, EventReference impact)
        {
            // When there is no line material, both spawners return without creating anything.
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_RoySnap").AddComponent<RoySnapFx>().Init(from, to, radius, impact);
        }

        public static void Lane(Vector3 casterPos, float yaw, float length, float speed, float trail, EventReference impact)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_RoyLane").AddComponent<RoyLaneFx>().Init(casterPos, yaw, length, speed, trail, impact);
        }

        public static Light Glow(Transform parent, Vector3 at, Color c, float range, float intensity)
        {
            GameObject go = new GameObject("light");
            go.transform.SetParent(parent, false);
            // The position is set in world space after parenting, so the light sits exactly at the
            // given point.
            go.transform.position = at;
            Light l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = c;
            l.range = range;
            l.intensity = intensity;
            l.shadows = LightShadows.None;
            return l;
        }

        public static void Burst(ParticleSystem ps, Vector3 at, float radius, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Vector3 dir = Random.onUnitSphere;
                // dir.y is forced into the range 0.15–0.85 so sparks always rise. The vector is
                // not renormalized.
                dir.y = Mathf.Abs(dir.y) * 0.7f + 0.15f;
                // Sparks start within 35% of the radius, move at 1.6–3.2 × radius and are sized
                // 0.25–0.5 × radius.
                Fx.Emit(ps, at + dir * radius * Random.Range(0f, 0.35f), dir * radius * Random.Range(1.6f, 3.2f),
                    radius * Random.Range(0.25f, 0.5f), Random.Range(0.35f, 0.7f), RoyFx.FireColor());
            }
        }
    }

    class RoySnapFx : EdwardKitFx
    {
        Vector3 from, to;
        float radius, travel;
        bool burst;
        LineRenderer streak;
        ParticleSystem fire;
        Light glow;
        Transform ball;
        Material ballMat;
        EventReference impact;

        public void Init(Vector3 from, Vector3 to, float radius, EventReference impact)
        {
            Hook();
            this.from = from;
            this.to = to;
            this.radius = radius;
            this.impact = impact;
            // Travel time is distance / 70, clamped to 0.03–0.5: a 14-unit shot takes 0.2 s. Life
            // is that time plus 1.4 s for the burst.
            travel = Mathf.Clamp(Vector3.Distance(from, to) / 70f, 0.03f, 0.5f);
            life = travel + 1.4f;
            streak = Line("streak", 2, false, null);
            fire = Fx.NewParticles(transform, "fire", 260, -0.25f);
            EdwardKitPuff.At(from, 10, 2f, 0.04f, 0.25f, RoyFx.Core, Color.white, 0, default(Vector3));
        }

        protected override void Tick(float k)
        {
            // p is the streak's progress from 0 to 1 along the path.
            float p = Mathf.Clamp01(t / travel);
            if (streak != null)
            {
                Vector3 head = Vector3.Lerp(from, to, p);
                // The tail lags 0.15 behind the head. At p = 0.5 it sits 0.7 of the way to the
                // head, which is 0.35 of the path. Max(0.01, p) avoids dividing by zero at p = 0.
                streak.SetPosition(0, Vector3.Lerp(from, head, Mathf.Clamp01(p - 0.15f) / Mathf.Max(0.01f, p)));
                streak.SetPosition(1, head);
                // Once the burst has happened, the streak's alpha falls to zero over 0.1 s.
                Fx.SetLine(streak, RoyFx.Core, burst ? Mathf.Clamp01(1f - (t - travel) / 0.1f) : 1f, 0.05f);
            }
            // The burst flag makes the impact run once, on the first tick after arrival.
            if (!burst && p >= 1f)
            {
                burst = true;
                // The spark count is radius × 30, clamped to 30–160: a radius of 3 gives 90.
                RoyFx.Burst(fire, to, radius, Mathf.Clamp(Mathf.RoundToInt(radius * 30f), 30, 160));
                EdwardKitPuff.At(to + Vector3.up * 0.4f, 16, radius * 0.6f, radius * 0.3f, 1.4f, RoyFx.Smoke,
                    new Color(0.3f, 0.28f, 0.26f), -0.1f, Vector3.up * 1.2f);
                glow = RoyFx.Glow(transform, to, RoyFx.Flame, radius * 4f, 6f);
                ballMat = Tinted(RoyFx.Core);
                GameObject b = Shape(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f, Vector3.zero, ballMat);
                // Shape can return null, so the ball stays unset and is skipped below.
                if (b != null) { ball = b.transform; ball.position = to; }
                Fx.PlaySound(impact, to);
                EdwardKit.Shake(to, radius * 5f, 0.3f);
            }
            if (burst)
            {
                // q goes from 0 to 1 over 0.35 s after arrival. The sqrt makes the ball grow fast
                // at first, while its alpha drops from 0.7 to 0.
                float q = Mathf.Clamp01((t - travel) / 0.35f);
                if (ball != null)
                {
                    ball.localScale = Vector3.one * radius * 2f * Mathf.Sqrt(q);
                    EdwardKitFx.Fade(ballMat, Color.Lerp(RoyFx.Core, RoyFx.Flame, q), 0.7f * (1f - q));
                }
                // The light fades from 6 to 0 over 0.5 s.
                if (glow != null) glow.intensity = 6f * Mathf.Clamp01(1f - (t - travel) / 0.5f);
            }
        }
    }

    class RoyLaneFx : EdwardKitFx
    {
        /// <summary>
        /// The ground samples the fire front moves along, in order from the caster outward.
        /// </summary>
        readonly System.Collections.Generic.List<Vector3> points = new System.Collections.Generic.List<Vector3>();
        float speed, length, trail;
        ParticleSystem fire;
        Light front;
        EventReference impact;
        /// <summary>
        /// The index of the last point the front has passed, used to space out the sounds.
        /// </summary>
        int passed;
        float run;

        public void Init(Vector3 casterPos, float yaw, float length, float speed, float trail, EventReference impact)
        {
            Hook();
            this.length = length;
            this.speed = Mathf.Max(1f, speed);
            this.trail = trail;
            this.impact = impact;
            Vector3 fwd = Quaternion.Euler(0, yaw, 0) * Vector3.forward;
            // There are at least 4 steps, so at least 5 points: a length of 10 gives 20 steps and
            // 21 points.
            int steps = Mathf.Max(4, Mathf.CeilToInt(length * 2f));
            for (int i = 0; i <= steps; i++)
            {
                // Points run evenly from 0.8 units ahead of the caster to length ahead.
                float along = 0.8f + (length - 0.8f) * i / steps;
                // Each point is the ground found under a probe half a unit above the line, raised
                // by 0.05.
                points.Add(Combat.GroundBelow(casterPos + fwd * along + Vector3.up * 0.5f, null, 6f) + Vector3.up * 0.05f);
            }
            // run is the time the front takes to cover the length. life adds the trail fade and
            // 0.8 s more.
            run = length / this.speed;
            life = run + trail + 0.8f;
            fire = Fx.NewParticles(transform, "fire", 700, -0.35f);
            front = RoyFx.Glow(transform, points[0], RoyFx.Flame, 7f, 3.5f);
        }

        protected override void Tick(float k)
        {
            // reach is the front's point index: with 21 points at t = run / 2 it is 10, and after
            // run it stays on the last point.
            int reach = Mathf.Clamp(Mathf.FloorToInt(Mathf.Clamp01(t / run) * (points.Count - 1)), 0, points.Count - 1);
            if (front != null)
            {
                front.transform.position = points[reach] + Vector3.up * 0.6f;
                // The front light holds 3.5 while the front moves, then fades over trail, taken as
                // at least 0.3 s.
                front.intensity = t < run ? 3.5f : Mathf.Max(0f, 3.5f * (1f - (t - run) / Mathf.Max(0.3f, trail)));
            }
            if (t < run)
                for (int i = 0; i < 6; i++)
                {
                    Vector3 at = points[reach] + Random.insideUnitSphere * 0.35f;
                    at.y = points[reach].y + Random.Range(0f, 0.3f);
                    Fx.Emit(fire, at, Vector3.up * Random.Range(2.5f, 4.5f) + Random.insideUnitSphere * 0.6f,
                        Random.Range(0.3f, 0.55f), Random.Range(0.3f, 0.5f), RoyFx.FireColor());
                }
            // The loop catches up every point passed this tick and plays the sound on each fourth
            // index.
            while (passed < reach)
                if (++passed % 4 == 0) Fx.PlaySound(impact, points[passed]);
            float fade = t < run ? 1f : Mathf.Clamp01(1f - (t - run) / Mathf.Max(0.3f, trail));
            // Up to 10 embers per tick, scaled by fade. The reach > 0 test keeps the trail empty
            // until the front leaves the first point.
            int burn = Mathf.RoundToInt(10f * fade);
            for (int i = 0; i < burn && reach > 0; i++)
            {
                // Embers rise from a random point among those the front has already burned.
                Vector3 at = points[Random.Range(0, reach + 1)] + new Vector3(Random.Range(-0.3f, 0.3f), 0f, Random.Range(-0.3f, 0.3f));
                Fx.Emit(fire, at, Vector3.up * Random.Range(1f, 2.6f) * (0.5f + fade * 0.5f),
                    Random.Range(0.15f, 0.35f) * (0.6f + fade * 0.4f), Random.Range(0.3f, 0.55f), RoyFx.FireColor());
                // About 8% of the embers also release a smoke puff 0.6 above.
                if (Random.value < 0.08f)
                    Fx.Emit(fire, at + Vector3.up * 0.6f, Vector3.up * 0.8f, 0.4f, 1f, RoyFx.Smoke);
            }
        }
    }
}
