/*
 * Four short-lived Grimmjow effects, each a MonoBehaviour set up by Init and animated in its own
 * Update until it destroys its GameObject. GrimmjowCeroFx grows a ball at the start point for the
 * charge time, then fires exactly once: it plays the impact sound, spawns a burst at the end point
 * and draws a beam that fades over 0.55 seconds. It also dies when a round starts or ends.
 * GrimmjowClawFx draws five slashes that extend in 0.3 seconds and fade by one second.
 * GrimmjowSonarFx races three staggered rings out to a radius, and GrimmjowMarkFx keeps a pillar
 * over a pawn until its time runs out.
 */
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal class GrimmjowCeroFx : MonoBehaviour
{
    private Vector3 start, end;
    /// <summary>
    /// charge is the growth time, and width scales the ball, the crackle spread and both beam
    /// widths.
    /// </summary>
    private float charge, width;
    private FMODUnity.EventReference impact;
    private Color edge, core;
    /// <summary>
    /// Counts charge time, then is reset to zero at firing so it counts beam time.
    /// </summary>
    private float t;
    private bool fired;
    private Transform ball;
    private Material ballMat;
    private LineRenderer sheath, beamCore;
    private readonly List<LineRenderer> crackles = new();

    public void Init(Vector3 start, Vector3 end, float charge, float width, FMODUnity.EventReference impact, Color edge, Color core)
    {
        this.start = start; this.end = end; this.charge = charge; this.width = width;
        this.impact = impact; this.edge = edge; this.core = core;
        transform.position = start;

        // This material belongs to the component and is destroyed in OnDestroy.
        ballMat = Fx.Tinted(new Color(edge.r, edge.g, edge.b, 0.85f));
        ball = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.05f, Vector3.zero, ballMat).transform;
        sheath = OrihimeKit.Line(transform, "sheath", 2, false);
        beamCore = OrihimeKit.Line(transform, "core", 2, false);
        sheath.enabled = false; beamCore.enabled = false;
        for (var i = 0; i < 4; i++)
            crackles.Add(OrihimeKit.Line(transform, "crackle" + i, 5, false));

        // Both subscriptions are removed in OnDestroy, so a destroyed effect does not stay in the
        // event lists.
        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    /// <summary>
    /// Unity's null comparison skips an object that is already destroyed.
    /// </summary>
    private void Kill() { if (this != null) Destroy(gameObject); }

    private void Update()
    {
        t += Time.deltaTime;
        if (!fired)
        {
            // the charge: a small ball growing, crackles around it jumping every frame
            var grow = charge > 0f ? Mathf.Clamp01(t / charge) : 1f;
            ball.localScale = Vector3.one * Mathf.Lerp(0.05f, width * 0.9f, grow);
            foreach (var c in crackles)
            {
                for (var i = 0; i < 5; i++)
                    c.SetPosition(i, start + Random.insideUnitSphere * width * 0.7f * grow);
                Fx.SetLine(c, core, 0.8f, 0.02f);
            }
            if (grow >= 1f)
            {
                // fired stays true from here, so the sound and burst happen once, and resetting t
                // starts the beam fade from zero.
                fired = true; t = 0f;
                sheath.enabled = true; beamCore.enabled = true;
                Fx.PlaySound(impact, end);
                OrihimeBurstFx.Spawn(end, width * 1.5f, core, edge, 0.5f);  // the hole where it burns
            }
            // Returning here keeps the beam from being drawn on the frame it fires.
            return;
        }

        // the shot: the beam burns out over 0.55s.
        var f = t / 0.55f;
        if (f >= 1f) { Destroy(gameObject); return; }
        // Crackles are switched off on every beam frame, not just the first.
        foreach (var c in crackles) c.enabled = false;
        ball.localScale = Vector3.one * width * 0.9f * (1f - f);
        var flicker = 1f + Mathf.Sin(t * 50f) * 0.1f;
        sheath.SetPosition(0, start); sheath.SetPosition(1, end);
        beamCore.SetPosition(0, start); beamCore.SetPosition(1, end);
        // The sheath is 2 × width and the core 0.8 × width, each narrowing to half by the end with
        // a ±10% flicker. For width 0.3 at f 0.5, the sheath is 0.45 before flicker.
        Fx.SetLine(sheath, edge, 0.85f * (1f - f), width * 2f * flicker * (1f - f * 0.5f));
        Fx.SetLine(beamCore, core, 1f - f, width * 0.8f * flicker * (1f - f * 0.5f));
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
        if (ballMat != null) Destroy(ballMat);
    }
}

// five curved slashes fanning out in front of the chest, over a second
internal class GrimmjowClawFx : MonoBehaviour
{
    private Vector3 chest, fwd, right;
    private float len, width, t;
    private readonly LineRenderer[] claws = new LineRenderer[5];
    private ParticleSystem bits;

