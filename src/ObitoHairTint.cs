/*
 * Recolours a pawn's hair and can undo it. Apply first tries costume colour properties whose name
 * contains "hair" (any case), writing the colour to each mapped runtime material that has that
 * property. Only if that changes nothing does it fall back to materials on hair-named renderers,
 * or materials whose own name mentions hair, trying a fixed list of colour properties. Every write
 * goes through Set, which records the prior colour once per material and property, so Restore can
 * write it back. Apply returns the instance only when something changed, and one static flag
 * limits logging to the first call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Turns a pawn's hair to a colour for a while. Hair colour is looked up first among the
    /// costume colour properties whose name mentions hair, then on materials that are clearly hair.
    /// Each material's old colour is remembered so <see cref="Restore"/> can put it back.
    /// </summary>
    internal class ObitoHairTint
    {
        /// <summary>
        /// Shared by all instances and set after the first Apply, whether it succeeded or failed,
        /// so later calls stay silent.
        /// </summary>
        private static bool logged;

        /// <summary>The materials that should show white, to be undone by <see cref="Restore"/>.</summary>
        public static ObitoHairTint Apply(Pawn pawn, Color color)
        {
            // A null pawn, or a pawn without a PawnMaterial, yields null before anything is
            // touched.
            PawnMaterial pm = pawn != null ? pawn.PawnMaterial : null;
            if (pm == null) return null;
            var tint = new ObitoHairTint();
            string how = "";
            try
            {
                var setups = pm.rendererSetups;
                // The costume colour: PropertyRendererMapping tells which property on which
                // renderer material each costume colour is written to.
                var mappings = pm.propertyRendererMappings;
                if (mappings != null)
                {
                    foreach (var m in mappings)
                    {
                        if (m == null || m.targets == null || string.IsNullOrEmpty(m.propertyName)
                            || m.propertyName.IndexOf("hair", StringComparison.OrdinalIgnoreCase) < 0)
                            continue;
                        int id = Shader.PropertyToID(m.propertyName);
                        foreach (var target in m.targets)
                        {
                            var mat = target == null ? null : RuntimeMaterial(setups, target.targetRenderer, target.materialIndex);
                            if (mat != null && mat.HasColor(id))
                                tint.Set(mat, id, color);
                        }
                        // This is rechecked after each hair mapping, so once any change exists the
                        // label names the last matching mapping visited.
                        if (tint.changes.Count > 0) how = "costume colour '" + m.propertyName + "'";
                    }
                }
                // The fallback runs only when the costume path changed nothing.
                if (tint.changes.Count == 0 && setups != null)
                {
                    // Fall back to any material that is clearly meant to be the hair.
                    foreach (var setup in setups)
                    {
                        if (setup == null || setup.targetRenderer == null || setup.runtimeMaterials == null) continue;
                        // A hair-named renderer lets all of its materials through; otherwise each
                        // material's own name must contain "hair".
                        bool namedHair = setup.targetRenderer.name.IndexOf("hair", StringComparison.OrdinalIgnoreCase) >= 0;
                        foreach (var mat in setup.runtimeMaterials)
                        {
                            if (mat == null) continue;
                            if (!namedHair && mat.name.IndexOf("hair", StringComparison.OrdinalIgnoreCase) < 0) continue;
                            // Every listed property the material has is set, not just the first
                            // one found.
                            foreach (string prop in new[] { "_HairColor", "_BaseColor", "_Color", "_Tint", "_MainColor" })
                            {
                                int id = Shader.PropertyToID(prop);
                                if (mat.HasColor(id)) tint.Set(mat, id, color);
                            }
                        }
                    }
                    if (tint.changes.Count > 0) how = "hair material";
                }
            }
            catch (Exception e)
            {
                if (!logged) Plugin.Log.LogWarning("Ten-Tails: couldn't change the hair colour: " + e.Message);
                logged = true;
                // Undo whatever was set before the failure, then report that nothing changed.
                tint.Restore();
                return null;
            }
            if (!logged)
            {
                logged = true;
                Plugin.Log.LogInfo(tint.changes.Count > 0
                    ? $"Ten-Tails: hair turned white ({how}, {tint.changes.Count} setting(s))."
                    : "Ten-Tails: the player model has no hair colour or hair material to change, so the hair stays as it is.");
            }
            // Null means nothing was changed, so the caller has nothing to restore.
            return tint.changes.Count > 0 ? tint : null;
        }

        /// <summary>
        /// Only the first setup for the renderer is used; an out-of-range index gives null without
        /// looking at later setups.
        /// </summary>
        private static Material RuntimeMaterial(PawnMaterial.RendererMaterialSetup[] setups, Renderer renderer, int index)
        {
            if (setups == null || renderer == null) return null;
            foreach (var setup in setups)
            {
                if (setup == null || setup.targetRenderer != renderer || setup.runtimeMaterials == null) continue;
                return index >= 0 && index < setup.runtimeMaterials.Length ? setup.runtimeMaterials[index] : null;
            }
            return null;
        }

        private readonly List<Change> changes = new List<Change>();
        private class Change { public Material Mat; public int Id; public Color Old; }

        private void Set(Material m, int id, Color color)
        {
            // Skips a pair that is already recorded, so Old keeps the true original: if two
            // mappings hit the same material and property, a second record would capture the tint
            // as the old colour.
            foreach (var c in changes) if (c.Mat == m && c.Id == id) return;
            changes.Add(new Change { Mat = m, Id = id, Old = m.GetColor(id) });
            m.SetColor(id, color);
        }

        public void Restore()
        {
            foreach (var c in changes)
            {
                // Each entry is restored on its own, so a failing or destroyed material does not
                // stop the rest.
                try { if (c.Mat != null) c.Mat.SetColor(c.Id, c.Old); }
                catch (Exception) { }
            }
            // Cleared so that a second Restore does nothing.
            changes.Clear();
        }
    }
}
