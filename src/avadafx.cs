using UnityEngine;

namespace JujutsuWand;

// Avada Kedavra. A lance of green from the wand to the target, a flash at both
// ends, and - when it kills something - sparks off where it hit. All of it fades
// out within a second.
internal class AvadaFx : MonoBehaviour
{
    /// <summary>
    /// Every part fades linearly to zero over this time and the object then destroys itself.
    /// </summary>
    private const float Life = 0.7f;
    private LineRenderer jet;
    private LineRenderer core;
    private Light targetFlash;
    private Light wandFlash;
    private readonly System.Collections.Generic.List<LineRenderer> sparks = new System.Collections.Generic.List<LineRenderer>();
    private float t;

    public void Init(Vector3 from, Vector3 to, bool killed)
    {
        jet = Fx.NewLine(transform, "jet");
        jet.SetPosition(0, from);
        jet.SetPosition(1, to);
        // The beam is narrower at the wand and widens toward the target.
        jet.widthCurve = AnimationCurve.Linear(0f, 0.6f, 1f, 1f);

        core = Fx.NewLine(transform, "core");
        core.SetPosition(0, from);
        core.SetPosition(1, to);

        var go = new GameObject("flash");
        go.transform.SetParent(transform, false);
        go.transform.position = to;
        targetFlash = Fx.AddLight(go, Fx.CurseColor, 10f);

        var go2 = new GameObject("wandFlash");
        go2.transform.SetParent(transform, false);
        go2.transform.position = from;
        wandFlash = Fx.AddLight(go2, Fx.CurseColor, 5f);

        if (killed)
        {
            // Hit sparks scattered around the point of impact.
            for (int i = 0; i < 10; i++)
            {
                var spark = Fx.NewLine(transform, "spark");
                Vector3 d = Random.onUnitSphere;
                spark.SetPosition(0, to + d * 0.15f);
                spark.SetPosition(1, to + d * Random.Range(0.7f, 1.4f));
                spark.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
                sparks.Add(spark);
            }
        }

        // Applies full strength at once, so the first rendered frame is not left at the line
        // defaults.
        Apply(1f);
    }

    private void Apply(float k)
    {
        Color c = Fx.CurseColor;
        c.a = k;
        Color cc = Fx.CurseCore;
        cc.a = k;
        if (jet != null)
        {
            // Width follows the square root of k so the beam stays thick while its colour fades;
            // at k = 0.25 the width is still half.
            jet.widthMultiplier = 0.22f * Mathf.Sqrt(k);
            jet.startColor = c;
            jet.endColor = c;
        }
        if (core != null)
        {
            core.widthMultiplier = 0.07f * Mathf.Sqrt(k);
            core.startColor = cc;
            core.endColor = cc;
        }
        foreach (LineRenderer s in sparks)
        {
            // Sparks shrink linearly, so they vanish ahead of the beam.
            s.widthMultiplier = 0.06f * k;
            s.startColor = c;
            s.endColor = c;
        }
        if (targetFlash != null)
        {
            targetFlash.intensity = 8f * k;
        }
        if (wandFlash != null)
        {
            wandFlash.intensity = 4f * k;
        }
    }

    private void Update()
    {
        t += Time.deltaTime;
        if (t >= Life)
        {
            Destroy(gameObject);
            return;
        }
        Apply(1f - t / Life);
    }
}
