/*
 * Moves a bead from its start to just above its target along a sine arc 1.2 high over 0.45. Once
 * landed, it blinks between Spark and its base colour. At 0.9 it hides the bead and calls
 * TengenFx.Pop, and popped keeps later ticks from repeating this.
 */
using UnityEngine;

namespace JujutsuWand;

/// A single glass ball, arcing toward its target; flashes, then pops.
internal class TengenBeadFx : DemonSlayerFx
{
    private readonly Color baseColor = new(0.95f, 0.3f, 0.75f, 1f);
    private Vector3 from, to;
    private float radius;
    private FMODUnity.EventReference impact;
    private Transform bead;
    private bool popped;

    public void Init(Vector3 from, Vector3 to, float radius, FMODUnity.EventReference impact)
    {
        (this.from, this.to, this.radius, this.impact) = (from, to + Vector3.up * 0.1f, radius, impact);
        life = 0.45f + 0.5f + 0.35f;
        bead = DemonSlayerKit.Shape(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.14f, baseColor, mats).transform;
        Hook();
    }

    protected override void Tick(float k)
    {
        float run = Mathf.Clamp01(t / 0.45f);
        if (!popped)
        {
            bead.position = Vector3.Lerp(from, to, run) + Vector3.up * Mathf.Sin(run * Mathf.PI) * 1.2f;
            if (mats.Count > 0 && mats[0] != null)
                DemonSlayerKit.Tint(mats[0], run >= 1 && Mathf.Repeat(t * 10, 1) > 0.5f ? TengenFx.Spark : baseColor, 1f);
            if (t >= 0.9f)
            {
                popped = true;
                bead.gameObject.SetActive(false);
                TengenFx.Pop(to, radius, impact);
            }
        }
    }
}
