/*
 * Draws a short-lived lightning strike: Init picks the endpoints, sizes the point arrays by
 * distance, and builds the bolt lines, four forks, two lights and a spark burst, then draws once
 * at full strength. Update re-jags every path about every 0.05 s and fades line opacity and light
 * intensity with a linear falloff and a random flicker. At Life it zeroes everything once, and 0.8
 * s later it destroys the object. Init must run before the first Update, because Rebuild and Apply
 * use the renderers and arrays it creates.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// Lightning Bolt: a jagged stroke from the caster to the target, plus one
    /// from the sky above the target, with forks and a hard flash, gone in
    /// half a second.
    internal class LightningFx : MonoBehaviour
    {
        /// <summary>
        /// Visible life in seconds; the object itself is destroyed at Life + 0.8 = 1.3 s.
        /// </summary>
        private const float Life = 0.5f;
        private Vector3 from, to, sky;
        private Vector3[] mainPts, skyPts;
        private LineRenderer glow, core, skyGlow, skyCore;
        private Light flash, tipFlash;
        /// <summary>
        /// t counts seconds since spawn; nextJitter holds the Time.time of the next re-jag and
        /// starts at 0, so the first Update rebuilds at once.
        /// </summary>
        private float t, nextJitter;
        /// <summary>
        /// Makes the zeroing Apply(0, 0) run on one frame only.
        /// </summary>
        private bool linesOff;
        /// <summary>
        /// Scratch buffer of five points that Rebuild reuses for every fork.
        /// </summary>
        private readonly Vector3[] forkPts = new Vector3[5];
        private readonly List<LineRenderer> forks = new List<LineRenderer>();

        public void Init(Vector3 from, Vector3 to, bool fromSky)
        {
            this.from = from; this.to = to;
            // The flash light is a child at local zero, so it sits on the target.
            transform.position = to;
            // The bolt starts where the sky meets whatever is above the
            // target, so it never reads as passing through a ceiling.
            sky = fromSky
                ? to + Vector3.up * SkyHeight(to) + new Vector3(UnityEngine.Random.Range(-1.2f, 1.2f), 0f, UnityEngine.Random.Range(-1.2f, 1.2f))
                : to;

            // One segment per 0.7 m, clamped to 6..48, plus one for the end point: a 10 m bolt
            // gives ceil(14.29) = 15 segments and 16 points.
            mainPts = new Vector3[Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(from, to) / 0.7f), 6, 48) + 1];
            // Without fromSky, sky equals to, so the distance is 0 and the clamp still gives 5
            // segments (6 points); those lines are disabled just below.
            skyPts = new Vector3[Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(sky, to) / 0.7f), 5, 32) + 1];

            glow = NewBolt("glow", Fx.SoftLine, mainPts.Length);
            core = NewBolt("core", Fx.LineMaterial, mainPts.Length);
            skyGlow = NewBolt("skyGlow", Fx.SoftLine, skyPts.Length);
            skyCore = NewBolt("skyCore", Fx.LineMaterial, skyPts.Length);
            if (!fromSky)
            {
                skyGlow.enabled = false;
                skyCore.enabled = false;
            }
            // Four forks: in Rebuild the even-numbered ones branch off the main bolt and the
            // odd-numbered ones off the sky bolt.
            for (int i = 0; i < 4; i++) forks.Add(NewBolt("fork", Fx.LineMaterial, forkPts.Length));

            var g = new GameObject("flash");
            g.transform.SetParent(transform, false);
            flash = Fx.AddLight(g, new Color(1f, 0.92f, 0.55f), 14f);

            // A second light where the bolt leaves the caster.
            var tip = new GameObject("tipFlash");
            tip.transform.SetParent(transform, false);
            tip.transform.position = from;
            tipFlash = Fx.AddLight(tip, new Color(1f, 0.92f, 0.55f), 5f);

            ParticleSystem ps = Fx.NewParticles(transform, "sparks", 120, 1.2f);
            for (int i = 0; i < 50; i++)
            {
                Vector3 vel = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 8f) + Vector3.up * 2f;
                Fx.Emit(ps, to, vel, UnityEngine.Random.Range(0.05f, 0.13f), UnityEngine.Random.Range(0.25f, 0.7f),
                        UnityEngine.Random.value < 0.5f ? Fx.BoltGlow : Fx.BoltCore);
            }
            Fx.Shake(to, 14f, 0.35f);
            Rebuild();
            Apply(1f, 1f);
        }

        private static float SkyHeight(Vector3 p)
        {
            // The ray starts 0.3 m up and checks all layers, ignoring triggers. A hit 3 m away
            // returns 3.2, which puts the bolt's start 0.1 m below the surface that was hit;
            // nothing within 14 m returns 14.
            if (Physics.Raycast(p + Vector3.up * 0.3f, Vector3.up, out RaycastHit hit, 14f, ~0, QueryTriggerInteraction.Ignore))
                return Mathf.Max(1.5f, hit.distance + 0.2f);
            return 14f;
        }

        private LineRenderer NewBolt(string name, Material mat, int points)
        {
            var l = Fx.NewLine(transform, name);
            l.sharedMaterial = mat;
            l.positionCount = points;
            l.numCapVertices = 0;
            l.numCornerVertices = 1;
            return l;
        }

        private void Rebuild()
        {
            // The jag amplitude grows with length: 10 m gives 0.35, and the range is clamped to
            // 0.12..0.55.
            float amp = Mathf.Clamp(Vector3.Distance(from, to) * 0.035f, 0.12f, 0.55f);
            Fx.Jagged(mainPts, from, to, amp);
            glow.SetPositions(mainPts);
            core.SetPositions(mainPts);
            Fx.Jagged(skyPts, sky, to, 0.45f);
            skyGlow.SetPositions(skyPts);
            skyCore.SetPositions(skyPts);
            for (int i = 0; i < forks.Count; i++)
            {
                Vector3[] src = i % 2 == 0 ? mainPts : skyPts;
                // The integer Range excludes its max, so forks start on interior points only: with
                // 6 points, indices 1..4. Max(2, ...) keeps the range non-empty.
                Vector3 start = src[UnityEngine.Random.Range(1, Mathf.Max(2, src.Length - 1))];
                // Fork direction is biased downward, and fork length is 0.6..1.6 m.
                Vector3 end = start + (UnityEngine.Random.onUnitSphere + Vector3.down * 0.3f).normalized
                                        * UnityEngine.Random.Range(0.6f, 1.6f);
                Fx.Jagged(forkPts, start, end, 0.15f);
                forks[i].SetPositions(forkPts);
            }
        }

        /// <summary>
        /// k is the fade and flicker a momentary dim; the glow widths also narrow with k, from 0.5
        /// to 0.3 on the main bolt and from 0.7 to 0.42 on the sky bolt.
        /// </summary>
        private void Apply(float k, float flicker)
        {
            float a = k * flicker;
            Fx.SetLine(glow, Fx.BoltGlow, 0.75f * a, 0.5f * (0.6f + 0.4f * k));
            Fx.SetLine(core, Fx.BoltCore, a, 0.07f);
            Fx.SetLine(skyGlow, Fx.BoltGlow, 0.75f * a, 0.7f * (0.6f + 0.4f * k));
            Fx.SetLine(skyCore, Fx.BoltCore, a, 0.1f);
            foreach (var f in forks) Fx.SetLine(f, Fx.BoltGlow, 0.85f * a, 0.035f);
            if (flash != null) flash.intensity = 14f * a;
            if (tipFlash != null) tipFlash.intensity = 5f * a;
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life + 0.8f) { Destroy(gameObject); return; }
            if (t >= Life)
            {
                if (!linesOff) { linesOff = true; Apply(0f, 0f); }
                return;
            }
            // Uses Time.time, not t, so the re-jag rate stays the same whatever the frame rate.
            if (Time.time >= nextJitter)
            {
                Rebuild();
                nextJitter = Time.time + 0.05f; // ~20 Hz: sharp but not fully dead
            }
            // Linear fade: at t = 0.25, k = 0.5.
            float k = 1f - t / Life;
            // Each frame has a 20% chance of dropping to 30% brightness.
            Apply(k, UnityEngine.Random.value < 0.2f ? 0.3f : 1f);
        }
    }
}
