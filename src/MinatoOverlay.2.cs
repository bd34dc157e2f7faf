using Mirror;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    // Materials and parts for the Flying Thunder God mark. A UI shader with its depth test set
    // to Always lets the mark show through floors and walls.
    internal static class MinatoOverlay
    {
        private static Shader shader;
        private static bool checkedShader;

        // A UI material in the given colour, drawn late and through walls. Falls back to a plain
        // tinted material when the UI shader can't be found.
        public static Material Make(Color c)
        {
            // The shader lookup is tried only once. When it fails, later calls go straight to the
            // fallback without warning again.
            if (!MinatoOverlay.checkedShader)
            {
                MinatoOverlay.checkedShader = true;
                MinatoOverlay.shader = Shader.Find("UI/Default");
                if (MinatoOverlay.shader == null)
                {
                    Plugin.Log.LogWarning("Flying Thunder God: the UI shader wasn't found, so your mark only shows when it's in plain sight.");
                }
            }
            Material material;
            if (MinatoOverlay.shader != null)
            {
                // HideAndDontSave keeps the material out of the scene and out of scene saves.
                // Render queue 4000 draws it after the opaque and transparent geometry.
                material = new Material(MinatoOverlay.shader) { name = "MOD_MinatoMark", hideFlags = HideFlags.HideAndDontSave, renderQueue = 4000 };
                try
                {   // Draw through walls
                    // UI/Default reads its depth test from this property. Any exception is
                    // swallowed, and the material is then used with its default depth test.
                    material.SetInt("unity_GUIZTestMode", (int)CompareFunction.Always);
                }
                catch (System.Exception) { }
            }
            else
            {
                material = Fx.Tinted(c);
            }
            // The colour is applied on both paths, so the fallback and the UI material get the
            // same tint.
            Fx.SetColor(material, c);
            return material;
        }

        // A part of the mark, with its mesh swapped for the game's own primitive where one exists.
        public static Transform Part(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale, Vector3 euler, Material mat)
        {
            GameObject go = Fx.Part(parent, type, pos, scale, euler, mat);
            MeshFilter mf = go.GetComponent<MeshFilter>();
            if (mf != null)
            {
                // The current mesh is passed along with the type, presumably as the fallback when
                // the game has no matching primitive.
                mf.sharedMesh = GameLook.Primitive(type, mf.sharedMesh);
            }
            return go.transform;
        }
    }
}
