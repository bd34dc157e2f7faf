using System.Collections.Generic;

using UnityEngine;

namespace JujutsuWand;

/// <summary>
/// Absol's pounce: dark streaks from where it was to where it landed, ending in a claw slash,
/// with a burst at the end. When boosted the slash and an extra burst are red.
/// </summary>
internal class AbsolClawFx : MonoBehaviour
{
    const float Life = 0.45f;

    readonly List<LineRenderer> lines = new List<LineRenderer>();
    float t;

    public void Init(Vector3 from, Vector3 to, bool boosted)
    {
        Vector3 forward = to - from;

        ToshiroKit.Axes(forward, out Vector3 side, out Vector3 up);

        // Three streaks, i = -1, 0, 1. The middle one runs straight; the outer ones spread from
        // 0.08 to 0.35 to the side and tilt up or down.
        for (int i = -1; i <= 1; i++)
        {
            LineRenderer trail = Fx.NewLine(transform, "streak");
            trail.sharedMaterial = Fx.SoftLine;
            trail.positionCount = 2;
            trail.SetPosition(0, from + side * i * 0.08f);
            trail.SetPosition(1, to + side * i * 0.35f + up * i * 0.15f);
            trail.widthCurve = AnimationCurve.Linear(0f, 0.3f, 1f, 1f);
            lines.Add(trail);
        }

        // The slash and bursts are fired once here. This object fades only the streaks.
        Fx.Slash(to, forward, Fx.AbsolEdge, boosted ? Fx.AbsolRed : Fx.AbsolDark, 0.9f, 3, 3);
        ToshiroKit.Burst(to, 30, 4f, 0.18f, 0.5f, Fx.AbsolDark, new Color(0.05f, 0.02f, 0.08f, 1f), 0f, 0f);

        if (boosted)
        {
            ToshiroKit.Burst(to, 25, 6f, 0.08f, 0.4f, Fx.AbsolRed, new Color(1f, 0.5f, 0.4f, 1f), 0f, 0f);
        }
    }

    void Update()
    {
        t += Time.deltaTime;
        float fade = 1f - Mathf.Clamp01(t / Life);

        foreach (LineRenderer trail in this.lines)
        {
            Fx.SetLine(trail, Fx.AbsolDark, fade, 0.14f);
        }

        if (t >= Life)
        {
            Destroy(gameObject);
        }
    }
}
