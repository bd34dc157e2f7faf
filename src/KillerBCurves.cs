using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JujutsuWand
{
    // Shared curve math for B-family spawns: fills a point array with a pose
    // the caller then lays a tentacle along.
    internal static class KillerBCurves
    {
        // A smooth arc rooted at `root`, heading along `up` (blended toward `bend`
        // as it curls), with a gentle sideways wave.
        public static void Arc(Vector3[] pts, Vector3 root, Vector3 up, Vector3 bend, float length, float curl, float wave, float phase)
        {
            int n = pts.Length;
            // n points span n - 1 segments; the Max keeps a one-point array from dividing by zero.
            // Example: length 2 over 5 points gives step 0.5.
            float step = length / Mathf.Max(1, n - 1);
            Vector3 at = root;
            for (int i = 0; i < n; i++)
            {
                pts[i] = at;
                // f runs from 0 at the root to 1 at the tip.
                float f = n == 1 ? 0f : (float)i / (n - 1);
                // Curl grows with f squared, so the base leaves close to `up` and the bend gathers
                // toward the tip. The wave is scaled by f, so the root never wobbles. Example:
                // curl 1.2 at f 0.5 adds 0.3 rad.
                float theta = curl * f * f + wave * Mathf.Sin(phase + f * 5f) * f;
                // Each step is `step` long only when up and bend are perpendicular unit vectors.
                // The point is stored before this advance, so the last advance is never used.
                at = at + (up * Mathf.Cos(theta) + bend * Mathf.Sin(theta)) * step;
            }
        }

        // Quadratic bezier with a sideways wiggle that grows toward the end.
        public static void Bezier(Vector3[] pts, Vector3 a, Vector3 ctrl, Vector3 b, Vector3 side, float writhe, float phase)
        {
            int n = pts.Length;
            for (int i = 0; i < n; i++)
            {
                float f = n == 1 ? 0f : (float)i / (n - 1);
                float u = 1f - f;
                // Standard quadratic bezier: it starts on a and ends on b, and ctrl pulls the
                // curve without lying on it.
                Vector3 p = u * u * a + 2f * u * f * ctrl + f * f * b;
                // The wiggle is zero at a and grows with f, so the tip lands on b only when its
                // sine term is zero.
                pts[i] = p + side * (Mathf.Sin(phase + f * 4f) * writhe * f);
            }
        }
    }

    // A tapering tentacle: a chain of stretched spheres along the points, plus
    // optional small cups along the underside. Radius tapers from `thickness`
    // at the root to `thickness * tipRatio` at the tip.
    internal class KillerBTentacle
    {
        public readonly Vector3[] Points;

        private readonly Transform[] balls;       // rendered control points merged into the limb
        private readonly Transform[] suckers;     // small cups along the underside
        private readonly int[] suckerAt;          // idx of the ball each cup hangs beneath
        private readonly Vector3[] alongs, unders;
        private readonly float[] radii;
        private readonly float thickness, tipRatio;
        private bool shown = true;

        public KillerBTentacle(Transform parent, int count, float thickness, float tipRatio, bool withSuckers)
        {
            // At least two points, because TipDirection and Lay's (n - 1) divisor both need a
            // second point.
            count = Mathf.Max(2, count);
            Points = new Vector3[count];
            balls = new Transform[count];
            alongs = new Vector3[count];
            unders = new Vector3[count];
            radii = new float[count];
            this.thickness = thickness;
            this.tipRatio = tipRatio;

            // One sphere per control point; Lay stretches them so neighbours overlap.
            for (int i = 0; i < count; i++)
            {
                // Tiny placeholder scale until the first Lay sizes the sphere.
                Transform b = Fx.Part(parent, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.01f, Vector3.zero, KillerBLook.Skin).transform;
                balls[i] = b;
            }

            var tipIdx = new List<int>();
            if (withSuckers)
            {
                // Cups go on odd interior indices only, never on the root or the tip. Example: 8
                // points give cups at 1, 3 and 5.
                for (int i = 1; i < count - 1; i += 2) tipIdx.Add(i);
            }
            suckerAt = tipIdx.ToArray();
            suckers = new Transform[suckerAt.Length];
            for (int i = 0; i < suckers.Length; i++)
            {
                Transform s = Fx.Part(parent, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.01f, Vector3.zero, KillerBLook.Sucker).transform;
                suckers[i] = s;
            }
        }

        public Vector3 Tip { get { return Points[Points.Length - 1]; } }

        public Vector3 TipDirection
        {
            get
            {
                int n = Points.Length;
                Vector3 d = Points[n - 1] - Points[n - 2];
                // Falls back to up when the last two points coincide.
                return d.sqrMagnitude > 0.00000001f ? d.normalized : Vector3.up;
            }
        }

        public void Show(bool on)
        {
            // Repeated calls with the same state do nothing. The null checks skip parts that were
            // destroyed with their parent.
            if (shown == on) return;
            shown = on;
            foreach (Transform b in balls) { if (b != null) b.gameObject.SetActive(on); }
            foreach (Transform s in suckers) { if (s != null) s.gameObject.SetActive(on); }
        }

        // Lay the spheres along the points, each aimed along the limb with its up
        // toward `under`, and place the suckers beneath their balls.
        public void Lay(Vector3 under, float scale)
        {
            int n = Points.Length;
            for (int i = 0; i < n; i++)
            {
                float f = (float)i / (n - 1);
                // The radius lerps from thickness * scale down to that times tipRatio, with a
                // 0.005 floor. Example: thickness 0.2 and tipRatio 0.25 at f 0.5 give 0.125.
                float rad = Mathf.Max(0.005f, thickness * scale * Mathf.Lerp(1f, tipRatio, f));

                Vector3 prev = Points[Mathf.Max(0, i - 1)];
                Vector3 aheadPt = Points[Mathf.Min(n - 1, i + 1)];
                Vector3 dir = aheadPt - prev;
                // For interior points the neighbours span two segments, so the length is halved.
                // Endpoints span one segment.
                float segLen = dir.magnitude * (i == 0 || i == n - 1 ? 1f : 0.5f);
                dir = dir.sqrMagnitude > 0.00000001f ? dir.normalized : Vector3.up;

                // Drops the part of `under` that lies along the limb, so LookRotation gets an up
                // perpendicular to its forward.
                Vector3 u = under - dir * Vector3.Dot(under, dir);
                // Fallbacks for when `under` is parallel to the limb or zero.
                if (u.sqrMagnitude < 0.000001f) u = Vector3.Cross(dir, Vector3.right);
                if (u.sqrMagnitude < 0.000001f) u = Vector3.forward;
                u.Normalize();

                alongs[i] = dir;
                unders[i] = u;
                radii[i] = rad;

                Transform b = balls[i];
                if (b == null) continue;
                b.position = Points[i];
                // Aim the sphere along the limb, and stretch it to the local span so
                // the chain overlaps like a tube.
                b.rotation = Quaternion.LookRotation(dir, u);
                // Depth is at least the diameter, and otherwise 1.5 times the span so neighbours
                // overlap. Example: span 0.2 and radius 0.05 give depth 0.3.
                b.localScale = new Vector3(rad * 2f, rad * 2f, Mathf.Max(rad * 2f, segLen * 1.5f));
            }

            // The radii and unders read here were filled in the loop above, even for balls that
            // were destroyed.
            for (int i = 0; i < suckers.Length; i++)
            {
                Transform s = suckers[i];
                if (s == null) continue;
                int k = suckerAt[i];
                float rad = radii[k];
                // The cup sits 0.8 of a radius toward the underside and is flattened to 0.32 of a
                // radius thick.
                s.position = Points[k] + unders[k] * (rad * 0.8f);
                s.rotation = Quaternion.LookRotation(alongs[k], unders[k]);
                s.localScale = new Vector3(1.15f * rad, 0.32f * rad, 1.15f * rad);
            }
        }
    }
}
