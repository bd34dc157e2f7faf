/*
 * Draws two helical ribbons between two points lifted one unit up, plus a coloured flash at each
 * end. Init must run first: it sets the endpoints and lifetime and builds the two 40-point lines
 * that Tick reshapes every frame.
 */
using UnityEngine;

namespace JujutsuWand
{
    // Two spinning ribbons of gold and cream weaving round each other along the line between two
    // spots, with a flash on each end - fades out quickly.
    internal class EeveeBatonFx : VenusaurTimedFx
    {
        private readonly LineRenderer[] ribbons = new LineRenderer[2];
        private Vector3 a;
        private Vector3 b;

        public void Init(Vector3 a, Vector3 b)
        {
            this.a = a + Vector3.up;
            this.b = b + Vector3.up;
            life = 0.8f;
            for (int i = 0; i < ribbons.Length; i++)
                ribbons[i] = Line("ribbon" + i, 40);
            new GameObject("MOD_EeveeFlashA").AddComponent<EeveeFlashFx>().Init(this.a, Fx.EeveeGold);
            new GameObject("MOD_EeveeFlashB").AddComponent<EeveeFlashFx>().Init(this.b, Fx.EeveeCream);
        }

        protected override void Tick(float k)
        {
            Vector3 d = b - a;
            // A zero-length span falls back to forward so the frame built below stays defined.
            Vector3 fd = d.sqrMagnitude > 0.0001f ? d.normalized : Vector3.forward;
            Vector3 up = Vector3.Cross(fd, Vector3.up);
            // When the span is vertical its cross with up vanishes, so right is used instead.
            if (up.sqrMagnitude < 0.0001f)
                up = Vector3.right;
            up.Normalize();
            Vector3 right = Vector3.Cross(fd, up);
            for (int i = 0; i < ribbons.Length; i++)
            {
                LineRenderer lr = ribbons[i];
                int n = lr.positionCount;
                for (int j = 0; j < n; j++)
                {
                    float f = j / (float)(n - 1);
                    // f * PI * 4 gives two full turns along the span, and i * PI starts the second
                    // ribbon opposite the first.
                    float ang = f * Mathf.PI * 4f + t * 12f + i * Mathf.PI;
                    // The radius is 0 at both ends and peaks mid-span (f = 0.5 gives 0.4 *
                    // sin(PI/2) = 0.4), so the ribbons pinch into the endpoints.
                    float rad = 0.4f * Mathf.Sin(f * Mathf.PI);
                    lr.SetPosition(j, a + d * f + (up * Mathf.Cos(ang) + right * Mathf.Sin(ang)) * rad);
                }
                Fx.SetLine(lr, i == 0 ? Fx.EeveeGold : Fx.EeveeCream, 1f - k, 0.07f);
            }
        }
    }
}
