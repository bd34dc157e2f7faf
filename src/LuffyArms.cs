/*
 * Builds a rubber arm from two primitive shapes, a skin-coloured cylinder for the limb and a
 * darker sphere for the fist, and holds the colour palette the Luffy effects share. Each effect
 * creates one LuffyArm per arm under its own transform and calls Set every frame with a shoulder
 * point and a fist point.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Shared snake-arm for the Luffy moves: a tube from shoulder to fist stretching like rubber.
    internal static class LuffyColors
    {
        public static readonly Color Skin = new Color(0.96f, 0.76f, 0.6f, 1f);
        public static readonly Color SkinDark = new Color(0.82f, 0.6f, 0.46f, 1f);
        public static readonly Color Steam = new Color(1f, 0.96f, 0.96f, 1f);
        public static readonly Color Flush = new Color(1f, 0.45f, 0.5f, 1f);
        public static readonly Color Pop = new Color(1f, 0.95f, 0.85f, 1f);
    }

    internal class LuffyArm
    {
        private readonly Transform tube, fist;
        public float Thickness;

        public LuffyArm(Transform parent, List<Material> mats, float thickness)
        {
            tube = SanjiKit.Shape(parent, PrimitiveType.Cylinder, Vector3.zero, Vector3.one * 0.1f, LuffyColors.Skin, mats).transform;
            fist = SanjiKit.Shape(parent, PrimitiveType.Sphere, Vector3.zero,
                Vector3.one * thickness * 2.4f, LuffyColors.SkinDark, mats).transform;
            Thickness = thickness;
        }

        public void Set(Vector3 a, Vector3 b, bool visible)
        {
            tube.gameObject.SetActive(visible);
            fist.gameObject.SetActive(visible);
            if (!visible)
            {
                return;
            }
            var seg = b - a;
            var len = Mathf.Max(0.02f, seg.magnitude);
            tube.position = (a + b) * 0.5f;
            tube.rotation = Quaternion.FromToRotation(Vector3.up, seg / len);
            // Unity's cylinder primitive is two units tall and one unit wide, so a Y scale of
            // len/2 spans exactly from a to b and an X/Z scale of 2×Thickness gives a radius of
            // Thickness. len is floored at 0.02 so the division above never hits zero.
            tube.localScale = new Vector3(Thickness * 2f, len * 0.5f, Thickness * 2f);
            fist.position = b;
            fist.rotation = tube.rotation;
        }

    }
}
