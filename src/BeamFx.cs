/*
 * Draws one line between two points, shrinks its width and alpha linearly to zero over life
 * seconds, and then destroys the object. Init must run before Update can show anything.
 */
using UnityEngine;

namespace JujutsuWand;

/// <summary>
/// Clean energy beam: a glowing line that shimmers briefly and fades.
/// </summary>
internal class BeamFx : MonoBehaviour
{
    LineRenderer line;
    Color color;
    float width, life, t;

    public void Init(Vector3 from, Vector3 to, Color color, float width, float life)
    {
        this.color = color;
        this.width = width;
        // A minimum life of 0.05 keeps t / life finite.
        this.life = Mathf.Max(0.05f, life);

        line = Fx.NewLine(transform, "beam");
        line.SetPosition(0, from);
        line.SetPosition(1, to);
        // The width tapers from full at the start point to half at the end point.
        line.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.5f);
    }

    void Update()
    {
        t += Time.deltaTime;
        // For example, with life 0.4 and t 0.1, a is 0.75, so the line is drawn at 75% of its
        // width and opacity.
        float a = 1f - Mathf.Clamp01(t / life);

        if (line != null)
        {
            line.widthMultiplier = width * a;
            Color c = color; c.a = a;
            line.startColor = c;
            line.endColor = c;
        }

        if (t >= life)
        {
            Destroy(gameObject);
        }
    }
}
