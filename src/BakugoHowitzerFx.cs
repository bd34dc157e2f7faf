/*
 * Wraps three rotating ribbons and a spray of embers around a followed transform during the travel
 * time. After that it fires once at the landing point: a boom, a small blast, an orange ring, a
 * camera shake and the impact sound. The effect lives 0.6 s past the travel time.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand;

/// <summary>Spiral of yellow and orange ribbons wrapped around the wielder while travelling,
/// then a big blast at the landing spot.</summary>
internal class BakugoHowitzerFx : LawKitAnim
{
    private readonly List<LineRenderer> spirals = new();
    private Transform follow;
    private Vector3 land;
    private float travel;
    private float radius;
    private EventReference impact;
    private ParticleSystem ps;
    private bool burst;

    public void Init(Transform follow, Vector3 land, float travel, float radius, EventReference impact)
    {
        this.follow = follow;
        this.land = land;
        // Travel is at least 0.1 s, so the burst can never fire on the first frame.
        this.travel = Mathf.Max(0.1f, travel);
        this.radius = radius;
        this.impact = impact;
        Begin(this.travel + 0.6f);

        // With no transform to follow, the effect starts at the landing point and stays there.
        transform.position = follow != null ? follow.position : land;

        // Without a line material, no ribbons or embers are made; the loops below then do nothing,
        // and the burst still fires.
        if (Fx.LineMaterial != null)
        {
            for (int i = 0; i < 3; i++)
                spirals.Add(Line($"spiral{i}", Fx.SoftLine, 30, false));
            ps = Fx.NewParticles(transform, "embers", 200, 0);
        }
    }

    protected override void Tick(float k)
    {
        if (t < travel)
        {
            if (follow != null) transform.position = follow.position;

            // Three ribbons rotating around the vertical, at different phases.
            for (int s = 0; s < spirals.Count; s++)
            {
                var lr = spirals[s];
                int n = lr.positionCount;
                for (int i = 0; i < n; i++)
                {
                    // u runs 0 to 1 along the ribbon, so the ribbon needs at least two points.
                    float u = (float)i / (n - 1);
                    // Five pi over the ribbon's length makes two and a half turns; the ribbon
                    // spins at 18 radians per second, and the three ribbons are a third of a turn
                    // apart.
                    float a = u * Mathf.PI * 5f + t * 18f + s * Mathf.PI * 2f / 3f;
                    // The ribbon widens from 0.6 at the bottom to 1.3 at the top while rising from
                    // 0.1 to 2.3 above the wielder.
                    float r = 0.6f + u * 0.7f;
                    lr.SetPosition(i, transform.position + new Vector3(Mathf.Cos(a) * r, 0.1f + u * 2.2f, Mathf.Sin(a) * r));
                }
                // Only the first ribbon is yellow; the other two are orange.
                Fx.SetLine(lr, s == 0 ? Fx.BakugoYellow : Fx.BakugoOrange, 0.85f, 0.18f);
            }

            // Three embers per frame, scattered up to 2 above the wielder.
            if (ps != null)
                for (int i = 0; i < 3; i++)
                    Fx.Emit(ps, transform.position + Vector3.up * Random.Range(0f, 2f) + Random.insideUnitSphere * 0.8f,
                        Random.onUnitSphere, Random.Range(0.08f, 0.18f), 0.4f, Fx.BakugoOrange);
            // Returning here holds the burst back until the travel time has passed.
            return;
        }

        if (!burst)
        {
            burst = true;
            foreach (var lr in spirals) lr.enabled = false;

            // The blast uses 0.6 of the radius, the ring uses the full radius, and the shake
            // reaches three times the radius.
            LawKit.Boom(land + Vector3.up * 0.5f, 5f);
            Fx.BakugoBlast(land + Vector3.up * 0.5f, radius * 0.6f, small: true);
            LawKitFx.Ring(land + Vector3.up * 0.15f, Vector3.up, Fx.BakugoOrange, radius, 0.6f, 0.4f);
            Fx.Shake(land, radius * 3f, 0.6f);
            Fx.PlaySound(impact, land);
        }
    }
}
