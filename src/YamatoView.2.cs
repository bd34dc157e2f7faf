using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// A shell built close around a pawn can end up right in front of the
    /// camera and fill the screen. Any part about to cross the camera is
    /// hidden first and shown again once it is clear.
    /// </summary>
    internal static class YamatoView
    {
        /// <summary>
        /// How close a part may come to the camera before it is hidden, and
        /// how far beyond a shell's reach the camera must be before the parts
        /// are simply all shown.
        /// </summary>
        const float Clearance = 0.6f;

        static int frame = -1;
        static Vector3 eye;
        static bool hasEye;

        static bool Eye(out Vector3 at)
        {
            // The camera is looked up once per frame and shared by every shell culled that frame.
            if (Time.frameCount != frame)
            {
                frame = Time.frameCount;
                var cam = Camera.main;
                hasEye = cam != null;
                if (hasEye)
                {
                    eye = cam.transform.position;
                }
            }

            at = eye;
            return hasEye;
        }

        /// <summary>
        /// Hides whatever of a shell's meshes is about to cross the camera, and
        /// shows them again once they are not. Costs nothing while the camera
        /// is out of reach and they are all back: one distance test, no
        /// per-mesh work. `anyHidden` is the caller's latch, so the settled
        /// case is a bool check too.
        /// </summary>
        public static void Cull(
            List<Renderer> parts, Vector3 center, float reach, ref bool anyHidden)
        {
            var limit = reach + Clearance;
            // Also taken when there is no main camera, so everything hidden is shown again.
            if (!Eye(out var cam) || (cam - center).sqrMagnitude > limit * limit)
            {
                if (!anyHidden)
                {
                    return;
                }

                foreach (var part in parts)
                {
                    if (part != null && !part.enabled)
                    {
                        part.enabled = true;
                    }
                }
                anyHidden = false;
                return;
            }

            // Reset and then rebuilt, so it is true only if some part is hidden after this pass.
            anyHidden = false;
            foreach (var part in parts)
            {
                if (part == null)
                {
                    continue;
                }

                var near = part.bounds.SqrDistance(cam) < Clearance * Clearance;
                // Writes only on a change, so renderers already in the right state are left
                // untouched.
                if (part.enabled == near)
                {
                    part.enabled = !near;
                }

                if (near)
                {
                    anyHidden = true;
                }
            }
        }
    }
}
