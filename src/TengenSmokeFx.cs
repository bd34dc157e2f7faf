/*
 * Makes 60 emissions from 0.8 above the source at Init. Afterwards, Tick seeds more across a disc
 * of the given radius until seconds have passed. life keeps a final 1.5 with no new emissions.
 */
using UnityEngine;

namespace JujutsuWand;

internal class TengenSmokeFx : DemonSlayerFx
{
    private Vector3 at;
    private float radius;
    private ParticleSystem ps;

    public void Init(Vector3 at, float radius, float seconds)
    {
        this.at = at;
        this.radius = radius;
        life = seconds + 1.5f;
        ps = Fx.NewParticles(transform, "smoke", 300, -0.02f);
        // Dome of slow-dissolving smoke erupting from a source point.
        for (int i = 0; i < 60; i++)
        {
            Vector3 dir = Random.onUnitSphere;
            // Taking the absolute value of y and halving it keeps every direction level or upward
            // and flattened. Speeds run from 1 to 4, scaled by radius/4.
            dir.y = Mathf.Abs(dir.y) * 0.5f;
            Fx.Emit(ps, at + Vector3.up * 0.8f, dir * Random.Range(1f, 4f) * radius / 4f,
                Random.Range(0.8f, 1.6f), Random.Range(1.5f, 2.5f), TengenFx.Smoke);
        }
        Fx.GamePoof(at + Vector3.up * 1f, 1f);
        Hook();
    }

    protected override void Tick(float k)
    {
        // life - 1.5 equals seconds, and roughly 40% of ticks go on past this check.
        if (t > life - 1.5f || Random.value > 0.6f) return;
        Vector2 p = Random.insideUnitCircle * radius;
        Fx.Emit(ps, at + new Vector3(p.x, Random.Range(0.2f, 1.8f), p.y), Random.insideUnitSphere * 0.3f,
            Random.Range(0.9f, 1.6f), 2f, TengenFx.Smoke);
    }
}
