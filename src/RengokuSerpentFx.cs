/*
 * Draws one travelling flame bolt as a wavy ribbon whose head runs from the start point along the
 * direction, trailing particles behind it. Init stores the path, builds the two lines, the head
 * and the particle system, then calls Hook. Each Tick rebuilds the ribbon from the elapsed time.
 * The first Tick that reaches the full distance marks the bolt ended, fires the impact burst,
 * sound and shake once, and the ribbon then fades out.
 */
using UnityEngine;

namespace JujutsuWand;

/// <summary>One lash of the Serpent of the End: a golden-flaming serpentine bolt travelling to its target.</summary>
internal class RengokuSerpentFx : DemonSlayerFx
{
    private Vector3 start, dir;
    private float travel, speed, width;
    private FMODUnity.EventReference impact;
    private LineRenderer body, core;
    private Transform head;
    private ParticleSystem ps;
    private bool ended;

    public void Init(Vector3 start, Vector3 dir, float travel, float speed, float width,
                     FMODUnity.EventReference impact)
    {
        this.start = start;
        // A near-zero direction falls back to world forward, so the ribbon math never normalizes a
        // zero vector.
        this.dir = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.forward;
        this.travel = travel;
        // Speed is at least 1, so the divisions by speed here and in Tick can never divide by
        // zero.
        this.speed = Mathf.Max(1f, speed);
        this.width = width;
        this.impact = impact;
        // life is the travel time plus 1.6. With travel 30 and speed 20, the bolt arrives at 1.5,
        // the fade ends at 3.0 and life is 3.1.
        life = travel / this.speed + 1.6f;

        body = DemonSlayerKit.Line(transform, "body", 40, false, true);
        core = DemonSlayerKit.Line(transform, "core", 40, false, false);

        head = new GameObject("head").transform;
        head.SetParent(transform, false);
        DemonSlayerKit.Shape(head, PrimitiveType.Sphere, Vector3.zero, new Vector3(1.1f, 0.9f, 1.6f) * width * 0.6f, new Color(1f, 0.7f, 0.2f, 0.85f), mats);
        DemonSlayerKit.Shape(head, PrimitiveType.Sphere, new Vector3(0.3f, 0.25f, 0.4f) * width * 0.6f, Vector3.one * 0.18f * width, new Color(1f, 1f, 0.8f, 1f), mats);
        DemonSlayerKit.Shape(head, PrimitiveType.Sphere, new Vector3(-0.3f, 0.25f, 0.4f) * width * 0.6f, Vector3.one * 0.18f * width, new Color(1f, 1f, 0.8f, 1f), mats);

        ps = Fx.NewParticles(transform, "fire", 400, -0.6f);

        Hook();
    }

    protected override void Tick(float k)
    {
        // The head's distance grows with t times speed and stops at travel.
        float travelled = Mathf.Min(travel, t * speed);
        Vector3 side = Vector3.Cross(Vector3.up, dir);
        // The tail spans at most 14 units, and less while the head is still near the start.
        float tailLag = Mathf.Min(travelled, 14f);
        int n = body.positionCount;
        // After the bolt ends, the fade drops from 1 to 0 over the 1.5 following the arrival time.
        float fade = ended ? 1f - Mathf.Clamp01((t - travel / speed) / 1.5f) : 1f;

        for (int i = 0; i < n; i++)
        {
            float f = i / (float)(n - 1);
            // Point 0 sits tailLag behind the head and the last point sits on the head. Both sine
            // waves depend on behind minus time, so the wiggle travels along the body.
            float behind = travelled - tailLag * (1f - f);
            Vector3 p = start + dir * behind
                      + Vector3.up * (1.1f + Mathf.Sin(behind * 0.9f - t * 6f) * 0.5f)
                      + side * (Mathf.Sin(behind * 0.6f - t * 5f) * 0.8f);
            body.SetPosition(i, p);
            core.SetPosition(i, p);
        }
        Fx.SetLine(body, RengokuColors.Flame, 0.85f * fade, width * 0.9f);
        Fx.SetLine(core, RengokuColors.Core, 0.8f * fade, width * 0.25f);

        // The last ribbon point is the head position, which also places the impact.
        Vector3 headPos = body.GetPosition(n - 1);
        head.position = headPos;
        head.rotation = Quaternion.LookRotation(dir);
        head.gameObject.SetActive(!ended);

        if (!ended)
        {
            for (int i = 0; i < 8; i++)
            {
                // Sparks are scattered at random along the segment from the head back to the
                // tail's start.
                Vector3 p = Vector3.Lerp(headPos, start + dir * Mathf.Max(0f, travelled - tailLag), Random.value)
                          + Random.insideUnitSphere * width * 0.4f;
                Fx.Emit(ps, p, Vector3.up * Random.Range(0.5f, 2.5f), Random.Range(0.2f, 0.45f), 0.6f, RengokuColors.Any());
            }
        }

        // The ended flag makes the impact effects fire on a single Tick only.
        if (!ended && travelled >= travel)
        {
            ended = true;
            DemonSlayerBurst.Play(headPos, width * 1.5f, RengokuColors.Flame, RengokuColors.Gold, 80, 6f, -0.4f, 0.4f);
            Fx.PlaySound(impact, headPos);
            Fx.Shake(headPos, 14f, 0.4f);
        }
    }
}
