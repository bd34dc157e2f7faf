using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // A once-per-frame camera lookup, and hiding the parts the camera is inside.
    internal static class YamatoView
    {
        private const float Clearance = 0.6f;
        private static Vector3 eye;
        private static bool hasEye;
        private static int frame = -1;

        private static bool Eye(out Vector3 at)
        {
            // Camera.main is looked up at most once per frame and shared by every caller.
            if (Time.frameCount != frame)
            {
                frame = Time.frameCount;
                Camera cam = Camera.main;
                hasEye = cam != null;
                if (hasEye)
                {
                    eye = cam.transform.position;
                }
            }
            at = eye;
            return hasEye;
        }

        // While the camera is near, hides each part whose bounds it sits inside and shows
        // the rest; once it is clear, shows every hidden part again. Renderers are written
        // only when their state has to change.
        public static void Cull(List<Renderer> parts, Vector3 center, float reach, ref bool anyHidden)
        {
            float r = reach + Clearance;
            // Parts are only tested while the camera is within reach + 0.6 of the center.
            if (Eye(out Vector3 cam) && (cam - center).sqrMagnitude <= r * r)
            {
                // anyHidden is recomputed from scratch on each near pass.
                anyHidden = false;
                foreach (Renderer part in parts)
                {
                    if (part == null)
                    {
                        continue;
                    }
                    // 0.36 is 0.6². SqrDistance is 0 inside the box, so this also catches the
                    // camera within 0.6 of a part's bounds.
                    bool inside = part.bounds.SqrDistance(cam) < 0.36f;
                    // The renderer is written only when its state actually flips.
                    if (part.enabled == inside)
                    {
                        part.enabled = !inside;
                    }
                    if (inside)
                    {
                        anyHidden = true;
                    }
                }
                return;
            }
            // Far from the center, nothing is touched unless the last near pass hid something.
            if (anyHidden)
            {
                foreach (Renderer part in parts)
                {
                    if (part != null && !part.enabled)
                    {
                        part.enabled = true;
                    }
                }
                anyHidden = false;
            }
        }
    }
}
