/*
 * Recolours hair colour properties on a pawn's runtime materials and records each original colour
 * so it can be put back later. Apply first uses the pawn material's property-to-renderer mappings,
 * tinting only mapped slots whose property name contains "hair". Only if that changes nothing does
 * it scan renderers and materials with "hair" in their names for a fixed list of colour
 * properties. Every change goes through Set, which records the old colour once per material and
 * property; Restore writes those colours back and empties the record. A single static flag allows
 * only one log message per process.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Recolours a player's hair for Obito's transformation. It reads YAPYAP's
    /// PawnMaterial mapping when the character model has one, otherwise it falls back to
    /// obvious hair materials/properties on the pawn, and it restores every stored colour
    /// when the transformation ends.
    /// </summary>
    internal class ObitoHairTint
    {
        /// <summary>
        /// One entry per material and property actually tinted, in the order they were changed.
        /// Restore walks this list to undo them.
        /// </summary>
        private readonly List<Change> changes = new List<Change>();

        private class Change
        {
            public Material Mat;
            public int Id;
            public Color Old;
        }

        /// <summary>
        /// Shared by all instances. After the first Apply logs anything (success, nothing to
        /// change, or failure), no later call logs again.
        /// </summary>
        private static bool logged;

        /// <summary>Try to repaint the pawn's hair; returns null when nothing could be changed.</summary>
        public static ObitoHairTint Apply(Pawn pawn, Color color)
        {
            var pm = pawn != null ? pawn.PawnMaterial : null;
            // Without a PawnMaterial there is nothing to look up, so no tint object is returned.
            if (pm == null) return null;
            var self = new ObitoHairTint();
            string how = "";
            try
            {
                var setups = pm.rendererSetups;
                var mappings = pm.propertyRendererMappings;
                // 1) The character's own mapping names exactly which renderers
                //    and material slots a colour property belongs to.
                if (mappings != null)
                {
                    foreach (var map in mappings)
                    {
                        if (map == null || map.targets == null || string.IsNullOrEmpty(map.propertyName))
                            continue;
                        // Mappings whose property name lacks "hair" (case-insensitive) are
                        // skipped, so other costume colours stay untouched.
                        if (map.propertyName.IndexOf("hair", StringComparison.OrdinalIgnoreCase) < 0)
                            continue;
                        int id = Shader.PropertyToID(map.propertyName);
                        foreach (var target in map.targets)
                        {
                            var m = target != null
                                ? RuntimeMaterial(setups, target.targetRenderer, target.materialIndex)
                                : null;
                            // A mapped slot is tinted only if its material actually has that
                            // colour property; otherwise it is skipped silently.
                            if (m != null && m.HasColor(id)) self.Set(m, id, color);
                        }
                        // The change count is cumulative across mappings. Once any change exists,
                        // the label takes the name of the latest hair mapping processed.
                        if (self.changes.Count > 0) how = "costume colour '" + map.propertyName + "'";
                    }
                }
                // 2) Otherwise look at the named hair renderer/material directly.
                if (self.changes.Count == 0 && setups != null)
                {
                    foreach (var setup in setups)
                    {
                        if (setup == null || setup.targetRenderer == null || setup.runtimeMaterials == null)
                            continue;
                        // If the renderer's own name contains "hair", every material on it
                        // qualifies; otherwise only materials whose own name contains "hair".
                        bool hairRenderer = setup.targetRenderer.name
                            .IndexOf("hair", StringComparison.OrdinalIgnoreCase) >= 0;
                        foreach (var m in setup.runtimeMaterials)
                        {
                            if (m == null) continue;
                            if (!hairRenderer && m.name.IndexOf("hair", StringComparison.OrdinalIgnoreCase) < 0)
                                continue;
                            // Every listed colour property the material has is tinted, so one
                            // material can add several entries to the record.
                            foreach (var prop in new[] { "_HairColor", "_BaseColor", "_Color", "_Tint", "_MainColor" })
                            {
                                int id = Shader.PropertyToID(prop);
                                if (m.HasColor(id)) self.Set(m, id, color);
                            }
                        }
                    }
                    if (self.changes.Count > 0) how = "hair material";
                }
            }
            catch (Exception e)
            {
                // On any exception, colours already changed in this call are put back and null is
                // returned, so the caller is never left holding a partial tint.
                if (!logged)
                    Plugin.Log.LogWarning("Ten-Tails: couldn't change the hair colour: " + e.Message);
                logged = true;
                self.Restore();
                return null;
            }
            if (!logged)
            {
                logged = true;
                Plugin.Log.LogInfo(self.changes.Count > 0
                    ? string.Format("Ten-Tails: hair turned white ({0}, {1} setting(s)).", how, self.changes.Count)
                    : "Ten-Tails: the player model has no hair colour or hair material to change, so the hair stays as it is.");
            }
            // Null means nothing was changed, so the caller has nothing to restore.
            return self.changes.Count > 0 ? self : null;
        }

        /// <summary>The material the setup keeps per mapping target, or null if it no longer exists.</summary>
        private static Material RuntimeMaterial(PawnMaterial.RendererMaterialSetup[] setups,
            Renderer renderer, int index)
        {
            if (setups == null || renderer == null) return null;
            // Only the first setup whose renderer matches is used. An out-of-range index on that
            // setup returns null rather than trying later setups.
            foreach (var setup in setups)
            {
                if (setup == null || setup.targetRenderer != renderer || setup.runtimeMaterials == null)
                    continue;
                return index >= 0 && index < setup.runtimeMaterials.Length
                    ? setup.runtimeMaterials[index]
                    : null;
            }
            return null;
        }

        /// <summary>
        /// Skips a material and property pair that is already recorded. When renderers share one
        /// material, this keeps Old as the true original colour instead of the tint.
        /// </summary>
        private void Set(Material m, int id, Color color)
        {
            foreach (var c in changes)
                if (c.Mat == m && c.Id == id) return; // already tinted (shared material)
            changes.Add(new Change { Mat = m, Id = id, Old = m.GetColor(id) });
            m.SetColor(id, color);
        }

        public void Restore()
        {
            foreach (var c in changes)
            {
                // Each restore is guarded on its own, and destroyed materials are skipped, so one
                // failure does not stop the rest.
                try { if (c.Mat != null) c.Mat.SetColor(c.Id, c.Old); }
                catch (Exception) { }
            }
            // Clearing the record makes a second Restore do nothing.
            changes.Clear();
        }
    }
}
