/*
 * Draws a short-lived lightning strike. Init picks the endpoints and an optional sky point above
 * the target, sizes the point arrays and builds the line renderers, lights and a spark burst, then
 * draws the first frame. Update re-jitters the shapes every 0.05 s through Rebuild and fades them
 * through Apply, which drives every line alpha and both light intensities from one factor. The
 * point arrays are reused on each rebuild, so the lengths fixed in Init must match each renderer's
 * position count. After Life the lines and lights are zeroed once, and the object is destroyed 0.8
 * s later.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// An actual lightning bolt — a jittered polyline re-seeded every ~50 ms — flashed along a vertical
    /// (or sky-to-surface) line over the zap window, with a bright core worm, a soft glow worm, short
    /// forks, a point light and a burst of sparks at the strike.
    /// </summary>
    class LightningFx : MonoBehaviour
    {
        /// <summary>
        /// Seconds the bolt is visible; Update keeps the object alive 0.8 s past this so the sparks
        /// can finish.
        /// </summary>
        const float Life = 0.5f;

        Vector3 from, to, sky;
        Vector3[] mainPts, skyPts;
        LineRenderer glow, core, skyGlow, skyCore;
        readonly List<LineRenderer> forks = new List<LineRenderer>();
        readonly Vector3[] forkPts = new Vector3[5];
        Light flash, tipFlash;
        float t, nextJitter;
        bool linesOff;

        public void Init(Vector3 from, Vector3 to, bool fromSky)
        {
            this.from = from;
            this.to = to;
            transform.position = to;
            // With fromSky, the second bolt starts above the target at the ceiling-limited height,
            // shifted up to 1.2 units sideways; otherwise sky equals to, a zero-length bolt whose
            // renderers are disabled below.
            sky = fromSky
                ? to + Vector3.up * SkyHeight(to)
                     + new Vector3(Random.Range(-1.2f, 1.2f), 0f, Random.Range(-1.2f, 1.2f))
                : to;

            // One segment per 0.7 units, clamped, plus one point for the end: a 10-unit bolt gives
            // ceil(14.3) = 15 segments and 16 points, while a 1-unit bolt is raised to 6 segments
            // and 7 points.
            mainPts = new Vector3[Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(from, to) / 0.7f), 6, 48) + 1];
            skyPts = new Vector3[Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(sky, to) / 0.7f), 5, 32) + 1];
            // Two-layer bolt: a wide soft glow under a thin bright core.
            glow = NewBolt("glow", Fx.SoftLine, mainPts.Length);
            core = NewBolt("core", Fx.LineMaterial, mainPts.Length);
            skyGlow = NewBolt("skyGlow", Fx.SoftLine, skyPts.Length);
            skyCore = NewBolt("skyCore", Fx.LineMaterial, skyPts.Length);
            if (!fromSky)
            {
                skyGlow.enabled = false;
                skyCore.enabled = false;
            }
            // Rebuild alternates these four forks by index, with even ones on the main bolt and
            // odd ones on the sky bolt.
            for (int i = 0; i < 4; i++)
                forks.Add(NewBolt("fork", Fx.LineMaterial, forkPts.Length));

            var lg = new GameObject("flash");
            lg.transform.SetParent(transform, false);
            flash = Fx.AddLight(lg, new Color(1f, 0.92f, 0.55f), 14f);

            var tg = new GameObject("tipFlash");
            tg.transform.SetParent(transform, false);
            tg.transform.position = from;
            tipFlash = Fx.AddLight(tg, new Color(1f, 0.92f, 0.55f), 5f);

            // Burst of sparks at the strike point.
            var sparks = Fx.NewParticles(transform, "sparks", 120, 1.2f);
            for (int i = 0; i < 50; i++)
            {
                var dir = Random.onUnitSphere * Random.Range(2f, 8f) + Vector3.up * 2f;
                Fx.Emit(sparks, to, dir, Random.Range(0.05f, 0.13f), Random.Range(0.25f, 0.7f),
                        Random.value < 0.5f ? Fx.BoltGlow : Fx.BoltCore);
            }
            Fx.Shake(to, 14f, 0.35f);

            // Shapes and fully lights the bolt at once, so it is drawn before the first Update.
            Rebuild();
            Apply(1f, 1f);
        }

        /// <summary>
        /// Casts 14 units up from just above the strike, on all layers but ignoring triggers; a
        /// ceiling 5 units up gives 5.2, never less than 1.5, and open sky gives the full 14.
        /// </summary>
        static float SkyHeight(Vector3 p)
        {
            if (Physics.Raycast(p + Vector3.up * 0.3f, Vector3.up, out var hit, 14f,
                                ~0, QueryTriggerInteraction.Ignore))
                return Mathf.Max(1.5f, hit.distance + 0.2f);
            return 14f;
        }

        LineRenderer NewBolt(string name, Material mat, int points)
        {
            var lr = Fx.NewLine(transform, name);
            lr.sharedMaterial = mat;
            lr.positionCount = points;
            // Crisp corners: no rounded caps.
            lr.numCapVertices = 0;
            lr.numCornerVertices = 1;
            return lr;
        }

        void Rebuild()
        {
            float d = Vector3.Distance(from, to);
            Fx.Jagged(mainPts, from, to, Mathf.Clamp(d * 0.035f, 0.12f, 0.55f));
            glow.SetPositions(mainPts);
            core.SetPositions(mainPts);
            Fx.Jagged(skyPts, sky, to, 0.45f);
            skyGlow.SetPositions(skyPts);
            skyCore.SetPositions(skyPts);

            // Branch forks off random points of the bolts.
            for (int i = 0; i < forks.Count; i++)
            {
                var path = i % 2 == 0 ? mainPts : skyPts;
                // Picks an interior point, index 1 up to Length-2; Max(2, ...) keeps the range
                // non-empty. Without a sky bolt, odd forks still use skyPts, which then start and
                // end at the target.
                var start = path[Random.Range(1, Mathf.Max(2, path.Length - 1))];
                // Forks lean slightly downward and reach 0.6 to 1.6 units.
                var end = start + (Random.onUnitSphere + Vector3.down * 0.3f).normalized * Random.Range(0.6f, 1.6f);
                Fx.Jagged(forkPts, start, end, 0.15f);
                forks[i].SetPositions(forkPts);
            }
        }

        /// <summary>
        /// k is the fade from 1 to 0 over Life and flicker a random dip; their product sets every
        /// alpha and light intensity, while glow width follows k alone and narrows to 60% of full
        /// width at k = 0.
        /// </summary>
        void Apply(float k, float flicker)
        {
            float a = k * flicker;
            Fx.SetLine(glow, Fx.BoltGlow, 0.75f * a, 0.5f * (0.6f + 0.4f * k));
            Fx.SetLine(core, Fx.BoltCore, a, 0.07f);
            Fx.SetLine(skyGlow, Fx.BoltGlow, 0.75f * a, 0.7f * (0.6f + 0.4f * k));
            Fx.SetLine(skyCore, Fx.BoltCore, a, 0.1f);
            foreach (var fk in forks)
                Fx.SetLine(fk, Fx.BoltGlow, 0.85f * a, 0.035f);
            if (flash != null)
                flash.intensity = 14f * a;
            if (tipFlash != null)
                tipFlash.intensity = 5f * a;
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t >= Life + 0.8f)
            {
                Destroy(gameObject);
                return;
            }
            if (t >= Life)
            {
                // Line gone, sparks and afterglow remain.
                if (!linesOff)
                {
                    // Zeroes the lines and lights once; later frames return early without
                    // rewriting them.
                    linesOff = true;
                    Apply(0f, 0f);
                }
                return;
            }
            // Rebuilds at most every 0.05 s, so the shape jumps in steps; nextJitter starts at 0,
            // so the first Update rebuilds again.
            if (Time.time >= nextJitter)
            {
                Rebuild();
                nextJitter = Time.time + 0.05f;
            }
            // At t = 0.25 the fade is 0.5, and on about one frame in five the flicker drops it to
            // 0.15.
            Apply(1f - t / Life, Random.value < 0.2f ? 0.3f : 1f);
        }
    }
}
