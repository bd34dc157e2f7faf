/*
 * Recolours colours, gradients, particle systems, trails, lines, lights and materials to a target
 * hue while each value keeps its own brightness and alpha. ToHue is the core step, and the
 * gradient overloads apply it to each key. HueShiftHierarchy walks a prefab and applies them in
 * place, swapping renderer materials for recoloured clones through a cache the caller supplies.
 * Multiply is a separate path that tints clones of a prefab's materials by a colour.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Hue-shift an already-chosen colour without changing its brightness or alpha.</summary>
    internal static class Recolor
    {
        public static Color ToHue(Color c, float hue, float minSaturation)
        {
            float h, s, v;
            // Only hue is replaced; saturation is raised to at least minSaturation and value is
            // kept, with HDR on so values above one survive. Pure red with hue 0.5 and minimum 0
            // goes from (0,1,1) to (0.5,1,1) in HSV, giving cyan.
            Color.RGBToHSV(c, out h, out s, out v);
            Color rgb = Color.HSVToRGB(hue, Mathf.Max(s, minSaturation), v, true);
            rgb.a = c.a;
            return rgb;
        }

        public static Gradient Hue(Gradient g, float hue, float minSat)
        {
            if (g == null)
            {
                return null;
            }
            // colorKeys hands back a copy, so the source gradient is untouched; a new one is built
            // from the shifted keys and the original alpha keys.
            GradientColorKey[] keys = g.colorKeys;
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i].color = ToHue(keys[i].color, hue, minSat);
            }
            Gradient n = new Gradient { mode = g.mode };
            n.SetKeys(keys, g.alphaKeys);
            return n;
        }

        public static ParticleSystem.MinMaxGradient Hue(ParticleSystem.MinMaxGradient m, float hue, float minSat)
        {
            switch (m.mode)
            {
                case ParticleSystemGradientMode.Color:
                    return new ParticleSystem.MinMaxGradient(ToHue(m.color, hue, minSat));
                case ParticleSystemGradientMode.TwoColors:
                    return new ParticleSystem.MinMaxGradient(
                        ToHue(m.colorMin, hue, minSat), ToHue(m.colorMax, hue, minSat));
                case ParticleSystemGradientMode.Gradient:
                    return new ParticleSystem.MinMaxGradient(Hue(m.gradient, hue, minSat));
                case ParticleSystemGradientMode.TwoGradients:
                    return new ParticleSystem.MinMaxGradient(
                        Hue(m.gradientMin, hue, minSat), Hue(m.gradientMax, hue, minSat));
                case ParticleSystemGradientMode.RandomColor:
                    // The gradient constructor sets Gradient mode, so RandomColor is put back
                    // afterwards.
                    return new ParticleSystem.MinMaxGradient(Hue(m.gradient, hue, minSat))
                    { mode = ParticleSystemGradientMode.RandomColor };
                default:
                    // Any other mode is returned unchanged.
                    return m;
            }
        }

        /// <summary>Recolour the hierarchy in place: particles (all gradient modes, trail colours and trail
        /// materials), trails, lines, lights. Renderer materials are swapped to hue-shifted clones.
        /// Returns how many components were recoloured.</summary>
        public static int HueShiftHierarchy(GameObject root, float hue, float minSat,
            Dictionary<Material, Material> cache)
        {
            var recolored = 0;
            // The true argument includes inactive children, so templates held under an inactive
            // parent are recoloured too.
            foreach (var ps in root.GetComponentsInChildren<ParticleSystem>(true))
            {
                // The module structs write straight through to the particle system, so assigning
                // to these locals changes it in place.
                ParticleSystem.MainModule main = ps.main;
                main.startColor = Hue(main.startColor, hue, minSat);
                ParticleSystem.ColorOverLifetimeModule col = ps.colorOverLifetime;
                // Only enabled modules are touched, while the start colour is shifted on every
                // system.
                if (col.enabled) col.color = Hue(col.color, hue, minSat);
                ParticleSystem.ColorBySpeedModule cbs = ps.colorBySpeed;
                if (cbs.enabled) cbs.color = Hue(cbs.color, hue, minSat);
                ParticleSystem.TrailModule trails = ps.trails;
                if (trails.enabled)
                {
                    trails.colorOverLifetime = Hue(trails.colorOverLifetime, hue, minSat);
                    trails.colorOverTrail = Hue(trails.colorOverTrail, hue, minSat);
                }
                ParticleSystemRenderer r = ps.GetComponent<ParticleSystemRenderer>();
                if (r != null && r.trailMaterial != null)
                {
                    // The trail material goes through the same cache, so a material already cloned
                    // for another renderer is reused.
                    r.trailMaterial = HueMaterial(r.trailMaterial, hue, minSat, cache);
                }
                recolored++;
            }
            foreach (var tr in root.GetComponentsInChildren<TrailRenderer>(true))
            {
                tr.colorGradient = Hue(tr.colorGradient, hue, minSat);
                recolored++;
            }
            foreach (var lr in root.GetComponentsInChildren<LineRenderer>(true))
            {
                lr.colorGradient = Hue(lr.colorGradient, hue, minSat);
                recolored++;
            }
            foreach (var l in root.GetComponentsInChildren<Light>(true))
            {
                l.color = ToHue(l.color, hue, minSat);
                recolored++;
            }
            // This loop also covers particle, trail and line renderers, since they derive from
            // Renderer, so each of those objects adds to the count twice: one particle system
            // yields 2.
            foreach (var rend in root.GetComponentsInChildren<Renderer>(true))
            {
                Material[] ms = rend.sharedMaterials;
                for (var i = 0; i < ms.Length; i++)
                {
                    if (ms[i] != null)
                    {
                        ms[i] = HueMaterial(ms[i], hue, minSat, cache);
                    }
                }
                // sharedMaterials returns a copy, so the edited array must be assigned back for
                // the swap to take effect.
                rend.sharedMaterials = ms;
                recolored++;
            }
            return recolored;
        }

        /// <summary>Hue-shifted CLONE of a material: shared source materials recolour every object sharing them.</summary>
        private static Material HueMaterial(Material m, float hue, float minSat,
            Dictionary<Material, Material> cache)
        {
            Material shared;
            // Keyed by source material: passing the same cache across calls maps every object
            // sharing a material onto one clone, and the clones are not destroyed here.
            if (cache.TryGetValue(m, out shared))
            {
                return shared;
            }
            Material clone = new Material(m)
            { name = m.name + " (recolored)", hideFlags = HideFlags.HideAndDontSave };
            Shader shader = clone.shader;
            int count = shader.GetPropertyCount();
            // Every colour property the shader declares is shifted, not only the main colour.
            for (int i = 0; i < count; i++)
            {
                if (shader.GetPropertyType(i) != UnityEngine.Rendering.ShaderPropertyType.Color) continue;
                string name = shader.GetPropertyName(i);
                clone.SetColor(name, ToHue(clone.GetColor(name), hue, minSat));
            }
            cache[m] = clone;
            return clone;
        }

        /// <summary>Multiply the colors of a prefab ONCE with a clone of each renderer's material (shared
        /// source materials are left untouched). Particle, line and trail renderers are skipped.</summary>
        public static void Multiply(GameObject root, Color tint, Renderer skip)
        {
            // Local to the call, so renderers in this prefab that share a material share one
            // tinted clone.
            Dictionary<Material, Material> clones = new Dictionary<Material, Material>();
            Renderer[] all = root.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < all.Length; i++)
            {
                Renderer r = all[i];
                if (r == null || r == skip || r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer)
                {
                    continue;
                }
                Material[] mats = r.sharedMaterials;
                bool changed = false;
                for (int m = 0; m < mats.Length; m++)
                {
                    Material src = mats[m];
                    if (src == null)
                    {
                        continue;
                    }
                    Material c;
                    if (!clones.TryGetValue(src, out c))
                    {
                        c = new Material(src)
                        {
                            name = src.name + " (tinted)",
                            hideFlags = HideFlags.HideAndDontSave
                        };
                        // _BaseColor is tried before _Color; a material with neither is still
                        // cloned and swapped in but keeps its colours.
                        if (c.HasProperty("_BaseColor"))
                        {
                            // Colours multiply per channel: (0.8, 0.6, 0.4, 1) times (0.5, 1, 1,
                            // 1) gives (0.4, 0.6, 0.4, 1).
                            c.SetColor("_BaseColor", c.GetColor("_BaseColor") * tint);
                        }
                        else if (c.HasProperty("_Color"))
                        {
                            c.color = c.color * tint;
                        }
                        clones[src] = c;
                    }
                    mats[m] = c;
                    changed = true;
                }
                if (changed)
                {
                    // The renderer now holds the clones, so calling Multiply again on the same
                    // root tints them again and the tint compounds.
                    r.sharedMaterials = mats;
                }
            }
        }
    }
}
