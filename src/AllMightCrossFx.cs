/*
 * Draws two bolts crossing in an X at the impact point. Init builds a glow line and a core line of
 * ten points for each bolt, bowing the middle forward, fires a burst and starts a 0.45 run. Tick
 * fades each bolt in, the second one 0.07 after the first, then fades both out as k grows.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>detroit smash: two crossing wax-blue bolts and a white flash at the impact point.</summary>
    internal class AllMightCrossFx : HeroAnim
    {
        private readonly LineRenderer[] cores = new LineRenderer[2];
        private readonly LineRenderer[] glows = new LineRenderer[2];

        public void Init(Vector3 at, Vector3 forward, float reach)
        {
            // A near-zero forward vector falls back to world forward instead of normalising zero.
            Vector3 fwd = forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;
            Vector3 side = Vector3.Cross(Vector3.up, fwd);
            float arm = reach * 0.55f;

            for (int i = 0; i < 2; i++)
            {
                float dir = i == 0 ? 1f : -1f;
                // For fwd = +z, side is +x, so bolt 0 runs from upper right to lower left and bolt
                // 1 mirrors it. Tops sit arm = 0.55 × reach up, bottoms 0.8 × arm down.
                Vector3 from = at + side * arm * dir + Vector3.up * arm;
                Vector3 to = at - side * arm * dir - Vector3.up * arm * 0.8f;

                glows[i] = Line("g" + i, 10, true);
                cores[i] = Line("c" + i, 10, false);

                for (int p = 0; p < 10; p++)
                {
                    float u = p / 9f;
                    // The forward bow is sin(uπ) × 0.35, zero at both ends and about 0.34 at the
                    // two middle points (u = 4/9, 5/9).
                    Vector3 pos = Vector3.Lerp(from, to, u) + fwd * (Mathf.Sin(u * Mathf.PI) * 0.35f);
                    glows[i].SetPosition(p, pos);
                    cores[i].SetPosition(p, pos);
                }
            }

            HeroDraw.Burst(at, Fx.MightWhite, 20, 3.5f, 0.1f, 0.4f, 0f, Fx.MightGold);
            Begin(0.45f);
        }

        protected override void Tick(float k)
        {
            for (int i = 0; i < 2; i++)
            {
                // Each bolt takes 0.05 of t to reach full. Bolt 1 starts 0.07 later, so at t =
                // 0.035 bolt 0 is at 0.7 and bolt 1 is at 0, both scaled by 1 − k.
                float a = Mathf.Clamp01((t - i * 0.07f) / 0.05f) * (1f - k);
                Fx.SetLine(cores[i], Fx.MightWhite, a, 0.09f * (1f - k * 0.5f));
                Fx.SetLine(glows[i], Fx.MightGold, a * 0.8f, 0.35f);
            }
        }
    }
}
