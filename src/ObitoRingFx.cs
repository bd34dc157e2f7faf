/*
 * Draws a looped circle of line points that expands and fades over a set time, then destroys
 * itself. Spawn fixes the centre, the plane normal and the radius range, and draws the first
 * frame. Each Update advances the clock and redraws through Place until life is reached.
 */
using System;
using UnityEngine;

namespace JujutsuWand
{
    internal class ObitoRingFx : MonoBehaviour
    {
        private const int Points = 40;
        private LineRenderer line;
        private Vector3 center;
        private Vector3 normal;
        private float r0;
        private float r1;
        private float life;
        private Color color;
        private float t;

        /// <summary>Expanding RING. A glowing circle at 'at' grows from 'from' to 'to'
        /// over 'life' seconds, lying in the plane whose normal is 'normal' (or flat on
        /// the ground when 'flat' is set).</summary>
        public static void Spawn(Vector3 at, Vector3 normal, float from, float to,
            float life, Color color, bool flat)
        {
            // Nothing is spawned when no line material is available.
            if (Fx.LineMaterial == null) return;
            var host = new GameObject("MOD_ObitoRing");
            var f = host.AddComponent<ObitoRingFx>();
            f.center = at;
            // A near-zero normal falls back to up, so the in-plane axes built in Place never come
            // from a zero vector.
            f.normal = flat ? Vector3.up : (normal.sqrMagnitude > 0.0001f ? normal.normalized : Vector3.up);
            f.r0 = from;
            f.r1 = to;
            f.life = Mathf.Max(0.05f, life);
            f.color = color;
            f.line = Fx.NewLine(f.transform, "ring");
            f.line.positionCount = Points;
            f.line.loop = true;
            f.Place();
        }

        private void Place()
        {
            float k = Mathf.Clamp01(t / life);
            // The radius eases out. At k = 0.5 it has already covered 75% of the way from r0 to
            // r1.
            float r = Mathf.Lerp(r0, r1, 1f - (1f - k) * (1f - k));
            var basis = Vector3.Cross(normal, Vector3.forward);
            // If the normal is parallel to forward, their cross product vanishes, so right is used
            // instead to build the in-plane axes.
            if (basis.sqrMagnitude < 0.0001f) basis = Vector3.Cross(normal, Vector3.right);
            basis.Normalize();
            var other = Vector3.Cross(normal, basis);
            for (int i = 0; i < Points; i++)
            {
                float ang = i / (float)Points * Mathf.PI * 2f;
                line.SetPosition(i, center + (basis * Mathf.Cos(ang) + other * Mathf.Sin(ang)) * r);
            }
            // Both values follow linear progress: the first falls from 1 to 0 and the width
            // argument from 0.09 to 0.02.
            Fx.SetLine(line, color, 1f - k, Mathf.Lerp(0.09f, 0.02f, k));
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= life) { Destroy(gameObject); return; }
            Place();
        }
    }
}
