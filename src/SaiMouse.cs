using UnityEngine;

namespace JujutsuWand
{
    // The SAI mouse, drawn in ink: a small dark animal with a slim tail and
    // two light eyes. Shared by everything that shows the mouse, so every
    // view shows the same SAI.
    internal static class SaiMouse
    {
        static Material ink, white;

        /// <summary>
        /// Materials are created once on first use and shared by every mouse.
        /// </summary>
        public static Material Ink { get { return ink != null ? ink : ink = SaiInk.Body(); } }
        static Material White { get { return white != null ? white : white = SaiInk.White(); } }

        // A forward-facing mouse whose feet rest on the parent's local origin.
        public static Transform Build(Transform parent, float size)
        {
            Transform m = new GameObject("mouse").transform;
            m.SetParent(parent, false);
            Transform body = new GameObject("body").transform;
            body.SetParent(m, false);
            // Scaling the child means size leaves the root mouse transform at unit scale, so
            // callers can still set its position and scale.
            body.localScale = Vector3.one * size;

            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.05f, 0f), new Vector3(0.09f, 0.075f, 0.15f), Vector3.zero, Ink); // torso
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 0.06f, 0.09f), new Vector3(0.07f, 0.06f, 0.08f), Vector3.zero, Ink); // head
            Fx.Part(body, PrimitiveType.Cylinder, new Vector3(0.03f, 0.10f, 0.075f), new Vector3(0.045f, 0.004f, 0.045f), new Vector3(70f, 0f, 30f), Ink);  // ears
            Fx.Part(body, PrimitiveType.Cylinder, new Vector3(-0.03f, 0.10f, 0.075f), new Vector3(0.045f, 0.004f, 0.045f), new Vector3(70f, 0f, -30f), Ink);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0.022f, 0.075f, 0.125f), Vector3.one * 0.012f, Vector3.zero, White); // eyes
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(-0.022f, 0.075f, 0.125f), Vector3.one * 0.012f, Vector3.zero, White);
            // The tail runs backwards and downwards from the rear of the torso.
            Fx.Bone(body, new Vector3(0f, 0.04f, -0.07f), new Vector3(0f, 0.02f, -0.20f), 0.012f, Ink); // tail
            return m;
        }
    }
}
