using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    /// <summary>
    /// Recolours a clone to the JoGo red, for both kinds of effect it can be made of:
    /// the hand-built blast (particle systems and meshes) and a VFX Graph tornado.
    /// A clone is a separate set of materials, so the game's own objects are left untouched.
    /// </summary>
    internal static class JogoRed
    {
        /// <summary>
        /// Hue 0 is red on the 0–1 hue wheel that Color.RGBToHSV uses.
        /// </summary>
        private const float Hue = 0f;            // pure red
        private const float MinSaturation = 0.85f; // rich crimson rather than pale pink

        /// <summary>
        /// Recolours a clone's materials and effect graphs to red and greys its coloured textures.
        /// Graphs that can't be recoloured are disabled and counted in <paramref name="hiddenGraphs"/>.
        /// Returns how many things were changed.
        /// </summary>
        public static int Recolor(GameObject root, Dictionary<Material, Material> cache, out int hiddenGraphs)
        {
            hiddenGraphs = 0;
            if (root == null) return 0;
            // Materials are recoloured first so that the cache holds this clone's materials before
            // GreyTextures walks it.
            int n = JujutsuWand.Recolor.HueShiftHierarchy(root, Hue, MinSaturation, cache);
            foreach (var vfx in root.GetComponentsInChildren<VisualEffect>(true))
            {
                int r = RecolorGraph(vfx);
                if (r > 0) n += r;
                else { vfx.enabled = false; hiddenGraphs++; }
            }
            n += GreyTextures(cache);
            return n;
        }

        /// <summary>
        /// One red object made from <paramref name="source"/>: a clone of it (Registry.CloneVisualPrefab — never the
        /// prefab itself), recoloured. Bookkeeping accumulates into
        /// <paramref name="count"/> and <paramref name="hidden"/>.
        /// </summary>
        public static GameObject RedCopy(GameObject source, string name, Dictionary<Material, Material> cache,
            ref int count, ref int hidden)
        {
            if (source == null) return null;
            // Only the clone is recoloured; the source prefab's materials are never changed here.
            GameObject clone = Registry.CloneVisualPrefab(source, name);
            count += Recolor(clone, cache, out int h);
            hidden += h;
            return clone;
        }

        /// <summary>
        /// Moves the hue of every exposed gradient and colour of the graph to red and tops up the
        /// saturation. Graphs with nothing it can recolour return 0 and the caller hides them.
        /// </summary>
        private static int RecolorGraph(VisualEffect vfx)
        {
            int n = 0;
            try
            {
                var asset = vfx.visualEffectAsset;
                if (asset == null) return 0;
                var props = new List<VFXExposedProperty>();
                asset.GetExposedProperties(props);
                foreach (var p in props)
                {
                    string label = (p.name ?? string.Empty).ToLowerInvariant();
                    int id = Shader.PropertyToID(p.name);
                    if (p.type == typeof(Gradient))
                    {
                        if (vfx.HasGradient(id)) { vfx.SetGradient(id, JujutsuWand.Recolor.Hue(vfx.GetGradient(id), Hue, MinSaturation)); n++; }
                    }
                    else if (p.type == typeof(Color))
                    {
                        // Exposed colours are read and written through Vector4 access.
                        if (vfx.HasVector4(id))
                        {
                            Vector4 c = vfx.GetVector4(id);
                            Color o = JujutsuWand.Recolor.ToHue(new Color(c.x, c.y, c.z, c.w), Hue, MinSaturation);
                            // The original alpha is kept; only the colour is changed.
                            vfx.SetVector4(id, new Vector4(o.r, o.g, o.b, c.w));
                            n++;
                        }
                    }
                    else if (p.type == typeof(Vector4) && (label.Contains("color") || label.Contains("colour") || label.Contains("tint")))
                    {
                        if (vfx.HasVector4(id))
                        {
                            Vector4 c = vfx.GetVector4(id);
                            Color o = JujutsuWand.Recolor.ToHue(new Color(c.x, c.y, c.z, c.w), Hue, MinSaturation);
                            vfx.SetVector4(id, new Vector4(o.r, o.g, o.b, c.w));
                            n++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // If reading the graph fails for any reason, hiding it is the safe outcome.
                Plugin.Log.LogWarning("Fire Tornado: an effect graph couldn't be recoloured: " + e.Message);
                return 0;
            }
            return n;
        }

        // The colour artwork is read from a few places, depending on the shader: plain and emissive
        // maps, and the lit layered shader's base colour map.
        private static readonly string[] TextureNames = { "_BaseMap", "_MainTex", "_EmissionMap", "_BaseColorMap" };

        /// <summary>
        /// Replaces each coloured texture the clone's materials use with a greyscale copy of itself,
        /// so the recoloured material tint decides the colour. The copies belong to this clone's
        /// materials only.
        /// </summary>
        private static int GreyTextures(Dictionary<Material, Material> cache)
        {
            int changed = 0;
            // Shared within one call, so a texture used by several materials or slots is greyed
            // only once; a null result is cached too, so it isn't tried again.
            var done = new Dictionary<Texture, Texture2D>();
            foreach (var m in cache.Values)
            {
                if (m == null) continue;
                foreach (var name in TextureNames)
                {
                    if (!m.HasProperty(name)) continue;
                    var src = m.GetTexture(name) as Texture2D;
                    if (src == null) continue;
                    if (!done.TryGetValue(src, out var grey))
                    {
                        grey = Grey(src);
                        done[src] = grey;
                    }
                    if (grey == null) continue;
                    m.SetTexture(name, grey);
                    changed++;
                }
            }
            return changed;
        }

        /// <summary>
        /// A greyscale copy of the texture, blending each pixel's brightest channel with its luminance.
        /// Returns null when the texture has little colour or can't be read back, so it's left alone
        /// rather than blanked.
        /// </summary>
        private static Texture2D Grey(Texture2D tex)
        {
            RenderTexture copy = null;
            RenderTexture previous = RenderTexture.active;
            try
            {
                // A read-back that is capped at 512 keeps large textures cheap; for example, a
                // 2048×1024 map becomes 512×512.
                int w = Mathf.Clamp(tex.width, 4, 512);
                int h = Mathf.Clamp(tex.height, 4, 512);

                // Blitting to a render texture and reading that back works even when the source
                // texture isn't readable from the CPU.
                copy = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
                Graphics.Blit(tex, copy);
                RenderTexture.active = copy;

                var dst = new Texture2D(w, h, TextureFormat.RGBA32, true, false)
                {
                    name = tex.name + " (grey)",
                    hideFlags = HideFlags.HideAndDontSave
                };
                dst.ReadPixels(new Rect(0f, 0f, w, h), 0, 0, false);
                var px = dst.GetPixels32();

                // A map with little colour in it — black ink, pure white particles — has nothing to
                // take the colour out of.
                double chromaSum = 0; int sampled = 0;
                // Every seventh pixel is sampled to judge how much colour there is; pixels with
                // alpha below 16 are skipped, and pixels no brighter than 8 are counted with zero
                // chroma.
                for (int i = 0; i < px.Length; i += 7)
                {
                    var c = px[i];
                    if (c.a < 16) continue;
                    int max = Mathf.Max(c.r, Mathf.Max(c.g, c.b)), min = Mathf.Min(c.r, Mathf.Min(c.g, c.b));
                    if (max > 8) chromaSum += (max - min) / (double)max;
                    sampled++;
                }
                // For example, an average chroma of 0.15 counts as colourless and the texture is
                // kept as it is.
                if (sampled == 0 || chromaSum / sampled < 0.2)
                {
                    Object.Destroy(dst);
                    return null;
                }

                for (int i = 0; i < px.Length; i++)
                {
                    var c = px[i];
                    int brightness = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
                    // 70% of the brightest channel plus 30% of the luminance; pure red 255,0,0
                    // gives 178.5 + 23 = 201.5, which rounds to 202, so saturated areas stay
                    // bright.
                    int lifted = Mathf.RoundToInt(brightness * 0.7f + (0.30f * c.r + 0.59f * c.g + 0.11f * c.b) * 0.3f);
                    byte v = (byte)Mathf.Clamp(lifted, 0, 255);
                    px[i] = new Color32(v, v, v, c.a);
                }

                dst.SetPixels32(px);
                dst.wrapMode = tex.wrapMode;
                dst.filterMode = tex.filterMode;
                // Apply regenerates the mipmaps and makes the texture no longer readable, which
                // frees its CPU copy.
                dst.Apply(true, true);
                return dst;
            }
            catch (Exception e)
            {
                Plugin.Log.LogInfo("Fire Tornado: kept a texture as it is (" + e.Message + ").");
                return null;
            }
            finally
            {
                // The previous render target is restored and the temporary texture is released
                // even when an exception is thrown.
                RenderTexture.active = previous;
                if (copy != null) RenderTexture.ReleaseTemporary(copy);
            }
        }
    }
}
