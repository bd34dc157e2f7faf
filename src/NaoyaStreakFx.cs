/*
 * Draws a cream line between two points lifted 1 unit, then fades and thins it over life seconds
 * before destroying itself.
 */
using UnityEngine;

namespace JujutsuWand
{
    // World Cutting Slash (1.2): a pale streak from the caster to where the cut ends.
    internal class NaoyaStreakFx : MonoBehaviour
    {
        private LineRenderer line;
        private float life;
        private float t;

        public void Init(Vector3 from, Vector3 to, float life)
        {
            // The 0.05 s floor keeps the division in Update finite for zero or negative life.
            this.life = Mathf.Max(0.05f, life);
            line = Fx.NewLine(transform, "streak");
            line.sharedMaterial = Fx.SoftLine;
            line.SetPosition(0, from + Vector3.up * 1.0f);
            line.SetPosition(1, to + Vector3.up * 1.0f);
            Fx.SetLine(line, Fx.NaoyaCream, 0.8f, 0.12f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            float f = Mathf.Clamp01(t / life);
            // At f = 0.5 the alpha is 0.4 and the width 0.084; at the end the alpha is 0 and the
            // width 0.048.
            Fx.SetLine(line, Fx.NaoyaCream, 0.8f * (1f - f), 0.12f * (1f - 0.6f * f));
            if (t >= life)
            {
                Destroy(gameObject);
            }
        }
    }
}
