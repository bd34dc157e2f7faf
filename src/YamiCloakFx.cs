/*
 * Four timed effects built on NoelleFxBase: a smoke-and-halo cloak and a flame aura that follow a
 * pawn, a ground shockwave, and a straight rift. Each Init stores its inputs, sets life, builds
 * its line renderers and particle systems through NoelleKit and Fx, and ends with Hook(). Each
 * Tick(k) then redraws the whole effect from the base's elapsed time t or from k, so nothing is
 * accumulated between frames. The pawn-following effects call Kill() as soon as their pawn is gone
 * or dead, and every fade is computed from t against life rather than stored.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Black binding clouds (smoke) + concealment halo ring, fading out near the end of its lifetime.
    internal class YamiCloakFx : NoelleFxBase
    {
        private Pawn pawn;
        private ParticleSystem smoke;
        private LineRenderer halo;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            // Lifetime is clamped to 0.5–600 s, so a zero or negative duration still shows for
            // half a second.
            life = Mathf.Clamp(seconds, 0.5f, 600f);
            smoke = Fx.NewParticles(transform, "smoke", 200, -0.15f);
            halo = NoelleKit.Line(transform, "halo", 32, true, true);
            // Opening burst: 40 puffs between 0.2 and 1.8 above the pawn and within 0.5 of that
            // spot, flung outward at up to 1.5. It is skipped if the particle system was not
            // created.
            if (smoke != null)
                for (int i = 0; i < 40; i++)
                    Fx.Emit(smoke, pawn.transform.position + Vector3.up * Random.Range(0.2f, 1.8f)
                        + Random.insideUnitSphere * 0.5f, Random.insideUnitSphere * 1.5f, Random.Range(0.3f, 0.6f), 1f,
                        new Color(0.05f, 0.03f, 0.08f, 0.8f));
            Hook();
        }

        protected override void Tick(float k)
        {
            // Ends the cloak before anything is read from a pawn that is destroyed or dead.
            if (pawn == null || pawn.IsDead)
            {
                Kill();
                return;
            }
            // Alpha multiplier that stays 1 until the last 0.8 s and then falls linearly: with
            // life 10, t 9.6 gives 0.5 and t 10 gives 0.
            float fade = Mathf.Clamp01((life - t) / 0.8f);
            Vector3 foot = pawn.transform.position;

            // About 60% of frames add one puff drifting upward, its alpha scaled by fade, so the
            // smoke thins to nothing at the end.
            if (smoke != null && Random.value < 0.6f)
                Fx.Emit(smoke, foot + Vector3.up * Random.Range(0.1f, 1.7f) + Random.insideUnitSphere * 0.35f,
                    Vector3.up * Random.Range(0.3f, 0.8f), Random.Range(0.2f, 0.45f), 0.9f,
                    new Color(0.05f, 0.03f, 0.08f, 0.55f * fade));

            // The halo at chest height breathes between radius 0.5 and 0.6 and turns with t. It is
            // passed right and up as axes, where the ground rings in this file pass right and
            // forward.
            NoelleKit.Circle(halo, foot + Vector3.up * 0.95f, 0.55f + Mathf.Sin(t * 3f) * 0.05f, Vector3.right, Vector3.up, t * 1.5f, 0.2f, 3);
            // Perlin noise makes the alpha flicker between about 0.25 and 0.5 before fade is
            // applied.
            Fx.SetLine(halo, YamiColors.Edge, (0.25f + Mathf.PerlinNoise(t * 4f, 0f) * 0.25f) * fade, 0.04f);
        }
    }

    // Dark Hours' expanding wave. The wave grows out to `radius` and fades at the end, visual only.
    internal class YamiShoutFx : NoelleFxBase
    {
        private Vector3 center;
        private float radius;
        private LineRenderer ring;
        private LineRenderer inner;

        public void Init(Vector3 center, float radius)
        {
            this.center = center;
            // The radius is capped at 25, however large the request.
            this.radius = Mathf.Min(radius, 25f);
            life = 0.8f;
            ring = NoelleKit.Line(transform, "ring", 64, true, true);
            inner = NoelleKit.Line(transform, "inner", 64, true, true);
            Fx.Shake(center, 12f, 0.2f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // Square-root growth makes the wave fast at first: at k 0.25 it is already at half
            // radius. Both rings lose alpha linearly with 1 - k and reach zero at k 1.
            float r = radius * Mathf.Sqrt(k);
            NoelleKit.Circle(ring, center + Vector3.up * 0.1f, r, Vector3.right, Vector3.forward, 0f, 0.04f, 12);
            // The inner ring trails at 80% of the outer radius and spins with k.
            NoelleKit.Circle(inner, center + Vector3.up * 0.15f, r * 0.8f, Vector3.right, Vector3.forward, k * 2f, 0.06f, 7);
            Fx.SetLine(ring, YamiColors.Dark, 0.85f * (1f - k), 0.35f);
            Fx.SetLine(inner, YamiColors.Edge, 0.7f * (1f - k), 0.08f);
        }
    }

    // Just Resolve's flame wisps at shoulder height and a band at the feet.
    internal class YamiResolveFx : NoelleFxBase
    {
        private Pawn pawn;
        private ParticleSystem flames;
        private LineRenderer band;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            life = Mathf.Clamp(seconds, 0.5f, 600f);
            flames = Fx.NewParticles(transform, "flames", 120, -0.4f);
            band = NoelleKit.Line(transform, "band", 24, true, true);
            Hook();
        }

        protected override void Tick(float k)
        {
            if (pawn == null || pawn.IsDead)
            {
                Kill();
                return;
            }
            // Fade-in over the first 0.3 s is multiplied by fade-out over the last 0.8 s. With
            // life 5, t 0.15 gives 0.5 and t 4.6 also gives 0.5.
            float fade = Mathf.Clamp01(t / 0.3f) * Mathf.Clamp01((life - t) / 0.8f);
            Vector3 foot = pawn.transform.position;
            Vector3 fwd = NoelleKit.Flat(pawn.transform.forward);
            // Cross(up, forward) gives the pawn's right, so the ±0.28 offsets put the wisps over
            // one shoulder or the other at height 1.35.
            Vector3 right = Vector3.Cross(Vector3.up, fwd);
            if (flames != null && Random.value < 0.5f)
            {
                Vector3 p = foot + Vector3.up * 1.35f + right * (Random.value < 0.5f ? 0.28f : -0.28f) + Random.insideUnitSphere * 0.08f;
                // Seven in ten wisps are near-black violet and the rest are pale lilac.
                Fx.Emit(flames, p, Vector3.up * Random.Range(0.6f, 1.2f), Random.Range(0.07f, 0.14f), 0.5f,
                    Random.value < 0.7f ? new Color(0.12f, 0.05f, 0.2f, 0.8f * fade) : new Color(0.6f, 0.4f, 0.9f, 0.8f * fade));
            }
            NoelleKit.Circle(band, foot + Vector3.up * 0.05f, 0.5f, Vector3.right, Vector3.forward, t * 2f, 0.1f, 4);
            Fx.SetLine(band, YamiColors.Edge, 0.35f * fade, 0.05f);
        }
    }

    // The Soft Landing Zone: a rift that punches out from the start point, spreads open, then closes.
    internal class YamiRiftFx : NoelleFxBase
    {
        private Vector3 start;
        private Vector3 dir;
        private float range;
        private LineRenderer gap;
        private LineRenderer lipA;
        private LineRenderer lipB;
        private ParticleSystem shards;

        public void Init(Vector3 start, Vector3 dir, float range)
        {
            this.start = start;
            // A near-zero direction falls back to world forward, so the rift always has a unit
            // axis.
            this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
            this.range = range;
            life = 1.3f;
            gap = NoelleKit.Line(transform, "gap", 2, false, false);
            lipA = NoelleKit.Line(transform, "lipA", 2, false, true);
            lipB = NoelleKit.Line(transform, "lipB", 2, false, true);
            shards = Fx.NewParticles(transform, "shards", 120, 0f);
            Fx.Shake(start, 20f, 0.35f);
            Hook();
        }

        protected override void Tick(float k)
        {
            // Punch out over 0.12 s, spread open, then close and fade near the end.
            float reach = Mathf.Clamp01(t / 0.12f);
            Vector3 end = start + dir * range * reach;
            Vector3 right, up;
            NoelleKit.Axes(dir, out right, out up);
            Vector3 mid = start + dir * range * 0.5f;
            // view is perpendicular to both the rift and the camera ray, so the two lips separate
            // across the screen. With no main camera, fromCam equals dir * range * 0.5, which is
            // parallel to dir. The cross product is then zero and the check below falls back to
            // right, as it also does when the camera looks straight down the rift.
            Vector3 fromCam = mid - (Camera.main != null ? Camera.main.transform.position : start);
            Vector3 view = Vector3.Cross(dir, fromCam.normalized).normalized;
            if (view.sqrMagnitude < 0.01f)
                view = right;

            // spread is 0 until 0.15 s, eases up to 1 by 0.4 s and holds there. After 0.9 s it
            // drops linearly to 0 at 1.1 s, and width follows it from 0.03 to 0.48.
            float spread = t < 0.15f ? 0f : (t < 0.9f ? Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((t - 0.15f) / 0.25f))
                : Mathf.Clamp01(1f - (t - 0.9f) / 0.2f));
            float width = 0.03f + spread * 0.45f;

            gap.SetPosition(0, start);
            gap.SetPosition(1, end);
            // The dark core stays opaque until 1.1 s and fades to zero at 1.3 s, the end of its
            // life.
            Fx.SetLine(gap, YamiColors.Dark, t < 1.1f ? 1f : Mathf.Clamp01(1f - (t - 1.1f) / 0.2f), width);

            lipA.SetPosition(0, start + view * width * 0.5f);
            lipA.SetPosition(1, end + view * width * 0.5f);
            lipB.SetPosition(0, start - view * width * 0.5f);
            lipB.SetPosition(1, end - view * width * 0.5f);
            // The lips reach full alpha once spread passes about 0.83 and vanish outright after
            // 1.1 s.
            float lipFade = Mathf.Clamp01(spread * 1.2f) * (t < 1.1f ? 1f : 0f);
            Fx.SetLine(lipA, YamiColors.Edge, 0.9f * lipFade, 0.05f);
            Fx.SetLine(lipB, YamiColors.Pale, 0.7f * lipFade, 0.03f);

            // Shards spawn only while spread is above 0.2 and before 1 s, at random points along
            // the rift, flung sideways across the view.
            if (shards != null && spread > 0.2f && t < 1f && Random.value < 0.8f)
            {
                Vector3 at = start + dir * Random.Range(0f, range);
                Fx.Emit(shards, at, view * Random.Range(-1.5f, 1.5f) + Random.insideUnitSphere * 0.3f,
                    Random.Range(0.04f, 0.1f), 0.5f, YamiColors.Pale);
            }
        }
    }
}
