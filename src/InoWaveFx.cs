using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The wave: a flat beam going a line ahead. It's flat, not a cone: a lane, the same width
    /// all the way along, with rings going out along it.
    /// </summary>
    internal class InoWaveFx : MonoBehaviour
    {
        private const float Life = 0.65f;

        // The beam is a row of points joined by one line.
        private const int Points = 26;

        // and each of these is a ring of points going round it
        private const int RingSegments = 14;

        private LineRenderer beam, core;
        private readonly LineRenderer[] rings = new LineRenderer[3];
        private readonly Vector3[] pts = new Vector3[Points];
        private Vector3 from, to;
        private float t;

        public void Init(Vector3 from, Vector3 to)
        {
            this.from = from;
            this.to = to;

            // The lane itself: a soft line, then a hot core through the middle of it.
            beam = Fx.NewLine(transform, "wave");
            beam.sharedMaterial = Fx.SoftLine;
            beam.positionCount = Points;
            core = Fx.NewLine(transform, "core");
            core.positionCount = Points;

            // The rings that go out along the lane.
            for (int r = 0; r < rings.Length; r++)
            {
                rings[r] = Fx.NewLine(transform, "ring");
                rings[r].loop = true;
                rings[r].positionCount = RingSegments;
            }

            Fx.Shake(to, 6f, 0.08f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life) { Destroy(gameObject); return; }

            // The lane grows out to its reach and fades from there. Each point along it wobbles
            // across it and up and down a little, so the lane itself is a rippling coil, with a
            // hot core through the middle of it.
            float env = Mathf.Clamp01(t / 0.22f);
            // Full until 0.30 s, then fades to zero at 0.65 s.
            float fade = 1f - Mathf.Clamp01((t - 0.30f) / (Life - 0.30f));
            var ax = to - from;
            // At least 0.1 so the direction never divides by zero when from and to are the same.
            float len = Mathf.Max(0.1f, ax.magnitude);
            var dir = ax / len;
            var sideways = Vector3.Cross(dir, Vector3.up);
            // A beam straight up or down has no sideways from world up, so world right is used.
            if (sideways.sqrMagnitude < 0.001f) sideways = Vector3.right;
            sideways.Normalize();
            var up = Vector3.Cross(sideways, dir);
            for (int i = 0; i < Points; i++)
            {
                // Points are spread over the part grown so far; env reaches 1 at 0.22 s.
                float u = (float)i / (Points - 1) * env;

                // The wobble is widest in the middle and comes back to nothing at both ends.
                float band = 0.13f * Mathf.Sin(Mathf.PI * Mathf.Clamp01(u / Mathf.Max(0.01f, env)));
                pts[i] = from + ax * u
                    + sideways * (Mathf.Sin(u * len * 2.6f - t * 34f) * band)
                    + up * (Mathf.Cos(u * len * 2.1f - t * 27f) * band * 0.6f);
            }
            beam.SetPositions(pts);
            core.SetPositions(pts);

            Fx.SetLine(beam, Fx.InoMind, 0.55f * fade, 0.24f);
            Fx.SetLine(core, Fx.InoMindCore, 0.9f * fade, 0.05f);

            // The rings go out along it as it goes, out over it like rings off a stone.
            for (int r = 0; r < rings.Length; r++)
            {
                // Three rings spaced a third apart, each running from start to head about 2.2
                // times a second.
                float u = Mathf.Repeat(t * 2.2f + (float)r / rings.Length, 1f) * env;
                var c = from + ax * u;
                float rad = 0.12f + 0.1f * Mathf.Sin(u * Mathf.PI);
                for (int i = 0; i < RingSegments; i++)
                {
                    // The line is looped, so the last point joins back to the first without
                    // repeating it.
                    float a = (float)i / RingSegments * Mathf.PI * 2f;
                    rings[r].SetPosition(i, c + (sideways * Mathf.Cos(a) + up * Mathf.Sin(a)) * rad);
                }
                Fx.SetLine(rings[r], Fx.InoMind, 0.7f * fade, 0.025f);
            }
        }
    }
}
