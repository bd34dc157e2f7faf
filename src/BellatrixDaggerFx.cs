/*
 * Flies one silver dagger in a straight line from a start point to a target over a given time,
 * spinning it with a short trail behind. On arrival it plays the impact sound, sparkles and
 * destroys itself; a round starting or ending also removes it.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand;

/// <summary>
/// One thrown Bellatrix dagger: a flying, spinning silver dagger with a trail that sparkles on
/// impact.
/// </summary>
internal class BellatrixDaggerFx : MonoBehaviour
{
    private Vector3 from;
    private Vector3 to;
    private float travel;
    private float t;
    private EventReference impact;

    private Transform dagger;
    private LineRenderer trail;
    /// <summary>
    /// Materials made for the dagger model; they are destroyed with this object.
    /// </summary>
    private readonly List<Material> owned = new();

    public void Init(Vector3 from, Vector3 to, float travel, EventReference impact)
    {
        this.from = from;
        this.to = to;
        this.travel = travel;
        this.impact = impact;
        transform.position = from;

        dagger = BellatrixDaggerModel.Build(transform, owned);

        trail = Fx.NewLine(transform, "trail");
        trail.sharedMaterial = Fx.SoftLine;
        trail.positionCount = 2;

        RoundEvents.Started += End;
        RoundEvents.Ended += End;
    }

    private void End()
    {
        // The Unity null check skips objects that were already destroyed.
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        t += Time.deltaTime;
        float a = Mathf.Clamp01(t / travel);
        Vector3 p = Vector3.Lerp(from, to, a);
        Vector3 d = to - from;
        // When the start and target coincide, the dagger faces world forward, so LookRotation
        // never gets a zero vector.
        Vector3 dir = d.sqrMagnitude > 0.0001f ? d.normalized : Vector3.forward;

        if (dagger != null)
        {
            // Straight flight, blade pointing along it, spinning around its length.
            dagger.position = p;
            dagger.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(t * 1400f, 0, 0);
        }

        if (trail != null)
        {
            // The trail's tail lags a quarter of the path: at a = 0.6 it starts at 0.35, and near
            // the start it is pinned to the start point.
            trail.SetPosition(0, Vector3.Lerp(from, to, Mathf.Max(0, a - 0.25f)));
            trail.SetPosition(1, p);
            // Trail alpha falls from 0.5 at launch to 0.25 on arrival.
            Fx.SetLine(trail, Fx.BellaSilver, 0.5f * (1f - a * 0.5f), 0.05f);
        }

        // Destroying here means the impact plays only once.
        if (a >= 1f)
        {
            Fx.PlaySound(impact, to);
            Fx.Sparkle(to, Fx.BellaSilver, 0.4f);
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= End;
        RoundEvents.Ended -= End;
        foreach (var m in owned) if (m != null) Destroy(m);
    }
}