    public void Init(Vector3 chest, Vector3 fwd, float len, float width)
    {
        this.chest = chest; this.fwd = fwd; this.len = len; this.width = width;
        // right is horizontal and perpendicular to fwd, and is used to fan the claws sideways.
        right = Vector3.Cross(Vector3.up, fwd).normalized;
        for (var i = 0; i < 5; i++)
            claws[i] = OrihimeKit.Line(transform, "claw" + i, 12, false);  // curved slash, two bends of detail
        bits = Fx.NewParticles(transform, "bits", 200, 0f);
    }

    private void Update()
    {
        t += Time.deltaTime;
        const float life = 1f;
        if (t >= life) { Destroy(gameObject); return; }
        var grow = Mathf.Clamp01(t / 0.3f);                    // the slashes strike outward in the first 0.3s
        // For example, at t 0.65 alpha is 0.5, and it reaches 0 at t 1.
        var alpha = t < 0.3f ? 1f : 1f - (t - 0.3f) / 0.7f;    // then fade out
        for (var i = 0; i < 5; i++)
        {
            // Claws sit at -0.5, -0.25, 0, 0.25 and 0.5 of width, and the outer ones start 0.3 up.
            var side = (i - 2f) / 4f * width;
            var rise = 0.15f * Mathf.Abs(i - 2);  // outer claws sit higher
            var line = claws[i];
            for (var p = 0; p < 12; p++)
            {
                // u only runs up to grow, so during the strike each slash reaches part way. Points
                // start 0.6 ahead of the chest, widen from half to full side offset with a sine
                // bow, and drop 0.4 at the tip.
                var u = p / 11f * grow;
                line.SetPosition(p, chest + fwd * (0.6f + u * len) + right * (side * (0.5f + u * 0.5f) + Mathf.Sin(u * Mathf.PI) * side * 0.15f) + Vector3.up * (rise - u * 0.4f));
            }
            // Even claws are blue and odd ones white, and the line width halves after the strike.
            Fx.SetLine(line, i % 2 == 0 ? Fx.GrimmjowBlue : Color.white, alpha, 0.09f * (t < 0.3f ? 1f : 0.5f));
            // During the strike each claw has a 60% chance per frame to shed a bit from its tip
            // point.
            if (t < 0.3f && Random.value < 0.6f)
                Fx.Emit(bits, line.GetPosition(11), fwd * 2f + Random.insideUnitSphere, Random.Range(0.04f, 0.09f), 0.4f, Fx.GrimmjowBlue);
        }
    }
}

// three staggered rings expanding from the caster's feet
internal class GrimmjowSonarFx : MonoBehaviour
{
    private float radius, t;
    private readonly LineRenderer[] rings = new LineRenderer[3];

    public void Init(Vector3 at, float radius)
    {
        transform.position = at + Vector3.up * 0.3f;
        this.radius = radius;
        for (var i = 0; i < 3; i++)
            rings[i] = OrihimeKit.Line(transform, "ring" + i, 64, true);
    }

    private void Update()
    {
        t += Time.deltaTime;
        // The third ring starts at 0.6 and finishes at 1.8, so by 1.9 all are done.
        if (t > 1.9f) { Destroy(gameObject); return; }
        // three rings, staggered, each racing out to true range over ~1.2s
        for (var i = 0; i < 3; i++)
        {
            // Ring i starts at i × 0.3. At t 0.9, ring 1 has f 0.5, so it is at half radius with
            // alpha 0.45.
            var f = Mathf.Clamp01((t - i * 0.3f) / 1.2f);
            // Rings are hidden before they start and once they reach full radius.
            rings[i].enabled = f > 0f && f < 1f;
            if (!rings[i].enabled) continue;
            OrihimeKit.Ring(rings[i], transform.position, Vector3.right, Vector3.forward, radius * f);
            Fx.SetLine(rings[i], Fx.GrimmjowBlue, (1f - f) * 0.9f, 0.1f);
        }
    }
}

// a light pillar over a marked target so you can see where he is running
internal class GrimmjowMarkFx : MonoBehaviour
{
    private Pawn pawn;
    private float until;
    private LineRenderer pillar;

    public void Init(Pawn pawn, float seconds)
    {
        this.pawn = pawn;
        until = Time.time + seconds;
        pillar = Fx.NewLine(transform, "pillar");
        // This material is destroyed in OnDestroy along with the effect.
        pillar.sharedMaterial = MinatoOverlay.Make(Color.white);
    }

    private void Update()
    {
        if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
        var at = pawn.transform.position;
        pillar.SetPosition(0, at + Vector3.up * 0.2f);
        pillar.SetPosition(1, at + Vector3.up * 2.4f);
        // The pillar runs from 0.2 to 2.4 above the pawn, with alpha 0.7 fading over its last
        // second.
        Fx.SetLine(pillar, Fx.GrimmjowBlue, Mathf.Clamp01((until - Time.time) / 1f) * 0.7f, 0.08f);
    }

    private void OnDestroy()
    {
        if (pillar != null && pillar.sharedMaterial != null) Destroy(pillar.sharedMaterial);
    }
}
