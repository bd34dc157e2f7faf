using UnityEngine;
using UnityEngine.Rendering;

namespace JujutsuWand
{
    /// <summary>
    /// A material that shows through walls, drawn with the UI shader and its depth test
    /// turned off.
    /// </summary>
    internal static class InoOverlay
    {
        private static Shader shader;
        private static bool checkedShader;

        /// <summary>Whether anything can be drawn through walls at all.</summary>
        public static bool Available
        {
            get
            {
                if (!checkedShader)
                {
                    checkedShader = true;
                    // Looked up once; the result is kept even when the shader is not there.
                    shader = Shader.Find("UI/Default");
                    if (shader == null)
                        Plugin.Log.LogWarning("Ino Wand: the UI shader wasn't found, so things can't be shown through walls.");
                }
                return shader != null;
            }
        }

        /// <summary>A colour you can see through walls.</summary>
        public static Material OnTop(Color c)
        {
            // Callers get null when the shader is missing and must handle it.
            if (!Available) return null;
            // Queue 4000 draws after the usual opaque and transparent geometry.
            var m = new Material(shader) { name = "MOD_InoOverlay", hideFlags = HideFlags.HideAndDontSave, renderQueue = 4000 };
            // Turns the depth test off so it shows through walls; a failure here is ignored and
            // the material is kept.
            try { m.SetInt("unity_GUIZTestMode", (int)CompareFunction.Always); } catch (System.Exception) { }
            Fx.SetColor(m, c);
            return m;
        }
    }
}
