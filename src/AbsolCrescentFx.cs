/*
 * Builds a 24-point arc in front of a center point and draws it twice: as a wide dark body line
 * and as a thinner edge line pushed slightly forward. Each frame, Update reveals the arc from one
 * end over the first 0.12 seconds, then fades both lines out until 0.5 seconds, when the object
 * destroys itself. Init must run before the first Update, because Update reads the points array
 * that Init fills.
 */
using UnityEngine;

namespace JujutsuWand;

/// <summary>
/// Absol's main attack: a single wide crescent of void that sweeps out and fades. In a crit the
/// edge turns red and a flash marks the hit.
/// </summary>
internal class AbsolCrescentFx : MonoBehaviour
{
    LineRenderer body, edge;
    Vector3[] pts;
    Vector3 lead;
    float t;
    bool crit;
    const float Sweep = 0.12f;
    const float Life = 0.5f;

    public void Init(Vector3 center, Vector3 fwd, float reach, float width, bool crit)
    {
        this.crit = crit;

        ToshiroKit.Axes(fwd, out Vector3 side, out Vector3 up);
        Vector3 normal = (up + side * 0.35f).normalized;

        const int n = 24;
        pts = new Vector3[n];

        // This is the half-angle of the arc in radians. For example, width 3 and reach 2 give 1.5,
        // which sits at the upper clamp, so the arc spans about ±86 degrees. A reach below 1
        // counts as 1, which keeps the ratio bounded.
        float sweep = Mathf.Clamp(width / Mathf.Max(1f, reach), 0.6f, 1.5f);

        for (int i = 0; i < n; i++)
        {
            float a = Mathf.Lerp(-sweep, sweep, (float)i / (n - 1));
            Vector3 p = center + (fwd * Mathf.Cos(a) + side * Mathf.Sin(a)) * reach * 0.75f;
            // Pushing each point along the tilted normal by sin(a) lifts one end of the arc by up
            // to 0.4 and lowers the other end by the same amount.
            p += normal * Mathf.Sin(a) * 0.4f;
            pts[i] = p;
        }

        body = Fx.NewLine(transform, "body");
        body.sharedMaterial = Fx.SoftLine;
        body.positionCount = n;
        body.widthCurve = new AnimationCurve(
            new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));

        edge = Fx.NewLine(transform, "edge");
        edge.positionCount = n;
        // The edge is offset by fwd times 0.12, so how far it sits ahead of the body scales with
        // the length of fwd.
        lead = fwd * Sweep;
        edge.widthCurve = body.widthCurve;

        for (int i = 0; i < n; i++)
        {
            body.SetPosition(i, pts[i]);
            edge.SetPosition(i, pts[i] + lead);
        }

        if (crit)
        {
            ToshiroKit.Flash(center + fwd * reach * 0.6f, 0.7f, new Color(1f, 0.1f, 0.15f, 0.5f), 0.3f);
        }
    }

    void Update()
    {
        t += Time.deltaTime;
        float sweep = Mathf.Clamp01(t / Sweep);
        // The fade stays at 1 until t reaches Sweep, then falls linearly to 0 at Life. For
        // example, at t = 0.31 the fade is 1 - 0.19/0.38 = 0.5.
        float fade = 1f - Mathf.Clamp01((t - Sweep) / (Life - Sweep));

        // At t = 0.06, sweep is 0.5, so 12 of the 24 points are shown. At least 2 points are
        // always kept, so the line never has fewer than two positions.
        int shown = Mathf.Max(2, Mathf.RoundToInt(pts.Length * sweep));

        body.positionCount = shown;
        edge.positionCount = shown;
        for (int i = 0; i < shown; i++)
        {
            body.SetPosition(i, pts[i]);
            edge.SetPosition(i, pts[i] + lead);
        }

        Fx.SetLine(body, Fx.AbsolDark, 0.9f * fade, 0.55f);
        Fx.SetLine(edge, crit ? Fx.AbsolRed : Fx.AbsolEdge, fade, 0.1f);

        if (t >= Life)
        {
            Destroy(gameObject);
        }
    }
}
