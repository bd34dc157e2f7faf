using System;
using HarmonyLib;
using Mirror;
using UnityEngine;
using Random = UnityEngine.Random;

namespace JujutsuWand
{

/// <summary>
/// Shared palette for the water and sun effects.
/// </summary>
internal static class TanjiroColors
{
    public static readonly Color Water = new Color(0.25f, 0.6f, 1f, 1f);
    public static readonly Color Foam = new Color(0.85f, 0.95f, 1f, 1f);
    public static readonly Color Deep = new Color(0.08f, 0.25f, 0.65f, 1f);
    public static readonly Color Sun = new Color(1f, 0.85f, 0.35f, 1f);
    public static readonly Color Flame = new Color(1f, 0.42f, 0.08f, 1f);
    public static readonly Color Ember = new Color(0.85f, 0.15f, 0.03f, 1f);
}

// A globe of churning water rolls down the street like a boulder, flinging
// spray.
internal class TanjiroWheelFx : NoelleFxBase
{
    private Vector3 start;
    private Vector3 end;
    private float roll;
    private LineRenderer rim;
    private LineRenderer inner;
    private ParticleSystem spray;
    private Vector3 fwd;

    public void Init(Vector3 start, Vector3 end, float seconds)
    {
        this.start = start + Vector3.up * 1.1f;
        // Lifted 1.1 m, so a rim of radius 1.05 clears the street by 5 cm.
        this.end = end + Vector3.up * 1.1f;
        this.roll = seconds;
        // The extra 0.45 s is the fade after arrival. With 2 s of rolling, life is 2.45, and `f`
        // stays 1 until 2.0 and reaches 0 at 2.45.
        life = seconds + 0.45f;
        fwd = NoelleKit.Flat(end - start);
        rim = NoelleKit.Line(transform, "rim", 40, true, true);
        inner = NoelleKit.Line(transform, "inner", 40, true, true);
        spray = Fx.NewParticles(transform, "spray", 300, 1.4f);
        Hook();
    }

    protected override void Tick(float k)
    {
        float p = Mathf.Clamp01(t / roll);
        Vector3 c = Vector3.Lerp(start, end, p);
        float f = Mathf.Clamp01((life - t) / 0.45f);
        // Turning about the travel direction so it reads as rolling.
        float spin = t * 18f;
        NoelleKit.Circle(rim, c, 1.05f, fwd, Vector3.up, spin, 0.12f, 6);
        NoelleKit.Circle(inner, c, 0.75f, fwd, Vector3.up, -spin * 0.7f, 0.08f, 4);
        Fx.SetLine(rim, TanjiroColors.Water, f, 0.18f);
        Fx.SetLine(inner, TanjiroColors.Foam, f * 0.8f, 0.07f);
        // Spray only while rolling, not during the fade at the end point.
        if (p < 1f)
        {
            for (int i = 0; i < 6; i++)
            {
                float a = Random.value * Mathf.PI * 2f;
                // Points on the rim circle in the vertical plane of travel, at the rim's 1.05
                // radius.
                Vector3 o = c + (fwd * Mathf.Cos(a) + Vector3.up * Mathf.Sin(a)) * 1.05f;
                // Flung outward at 2.1 m/s plus 1 m/s upward.
                Fx.Emit(spray, o, (o - c) * 2f + Vector3.up, Random.Range(0.05f, 0.14f), Random.Range(0.3f, 0.6f),
                        Random.value < 0.6f ? TanjiroColors.Water : TanjiroColors.Foam);
            }
        }
    }
}

// One shearing blade of water sweeping up out of the street; blades with
// neighbouring indices lean opposite ways, and each fades within half a second.
internal class TanjiroTideFx : NoelleFxBase
{
    private LineRenderer arc;
    private LineRenderer edge;
    private Vector3 at;
    private Vector3 fwd;
    private float tilt;
    private ParticleSystem drops;

    public void Init(Vector3 at, Vector3 dir, int index)
    {
        this.at = at;
        fwd = NoelleKit.Flat(dir);
        // Alternating lean, so a row of blades reads as water and not as a fence.
        tilt = (index % 2 == 0 ? 1f : -1f) * (20f + (index % 3) * 15f);
        // Matches the fade below, which holds full until 0.15 s and reaches zero at 0.45 s.
        life = 0.45f;
        arc = NoelleKit.Line(transform, "arc", 18, false, true);
        edge = NoelleKit.Line(transform, "edge", 18, false, true);
        drops = Fx.NewParticles(transform, "drops", 80, 1.2f);
        Hook();
    }

    protected override void Tick(float k)
    {
        // The arc sweeps around `at`, its plane tilted by `tilt` about the
        // direction of the cast.
        Vector3 up = Vector3.Cross(Vector3.up, fwd);
        Quaternion rot = Quaternion.AngleAxis(tilt, fwd);
        Vector3 reach = rot * up;
        Vector3 lift = rot * Vector3.up;
        // The sweep opens over the first 0.18 s.
        float rise = Mathf.Clamp01(t / 0.18f);
        for (int i = 0; i < arc.positionCount; i++)
        {
            float u = (float)i / (arc.positionCount - 1);
            // The arc spans ±1.3 rad. Halfway through opening (rise 0.5) it only reaches from -1.3
            // to 0, with all points packed into that half.
            float angle = Mathf.Lerp(-1.3f, 1.3f, u * rise);
            // Pulled 0.6 back, so the arc's middle reaches 0.8 m ahead of `at` (1.4 - 0.6).
            Vector3 p = at - fwd * 0.6f
                        + (reach * Mathf.Sin(angle) + fwd * Mathf.Cos(angle)) * 1.4f
                        + lift * Mathf.Sin(u * 9f + t * 20f) * 0.06f;
            arc.SetPosition(i, p);
            // The edge is a second pass offset along the blade's lifted side, so
            // it reads as the crest of the sheet.
            edge.SetPosition(i, p + lift * 0.12f);
        }
        float f = 1f - Mathf.Clamp01((t - 0.15f) / 0.3f);
        Fx.SetLine(arc, TanjiroColors.Water, f, 0.2f);
        Fx.SetLine(edge, TanjiroColors.Foam, f, 0.06f);
        // One drop per frame, only while the blade is still opening.
        if (t < 0.2f)
        {
            Fx.Emit(drops, arc.GetPosition(Random.Range(0, arc.positionCount)), fwd * 2f + Random.insideUnitSphere, 0.08f, 0.5f, TanjiroColors.Foam);
        }
    }
}

}
