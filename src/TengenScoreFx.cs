/*
 * Circles five notes 0.9 out from the feet position passed to Emit, alternating Gold and Gem. Each
 * note has a two-point Spark stem. Some calls also make a Gold emission near the feet.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand;

/// Gold and pink 3D notes orbiting the target.
internal class TengenScoreFx : DemonSlayerFollow
{
    private readonly List<Transform> notes = [];
    private readonly List<LineRenderer> stems = [];

    public void Init(YAPYAP.Pawn pawn, float seconds)
    {
        Begin(pawn, seconds, 60, -0.2f);
        for (int i = 0; i < 5; i++)
        {
            notes.Add(DemonSlayerKit.Shape(transform, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.14f, 0.1f, 0.1f),
                i % 2 == 0 ? TengenFx.Gold : TengenFx.Gem, mats).transform);
            stems.Add(DemonSlayerKit.Line(transform, "stem" + i, 2, false, false));
        }
    }

    protected override void Emit(Vector3 feet, float k)
    {
        // Stays 1 until k reaches 0.875 and drops to 0 at k 1; below 0.05 the notes are hidden.
        float fade = Mathf.Clamp01((1 - k) * 8f);
        for (int i = 0; i < notes.Count; i++)
        {
            // The notes are spaced evenly (72 degrees apart for five), and odd notes sit 0.3
            // higher.
            float ang = t * 1.6f + i * Mathf.PI * 2 / notes.Count;
            float bob = Mathf.Abs(Mathf.Sin(t * 6 + i));
            var p = feet + new Vector3(Mathf.Cos(ang) * 0.9f, 1.3f + bob * 0.25f + (i % 2) * 0.3f, Mathf.Sin(ang) * 0.9f);
            notes[i].position = p;
            notes[i].gameObject.SetActive(fade > 0.05f);
            stems[i].SetPosition(0, p + Vector3.right * 0.06f);
            stems[i].SetPosition(1, p + Vector3.right * 0.06f + Vector3.up * 0.3f);
            Fx.SetLine(stems[i], TengenFx.Spark, 0.9f * fade, 0.025f);
        }
        // Only about 15% of calls reach Fx.Emit.
        if (Random.value < 0.15f)
            Fx.Emit(ps, feet + Random.insideUnitSphere * 0.6f + Vector3.up, Vector3.up * 0.4f, 0.05f, 0.8f, TengenFx.Gold);
    }
}
