/*
 * Draws a lightning beam that grows from a start point to an end point over a set travel time,
 * then bursts at the end point and removes itself. Init builds the lines, sparks and light and
 * calls Step once so the first frame is already drawn. Each Update advances the clock, redraws
 * through Step and calls Burst once the travel time has passed. The burstAt field is negative
 * until the burst and holds the burst time after it; Step switches from growing to fading on its
 * sign, and the object destroys itself 1.3 s after the burst.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// The Chidori: a white-hot line of lightning from the mage's hand out to where she aimed, a few trails
/// left behind it as it travels, a burst where it lands, then the spear disappears.
/// </summary>
internal class ChidoriBeamFx : MonoBehaviour
{
    /// <summary>
    /// Core and glow share the pts array of this many points, so both trace the same jagged path.
    /// </summary>
    private const int Points = 18;

    private Vector3 from, to;
    private float travel, radius;
    private FMODUnity.EventReference impact;
    private float t, burstAt = -1f;

    private LineRenderer core, glow, ring;
    private readonly List<LineRenderer> forks = new();
    private ParticleSystem sparks;
    private Light tipLight;

    private readonly Vector3[] pts = new Vector3[Points];
    private readonly Vector3[] fork = new Vector3[5];
    private float nextJitter;

    public void Init(Vector3 from, Vector3 to, float travel, float radius, EventReference impact)
    {
        this.from = from; this.to = to;
        this.travel = travel;
        // Clamped to 0.5..8; the burst ring reaches 1.5 times this and the zaps reach 1.4 times
        // it.
        this.radius = Mathf.Clamp(radius, 0.5f, 8f);
        this.impact = impact;

        core = Fx.NewLine(transform, "core");
        core.positionCount = Points;

        glow = Fx.NewLine(transform, "glow");
        glow.sharedMaterial = Fx.SoftLine;
        glow.positionCount = Points;

        for (int i = 0; i < 4; i++)
        {
            var f = Fx.NewLine(transform, "fork");
            f.sharedMaterial = Fx.SoftLine;
            f.positionCount = fork.Length;
            forks.Add(f);
        }

        ring = Fx.NewLine(transform, "ring");
        ring.sharedMaterial = Fx.SoftLine;
        ring.loop = true;
        ring.positionCount = 40;
        ring.enabled = false;

        sparks = Fx.NewParticles(transform, "sparks", 300, 0.6f);

        var tip = new GameObject("tip");
        tip.transform.SetParent(transform, false);
        tipLight = Fx.AddLight(tip, Fx.ChidoriBlue, 6f);

        Step();
    }

    private void Update()
    {
        t += Time.deltaTime;

        // Checked before Step, so the final frame is never redrawn; the 1.3 s leaves time for the
        // 0.3 s fade and the 0.35 s ring.
        if (burstAt >= 0f && t > burstAt + 1.3f) { Destroy(gameObject); return; }

        Step();

        // Runs after Step, so the frame where t reaches travel still draws the tip at the end
        // point.
        if (burstAt < 0f && t >= travel) Burst();
    }

    private void Step()
    {
        // After the burst p is pinned to 1 so the tip stays on the end point; fade falls from 1 to
        // 0 over 0.3 s, e.g. 0.15 s after the burst it is 0.5.
        float p = burstAt >= 0f ? 1f : Mathf.Clamp01(t / travel);
        Vector3 tip = Vector3.Lerp(from, to, p);
        float fade = burstAt < 0f ? 1f : 1f - Mathf.Clamp01((t - burstAt) / 0.3f);

        // The jagged shape is re-rolled about every 35 ms rather than every frame, while colour
        // and fade still update every frame.
        if (Time.time >= nextJitter)
        {
            nextJitter = Time.time + 0.035f;
            float dist = Vector3.Distance(from, tip);
            // Jitter grows with length: 0.06 plus 0.025 per metre, capped at 0.6, so a 10 m beam
            // gets 0.31.
            Fx.Jagged(pts, from, tip, Mathf.Min(0.6f, 0.06f + 0.025f * dist));
            core.SetPositions(pts);
            glow.SetPositions(pts);

            // On the first frame the tip sits on the start point, so a fixed forward avoids
            // normalizing a zero vector.
            var forward = (tip - from).sqrMagnitude > 0.0001f ? (tip - from).normalized : Vector3.forward;
            foreach (var f in forks)
            {
                // Random.Range with ints excludes the top, so forks start at indices 2 to 15 and
                // never at the ends.
                var start = pts[Random.Range(2, Points - 2)];
                // Adding half the beam direction biases each fork forward along the beam.
                var d = (Random.onUnitSphere + forward * 0.5f).normalized;
                Fx.Jagged(fork, start, start + d * Random.Range(0.4f, 1.1f), 0.12f);
                f.SetPositions(fork);
            }
        }

        Fx.SetLine(core, Color.white, fade, 0.05f);
        Fx.SetLine(glow, Fx.ChidoriBlue, 0.6f * fade, 0.3f);
        foreach (var f in forks) Fx.SetLine(f, Fx.ChidoriBlue, 0.8f * fade, 0.03f);

        if (tipLight != null)
        {
            tipLight.transform.position = tip;
            // The light jumps from 5 to 9 at the burst and then dims with fade.
            tipLight.intensity = (burstAt < 0f ? 5f : 9f) * fade;
        }

        // Three trail sparks per frame at the moving tip, only while travelling.
        if (burstAt < 0f && sparks != null)
            for (int i = 0; i < 3; i++)
                Fx.Emit(sparks, tip, Random.onUnitSphere * Random.Range(1f, 3f),
                        Random.Range(0.03f, 0.08f), Random.Range(0.15f, 0.3f),
                        Random.value < 0.5f ? Fx.ChidoriBlue : Color.white);

        if (burstAt >= 0f && ring != null)
        {
            // Over 0.35 s the ring grows from 0 to 1.5 times the radius while its alpha falls to 0
            // and its width from 0.22 to 0.02.
            float k = Mathf.Clamp01((t - burstAt) / 0.35f);
            Fx.Circle(ring, to + Vector3.up * 0.05f, Vector3.right, Vector3.forward, radius * 1.5f * k);
            Fx.SetLine(ring, Fx.ChidoriBlue, 1f - k, 0.2f * (1f - k) + 0.02f);
        }
    }

    private void Burst()
    {
        // Once burstAt is non-negative, Update never calls Burst again.
        burstAt = t;
        ring.enabled = true;

        for (int i = 0; i < 45; i++)
            Fx.Emit(sparks, to, Random.onUnitSphere * Random.Range(2f, 7f),
                    Random.Range(0.04f, 0.1f), Random.Range(0.3f, 0.6f),
                    Random.value < 0.5f ? Fx.ChidoriBlue : Color.white);

        for (int i = 0; i < 4; i++)
            Fx.Zap(to, to + Random.onUnitSphere * radius * 1.4f);

        Fx.PlaySound(impact, to);
        Fx.Shake(to, 12f, 0.3f);
    }
}
