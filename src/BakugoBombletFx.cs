/*
 * Moves a small yellow sphere from a start point to a landing point along a raised arc over a set
 * travel time. On arrival it hides the sphere, sets off a small Bakugo blast of the given radius
 * and plays the impact sound there, once.
 */
using FMODUnity;
using UnityEngine;

namespace JujutsuWand;

/// <summary>Flies from the thrower to the landing spot, then blows.</summary>
internal class BakugoBombletFx : LawKitAnim
{
    private Vector3 from;
    private Vector3 to;
    private float travel;
    private float radius;
    private EventReference impact;
    private Transform orb;
    private Material mat;
    private bool burst;

    public void Init(Vector3 from, Vector3 to, float travel, float radius, EventReference impact)
    {
        this.from = from;
        this.to = to;
        // Travel is held to at least 0.05 s so the division in Tick never has a zero or negative
        // divisor.
        this.travel = Mathf.Max(0.05f, travel);
        this.radius = radius;
        this.impact = impact;
        // The lifetime runs 0.1 s past the travel time, leaving room for the frame where the arc
        // reaches its end.
        Begin(this.travel + 0.1f);

        mat = Mat(Fx.BakugoYellow);
        orb = Part(PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.18f, Vector3.zero, mat, null).transform;
        transform.position = from;
    }

    protected override void Tick(float k)
    {
        // a runs from 0 to 1 over the travel time; at a = 0.5 the sine term lifts the orb 1.2
        // above the midpoint of the straight path, and at both ends it adds nothing.
        float a = Mathf.Clamp01(t / travel);
        // Arc up a little before coming down.
        transform.position = Vector3.Lerp(from, to, a) + Vector3.up * Mathf.Sin(a * Mathf.PI) * 1.2f;

        // The burst flag keeps the blast and sound to a single firing, since a stays at 1 on every
        // later frame.
        if (a >= 1f && !burst)
        {
            burst = true;
            orb.gameObject.SetActive(false);
            Fx.BakugoBlast(to, radius, small: true);
            Fx.PlaySound(impact, to);
        }
    }
}
