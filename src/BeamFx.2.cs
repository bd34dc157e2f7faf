/*
 * Draws a two-point line whose width and opacity fall linearly to zero over its life, then
 * destroys its own object.
 */
using UnityEngine;

namespace JujutsuWand
{
    // Reiatsu stream: a straight line between two points that narrows and fades out over its life.
    internal class BeamFx : MonoBehaviour
    {
        LineRenderer line;
        Color color;
        float width, life, t;

        public void Init(Vector3 from, Vector3 to, Color color, float width, float life)
        {
            // Life is floored at 0.05 s so the divisor used in Update is never zero or negative.
            this.color = color; this.width = width; this.life = Mathf.Max(0.05f, life);
            line = Fx.NewLine(transform, "beam");
            line.SetPosition(0, from); line.SetPosition(1, to);
            // The far end is drawn at half the width of the near end.
            line.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.5f);
        }

        void Update()
        {
            t += Time.deltaTime;
            float a = 1f - Mathf.Clamp01(t / life);
            if (line != null)
            {
                line.widthMultiplier = width * a;
                Color c = color; c.a = a; line.startColor = c; line.endColor = c;
            }
            if (t >= life) Destroy(gameObject);
        }
    }
}
