/*
 * Animates a water serpent from start to end. Init builds two line renderers, a stretched sphere
 * head and a foam particle system. Each Tick then rebuilds every point from t and the fields set
 * in Init, so nothing else carries over between frames. Init must therefore run before Tick.
 */
using UnityEngine;

namespace JujutsuWand;

internal class TanjiroFluxFx : NoelleFxBase
{
    private const float Travel = 0.9f;
    private Vector3 start, end;
    private float width;
    private LineRenderer body, belly;
    private Transform head;
    private ParticleSystem foam;

    public void Init(Vector3 start, Vector3 end, float width)
    {
        this.start = start;
        this.end = end;
        // Width is floored at 0.5 and scales the sideways sway in Tick.
        this.width = Mathf.Max(0.5f, width);
        // The first 0.9 is the run (Travel), and the last 0.6 is the fade window that Tick divides
        // by.
        life = 0.9f + 0.6f;

        body = NoelleKit.Line(transform, "body", 28, false, true);
        belly = NoelleKit.Line(transform, "belly", 28, false, true);
        head = NoelleKit.Shape(transform, PrimitiveType.Sphere, Vector3.zero,
            new Vector3(0.7f, 0.55f, 1.1f), new Color(0.3f, 0.65f, 1, 0.6f), mats).transform;
        foam = Fx.NewParticles(transform, "foam", 400, 0.8f);
        Hook();
    }

    protected override void Tick(float k)
    {
        float run = Mathf.Clamp01(t / Travel);
        // If start and end nearly coincide, the direction falls back to world forward, so
        // normalizing a near-zero vector is avoided.
        Vector3 dir = (end - start).sqrMagnitude > 0.01f ? (end - start).normalized : Vector3.forward;
        Vector3 side = Vector3.Cross(Vector3.up, dir).normalized;
        float len = Vector3.Distance(start, end);
        float fade = Mathf.Clamp01((life - t) / 0.6f);

        int n = body.positionCount;
        for (int i = 0; i < n; i++)
        {
            float f = (float)i / (n - 1);
            // Point 0 is the head at run*len, and each later point trails up to min(len, 9)
            // behind, clamped at start. For example, len 20 and run 0.5 put the head at 10 and the
            // tail at 1; early in the run most points bunch at start.
            float at = Mathf.Max(0, run * len - f * Mathf.Min(len, 9));
            float sway = Mathf.Sin(at * 0.9f - t * 9) * width * 0.35f;
            float coil = Mathf.Sin(at * 0.6f - t * 6) * 0.3f;
            var p = start + dir * at + side * sway + Vector3.up * coil;
            body.SetPosition(i, p);
            belly.SetPosition(i, p - Vector3.up * 0.15f);
            if (i == 0)
            {
                head.position = p;
                head.rotation = Quaternion.LookRotation(dir);
            }
        }

        // Index 0 is the head, so this taper runs from full width at the head to 0.2 at the tail.
        body.widthCurve = AnimationCurve.Linear(0, 1, 1, 0.2f);
        Fx.SetLine(body, TanjiroColors.Water, fade, 0.7f);
        Fx.SetLine(belly, TanjiroColors.Foam, fade * 0.7f, 0.2f);
        if (mats.Count > 0) NoelleKit.Tint(mats[0], TanjiroColors.Water, 0.6f * fade);

        if (run < 1)
            for (int i = 0; i < 6; i++)
                Fx.Emit(foam, head.position + Random.insideUnitSphere * 0.6f,
                    -dir * 2 + Random.insideUnitSphere * 1.5f,
                    Random.Range(0.08f, 0.2f), 0.6f, Random.value < 0.5f ? TanjiroColors.Foam : TanjiroColors.Water);
    }
}
