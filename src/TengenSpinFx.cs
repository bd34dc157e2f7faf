/*
 * Redraws two rings around the followed pawn's feet: a flat Gold ring and a smaller Spark ring.
 * The Spark ring sits 0.3 higher, is tilted 25 degrees and turns the opposite way. Some calls add
 * Gold emissions on the flat ring.
 */
using UnityEngine;

namespace JujutsuWand;

internal class TengenSpinFx : DemonSlayerFollow
{
    private LineRenderer a, b;

    public void Init(YAPYAP.Pawn pawn, float seconds)
    {
        Begin(pawn, seconds, 120, 0.4f);
        a = DemonSlayerKit.Line(transform, "a", 30, true, true);
        b = DemonSlayerKit.Line(transform, "b", 30, true, true);
    }

    protected override void Emit(Vector3 feet, float k)
    {
        Vector3 c = feet + Vector3.up * 1.1f;
        DemonSlayerKit.Circle(a, c, 1.3f, Vector3.right, Vector3.forward, t * 18, 0.25f, 2);
        DemonSlayerKit.Circle(b, c + Vector3.up * 0.3f, 1.0f, Quaternion.Euler(25, 0, 0) * Vector3.right,
            Quaternion.Euler(25, 0, 0) * Vector3.forward, -t * 22, 0.25f, 2);
        // Stays 1 until k reaches 0.875 and reaches 0 at k 1.
        float fade = Mathf.Clamp01((1 - k) * 8f);
        Fx.SetLine(a, TengenFx.Gold, 0.7f * fade, 0.08f);
        Fx.SetLine(b, TengenFx.Spark, 0.6f * fade, 0.05f);
        if (Random.value < 0.6f)
        {
            float ang = Random.value * Mathf.PI * 2;
            Fx.Emit(ps, c + new Vector3(Mathf.Cos(ang), 0, Mathf.Sin(ang)) * 1.3f,
                new Vector3(-Mathf.Sin(ang), 0.5f, Mathf.Cos(ang)) * 3, 0.06f, 0.3f, TengenFx.Gold);
        }
    }
}
