/*
 * Recolors an object and its children: Apply optionally rescales it, tints each mesh-like
 * renderer's materials with Fx colors, enables emission where supported and caches all child
 * lights, which LateUpdate then holds at the edge color.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using FMODUnity;

namespace JujutsuWand
{
    internal class RikaStyle : MonoBehaviour
    {
        private Light[] lights; private bool applied = false;
        public void Apply(float scale)
        {
            // A scale of 0.05 or less keeps the current size.
            if (scale > 0.05f) transform.localScale = Vector3.one * scale;
            lights = GetComponentsInChildren<Light>(true);
            foreach (var r in GetComponentsInChildren<Renderer>(true))
            {
                if (r == null || r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue;
                // Renderer.materials yields per-renderer instances, so shared materials stay
                // untouched.
                var mats = r.materials;
                foreach (var m in mats) { if (m == null) continue; Fx.SetColor(m, Fx.RikaSkin); if (m.HasProperty("_EmissionColor")) { m.EnableKeyword("_EMISSION"); m.SetColor("_EmissionColor", Fx.CursedEdge * 1.5f); } }
                r.materials = mats;
            }
            applied = true;
        }
        /// <summary>
        /// Runs every frame after Update, overwriting light colors changed elsewhere; does nothing
        /// until Apply has run.
        /// </summary>
        void LateUpdate() { if (!applied || lights == null) return; foreach (var l in lights) if (l != null) l.color = Fx.CursedEdge; }
    }
}
