using System;
using System.Collections.Generic;
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using YAPYAP;

namespace JujutsuWand;

// ===========================================================================
// Six Eyes: a client-only teammate marker and a blink trail.
// ===========================================================================
internal class TanjiroMarker : MonoBehaviour
{
    /// <summary>
    /// Style 0 holds three rings, style 1 the needle and then the eye, any other style a single
    /// halo.
    /// </summary>
    readonly List<LineRenderer> lines = new List<LineRenderer>();
    Transform follow;
    Vector3 fixedAt;
    Color color;
    int style;
    float until, t, phase;

    // style 0 ring, 1 needle, anything else halo. Give a transform to follow it, or a point to stay put.
    public static void Add(Transform follow, Vector3 at, Color color, int style, float seconds)
    {
        if (Fx.LineMaterial == null) return;
        var go = new GameObject("MOD_W11Marker");

        var m = go.AddComponent<TanjiroMarker>();
        m.follow = follow;
        m.fixedAt = at;
        m.color = color;
        m.style = style;
        m.until = Time.time + seconds;
        // A random phase keeps markers that are spawned together from pulsing in step.
        m.phase = UnityEngine.Random.value * 6f;

        int pieces = style == 1 ? 2 : style == 0 ? 3 : 1;
        for (int i = 0; i < pieces; i++)
        {
            // The needle is a two-point open line. Rings and halos use 32 looped points that
            // Circle moves each frame.
            var lr = NoelleKit.Line(go.transform, "l" + i, style == 1 ? 2 : 32, style != 1);
            lr.sharedMaterial = Fx.SoftLine;
            m.lines.Add(lr);
        }

        // A round starting or ending clears the marker.
        RoundEvents.Started += m.Kill;
        RoundEvents.Ended += m.Kill;
    }

    void Kill()
    {
        // Unity's null check skips a marker that is already destroyed but whose handler has not
        // yet been removed.
        if (this != null) Destroy(gameObject);
    }

    void Update()
    {
        t += Time.deltaTime;
        // If the followed transform is gone, the marker falls back to fixedAt. A zero fixedAt
        // counts as no point, so the marker ends.
        if (Time.time >= until || (follow == null && fixedAt == Vector3.zero))
        {
            Destroy(gameObject);
            return;
        }

        var at = follow != null ? follow.position : fixedAt;
        // Fades in over the first 0.3 s and out over the last 0.8 s. For example, 0.4 s left gives
        // 0.5.
        float fade = Mathf.Clamp01((until - Time.time) / 0.8f) * Mathf.Clamp01(t / 0.3f);

        switch (style)
        {
        case 0: // ring that expands and burns out, looping
            for (int i = 0; i < lines.Count; i++)
            {
                // Each ring is offset by 1/count of the cycle, so the three are evenly staggered.
                // One cycle takes 1.25 s, and alpha falls as the ring widens.
                float p = Mathf.Repeat(t * 0.8f + phase + i / (float)lines.Count, 1f);
                NoelleKit.Circle(lines[i], at + Vector3.up * 1.0f, Mathf.Lerp(0.3f, 1.6f, p), Vector3.right, Vector3.forward);
                Fx.SetLine(lines[i], color, fade * (1f - p), 0.05f);
            }
            break;
        case 1: // needle pointing down at the target, then a small eye under it
            float bob = Mathf.Sin(t * 4f + phase) * 0.15f;
            lines[0].SetPosition(0, at + Vector3.up * 0.2f);
            lines[0].SetPosition(1, at + Vector3.up * (2.6f + bob));
            Fx.SetLine(lines[0], color, fade * 0.8f, 0.08f);
            NoelleKit.Circle(lines[1], at + Vector3.up * 0.1f, 0.5f + bob, Vector3.right, Vector3.forward);
            Fx.SetLine(lines[1], color, fade * 0.6f, 0.04f);
            break;
        default: // halo that pulses
            NoelleKit.Circle(lines[0], at + Vector3.up * 1.0f, 0.9f + Mathf.Sin(t * 3f + phase) * 0.1f, Vector3.right, Vector3.forward, t);
            Fx.SetLine(lines[0], color, fade * 0.85f, 0.07f);
            break;
        }
    }

    /// <summary>
    /// Every way the marker ends passes through here, including timing out, so the round handlers
    /// never outlive it.
    /// </summary>
    void OnDestroy()
    {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
    }
}

// The blink path, left hanging in the air for a moment. Cursed energy hanging where he was.
internal class TanjiroTrail : NoelleFxBase
{
    LineRenderer lr;
    ParticleSystem wisps;
    Vector3[] pts;
    Color color;

    public static void Show(Vector3 from, Vector3 to, Color color, float seconds)
    {
        if (Fx.LineMaterial == null) return;
        // With no path found, the trail is a straight line between the two points.
        var corners = TanjiroShared.Path(from, to) ?? new[] { from, to };
        new GameObject("MOD_W11Trail").AddComponent<TanjiroTrail>().Init(corners, color, seconds);
    }

    void Init(Vector3[] corners, Color c, float seconds)
    {
        life = seconds;
        color = c;

        pts = new Vector3[corners.Length];
        for (int i = 0; i < corners.Length; i++) pts[i] = corners[i] + Vector3.up * 0.15f;

        lr = NoelleKit.Line(transform, "trail", pts.Length, false);
        lr.SetPositions(pts);

        // A few wisps drifting up off it. Purely cosmetic, one small pool for the whole path.
        wisps = Fx.NewParticles(transform, "wisps", 200, -0.05f);
        Hook();
    }

    protected override void Tick(float k)
    {
        // Fades in over 0.5 s and out over the last 1 s of its life.
        float fade = Mathf.Clamp01(t / 0.5f) * Mathf.Clamp01((life - t) / 1.0f);
        Fx.SetLine(lr, color, fade * (0.55f + 0.2f * Mathf.Sin(t * 3f)), 0.12f);

        // Roughly every other tick emits one wisp. At least two points are needed to have a
        // segment.
        if (wisps == null || pts.Length < 2 || UnityEngine.Random.value > 0.5f) return;

        // Scatter a few along the path instead of spawning them all at the start.
        int seg = UnityEngine.Random.Range(0, pts.Length - 1);
        var at = Vector3.Lerp(pts[seg], pts[seg + 1], UnityEngine.Random.value);
        Fx.Emit(wisps, at + UnityEngine.Random.insideUnitSphere * 0.2f,
                Vector3.up * 0.4f + UnityEngine.Random.insideUnitSphere * 0.2f,
                UnityEngine.Random.Range(0.05f, 0.12f), 1.2f, color);
    }
}
