/*
 * Picks the game's most used lit shader and an opaque material on it by scanning the catalog's
 * prefabs, then sorts the shader's properties into base colour, main texture, glow and detail maps
 * to clear. Solid copies that reference material into flat-coloured materials, and the SetColor,
 * SetEmission, SetTexture and SetSmoothness helpers change only materials on that shader. Discover
 * runs the scan once; reference and colorProp, which Solid relies on, are set only by that scan,
 * and Found turns true only when it finishes. Primitive and EnsureColors give meshes a white
 * vertex-colour array, cached per primitive type and per mesh. GameParts takes effects, sounds, a
 * status and tuning numbers from the game's spells through the catalog, logs what it can't find,
 * and HoldInPlace applies the borrowed lock status to a pawn.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;

namespace JujutsuWand
{
    internal static class GameLook
    {
        /// <summary>
        /// Colour properties whose name or description mentions emission but not overlay; Solid
        /// sets every one to black, then SetEmission lights only emissionProp.
        /// </summary>
        private static readonly List<string> emissionColors = new List<string>();
        /// <summary>
        /// Visible 2D texture properties with "emission" in the name; SetEmission switches them
        /// between the white texture and null.
        /// </summary>
        private static readonly List<string> emissionTexProps = new List<string>();
        /// <summary>
        /// Detail-style maps (normal, bump, occlusion, metal, gloss and the like) that Solid sets
        /// to null; the chosen main texture is taken out of this list after the scan.
        /// </summary>
        private static readonly List<string> clearTexProps = new List<string>();
        /// <summary>
        /// Numeric "_has…" or "_use…" toggles whose name contains the stem of a cleared map; Solid
        /// sets each to 0.
        /// </summary>
        private static readonly List<string> mapSwitches = new List<string>();
        /// <summary>
        /// One readable copy of each primitive mesh with vertex colours, keyed only by primitive
        /// type.
        /// </summary>
        private static readonly Dictionary<PrimitiveType, Mesh> coloredPrimitives = new Dictionary<PrimitiveType, Mesh>();
        /// <summary>
        /// Meshes EnsureColors has already handled, added before the work so a mesh that throws is
        /// not tried again.
        /// </summary>
        private static readonly HashSet<Mesh> colored = new HashSet<Mesh>();
        /// <summary>
        /// Keywords Solid turns off on each copy so the reference's detail-map, alpha and overlay
        /// variants don't carry over.
        /// </summary>
        private static readonly string[] OffKeywords =
        {
            "_NORMALMAP", "_DETAIL_MULX2", "_DETAIL_SCALED", "_OCCLUSIONMAP",
            "_METALLICSPECGLOSSMAP", "_SPECGLOSSMAP", "_PARALLAXMAP",
            "_ALPHATEST_ON", "_ALPHABLEND_ON", "_ALPHAPREMULTIPLY_ON",
            "_SURFACE_TYPE_TRANSPARENT", "_EMISSIONOVERLAY_ON", "DITHER_ALPHA",
            "_REFRACTION", "_UNLIT_ON"
        };

        /// <summary>
        /// The opaque material Solid copies; stays null if Find stops at the shader step.
        /// </summary>
        private static Material reference;
        private static Shader shader;
        private static string colorProp;
        private static string texProp;
        private static string emissionProp;
        /// <summary>
        /// On when at least half of the opaque materials on the chosen shader use vertex snap.
        /// </summary>
        private static bool snap;
        /// <summary>
        /// Set before Find runs, so Discover scans at most once even when Find throws.
        /// </summary>
        private static bool searched;

        public static bool Found { get; private set; }
        public static bool Active { get { return Found && Cfg.GameShading.Value; } }
        /// <summary>
        /// True once a colour property with "emission" in its name or description, and no
        /// "overlay", was found.
        /// </summary>
        public static bool CanGlow { get { return emissionProp != null; } }

        public static bool HasProperty(string name)
        {
            // False until a shader has been chosen.
            return shader != null && shader.FindPropertyIndex(name) >= 0;
        }

        public static bool Owns(Material m)
        {
            // Compares shader identity, so the setters leave materials on any other shader
            // untouched.
            return m != null && shader != null && m.shader == shader;
        }

        public static void Discover(Catalog catalog)
        {
            if (searched) return;
            searched = true;
            // On an exception Found is set false; fields Find had already filled stay as they
            // were.
            try { Find(catalog); }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Game look: couldn't read the game's materials (" + e.Message + "); the mod's shapes keep the plain URP look.");
                Found = false;
            }
        }

        private static void Find(Catalog catalog)
        {
            // usage counts material slots per shader; despite its name, opaque counts slots per
            // material for every material, and the render-queue check that keeps opaque ones comes
            // later.
            var usage = new Dictionary<Shader, int>();
            var opaque = new Dictionary<Material, int>();
            var onMonsters = new HashSet<Material>();
            int monsters = 0;

            foreach (GameObject prefab in catalog.Prefabs)
            {
                if (prefab == null) continue;
                // Materials on NPC prefabs get a bonus when the reference material is chosen.
                bool isNpc = prefab.GetComponent<YAPYAP.NpcBehaviour>() != null;
                if (isNpc) monsters++;
                foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
                {
                    // Only mesh and skinned mesh renderers count, so particle, line and sprite
                    // renderers never influence the choice.
                    if (!(renderer is MeshRenderer) && !(renderer is SkinnedMeshRenderer)) continue;
                    foreach (Material m in renderer.sharedMaterials)
                    {
                        if (m == null || m.shader == null) continue;
                        int count;
                        // Counts slots rather than materials, so one material used in three slots
                        // adds three.
                        usage[m.shader] = usage.TryGetValue(m.shader, out count) ? count + 1 : 1;
                        int uses;
                        opaque[m] = opaque.TryGetValue(m, out uses) ? uses + 1 : 1;
                        if (isNpc) onMonsters.Add(m);
                    }
                }
            }

            // The ranking only feeds the log line: the eight most used shaders with their slot
            // counts.
            var ranked = new List<KeyValuePair<Shader, int>>(usage);
            ranked.Sort((a, b) => b.Value.CompareTo(a.Value));
            var described = new StringBuilder();
            for (int i = 0; i < ranked.Count && i < 8; i++)
                described.Append(i == 0 ? "" : ", ").Append(ranked[i].Key.name).Append(" x").Append(ranked[i].Value);
            Plugin.Log.LogInfo("Game look: shaders on the game's " + catalog.Prefabs.Count + " network prefabs (" + monsters + " monsters): " + described + ".");

            // Score is slot count plus 100000 if the shader has _EmissionOverlayColor; a shader
            // with 3 slots and that property scores 100003 and beats one with 40 slots and without
            // it. On a tie the first entry in dictionary order stays.
            int best = -1;
            foreach (KeyValuePair<Shader, int> entry in usage)
            {
                Shader s = entry.Key;
                if (ExcludedShader(s.name)) continue;
                int score = entry.Value + (s.FindPropertyIndex("_EmissionOverlayColor") >= 0 ? 100000 : 0);
                if (score > best) { best = score; shader = s; }
            }
            if (shader == null)
            {
                Plugin.Log.LogWarning("Game look: no lit shader found on the game's prefabs; the mod's shapes keep the plain URP look.");
                return;
            }

            // Among materials on the chosen shader, those with render queue above 2500 or an
            // excluded name are skipped; score is slot count plus 1000 if a monster uses it, so 5
            // slots on a monster (1005) beats 300 slots elsewhere.
            int bestZ = -1;
            int opaqueUsers = 0, snapUsers = 0;
            foreach (KeyValuePair<Material, int> entry in opaque)
            {
                Material m = entry.Key;
                if (m.shader != shader) continue;
                // Counted before the queue and name filter, so the snap vote includes transparent
                // and excluded materials too.
                opaqueUsers++;
                // A material counts as snapping if the keyword is on or its _VertexSnap float is
                // above 0.5.
                if (m.IsKeywordEnabled("_VERTEX_SNAP_ON") || (m.HasProperty("_VertexSnap") && m.GetFloat("_VertexSnap") > 0.5f)) snapUsers++;
                if (m.renderQueue > 2500 || ExcludedMaterial(m.name)) continue;
                int score = entry.Value + (onMonsters.Contains(m) ? 1000 : 0);
                if (score > bestZ) { bestZ = score; reference = m; }
            }
            if (reference == null)
            {
                Plugin.Log.LogWarning("Game look: no opaque material uses '" + shader.name + "'; the mod's shapes keep the plain URP look.");
                return;
            }
            // Half or more must snap: 3 of 6 gives 6 >= 6, on; 2 of 5 gives 4 >= 5, off. The
            // shader itself must also declare _VertexSnap.
            snap = HasProperty("_VertexSnap") && snapUsers * 2 >= opaqueUsers && opaqueUsers > 0;

            // Best scores start at 0, so a property scoring 0 is never chosen.
            int bestColor = 0, bestTex = 0, bestEmission = 0;
            var described2 = new StringBuilder();
            var mapFlags = new List<string>();
            int properties = shader.GetPropertyCount();
            for (int i = 0; i < properties; i++)
            {
                string name = shader.GetPropertyName(i);
                string description = shader.GetPropertyDescription(i) ?? string.Empty;
                ShaderPropertyType type = shader.GetPropertyType(i);
                var flags = shader.GetPropertyFlags(i);
                // Hidden properties still go into the log text but are skipped for every choice
                // below.
                bool hidden = (flags & ShaderPropertyFlags.HideInInspector) != 0;
                described2.Append(i == 0 ? "" : ", ").Append(name).Append(':').Append(type).Append(hidden ? "(hidden)" : "");
                string l = name.ToLowerInvariant(), d = description.ToLowerInvariant();
                if (hidden) continue;

                if (type == ShaderPropertyType.Color)
                {
                    int score = ColorScore(l, d, flags);
                    if (score > bestColor) { bestColor = score; colorProp = name; }
                    if ((l.Contains("emission") || d.Contains("emission")) && !l.Contains("overlay") && !d.Contains("overlay"))
                    {
                        emissionColors.Add(name);
                        // An exact _emission wins (900), then _emissioncolor (880), then any other
                        // (500); among equal scores the first stays.
                        int score2 = l == "_emission" ? 900 : l == "_emissioncolor" ? 880 : 500;
                        if (score2 > bestEmission) { bestEmission = score2; emissionProp = name; }
                    }
                }
                else if (type == ShaderPropertyType.Texture && shader.GetPropertyTextureDimension(i) == TextureDimension.Tex2D)
                {
                    int score = TexScore(l, d, flags);
                    if (score > bestTex) { bestTex = score; texProp = name; }
                    // Ramp, matcap, dither, overlay, noise and LUT textures are kept out of both
                    // the glow and the cleared lists, so Solid leaves them as the reference has
                    // them.
                    if (!Has(l, "ramp", "matcap", "dither", "overlay", "noise", "lut"))
                    {
                        if (l.Contains("emission")) emissionTexProps.Add(name);
                        else if (Has(l, "normal", "bump", "occlusion", "detail", "metal", "rough", "gloss", "spec", "height", "parallax")) clearTexProps.Add(name);
                    }
                }
                else if ((type == ShaderPropertyType.Float || type == ShaderPropertyType.Int || type == ShaderPropertyType.Range)
                         && (l.StartsWith("_has") || l.StartsWith("_use")) && (l.Contains("map") || l.Contains("tex")))
                {
                    mapFlags.Add(name);
                }
            }
            // The main texture can be in the cleared list when the MainTexture flag gave it 1000
            // despite a name like "detail"; removing it stops Solid from nulling it.
            if (texProp != null) clearTexProps.Remove(texProp);
            foreach (string flag in mapFlags)
            {
                string fl = flag.ToLowerInvariant();
                foreach (string map in clearTexProps)
                {
                    // Builds a stem by dropping leading underscores and then "texture", "map" and
                    // "tex" in that order: "_NormalMap" gives "normal", which "_usenormalmap"
                    // contains, so that toggle is switched off. Stems shorter than three letters
                    // are ignored.
                    string stem = map.ToLowerInvariant().TrimStart('_').Replace("texture", "").Replace("map", "").Replace("tex", "");
                    if (stem.Length >= 3 && fl.Contains(stem)) { mapSwitches.Add(flag); break; }
                }
            }
            if (texProp == null)
            {
                // Fallback when no name scored: the first visible 2D texture not already sorted or
                // special (mask included here), that the reference actually fills, and whose
                // default is "white".
                for (int i = 0; i < properties; i++)
                {
                    if (shader.GetPropertyType(i) != ShaderPropertyType.Texture || shader.GetPropertyTextureDimension(i) != TextureDimension.Tex2D) continue;
                    if ((shader.GetPropertyFlags(i) & ShaderPropertyFlags.HideInInspector) != 0) continue;
                    string name = shader.GetPropertyName(i);
                    string l = name.ToLowerInvariant();
                    if (clearTexProps.Contains(name) || emissionTexProps.Contains(name) || Has(l, "ramp", "matcap", "dither", "overlay", "noise", "lut", "mask")) continue;
                    if (reference.GetTexture(name) == null) continue;
                    if (shader.GetPropertyTextureDefaultName(i) != "white") continue;
                    texProp = name;
                    Plugin.Log.LogInfo("Game look: taking '" + name + "' as the game's main texture.");
                    break;
                }
            }
            Plugin.Log.LogInfo("Game look: '" + shader.name + "', copied from '" + reference.name + "': colour '" + (colorProp ?? "none")
                + "', texture '" + (texProp ?? "none") + "', glow '" + (emissionProp ?? "none") + "', cleared maps ["
                + string.Join(", ", clearTexProps) + "], vertex snap " + (snap ? "on" : "off") + " (" + snapUsers + " of " + opaqueUsers
                + " game materials). Properties: " + described2 + ".");

            // Without a colour property nothing can tint the copies, so Found stays false.
            if (colorProp == null)
            {
                Plugin.Log.LogWarning("Game look: couldn't tell which property of the game's shader is the colour; the mod's shapes keep the plain URP look.");
                return;
            }
            // Missing a main texture is fatal only if the reference fills some unsorted texture
            // slot that would keep its pattern on the copies; otherwise Found can be true with
            // texProp null.
            if (texProp == null && HasUnknownTexture())
            {
                Plugin.Log.LogWarning("Game look: couldn't tell which texture of the game's shader is the main one; the mod's shapes keep the plain URP look.");
                return;
            }
            Found = true;
        }

        /// <summary>
        /// Unlike the fallback search, this also checks hidden properties and does not skip "mask"
        /// or look at the default texture.
        /// </summary>
        private static bool HasUnknownTexture()
        {
            for (int i = 0, n = shader.GetPropertyCount(); i < n; i++)
            {
                if (shader.GetPropertyType(i) != ShaderPropertyType.Texture || shader.GetPropertyTextureDimension(i) != TextureDimension.Tex2D) continue;
                string name = shader.GetPropertyName(i);
                string l = name.ToLowerInvariant();
                if (clearTexProps.Contains(name) || emissionTexProps.Contains(name) || Has(l, "ramp", "matcap", "dither", "overlay", "noise", "lut")) continue;
                if (reference.GetTexture(name) != null) return true;
            }
            return false;
        }

        private static bool ExcludedShader(string name)
        {
            string n = (name ?? string.Empty).ToLowerInvariant();
            // Substring match on the lowercased name; ExcludedMaterial reuses it on material
            // names.
            return Has(n, "particle", "unlit", "sprite", "ui/", "hidden", "skybox", "outline", "textmesh", "vfx", "decal", "water", "glass", "fog", "transparent");
        }

        private static bool ExcludedMaterial(string name)
        {
            if (ExcludedShader(name)) return true;
            string n = (name ?? string.Empty).ToLowerInvariant();
            // Names that suggest eyes, glowing or shiny surfaces keep a material from becoming the
            // reference.
            return Has(n, "eye", "glow", "emissive", "fire", "ghost", "liquid", "lava", "light", "crystal", "gem", "metal", "gold", "chrome");
        }

        private static bool Has(string s, params string[] parts)
        {
            // Plain case-sensitive substring test; callers pass lowercased text.
            foreach (string p in parts) if (s.Contains(p)) return true;
            return false;
        }

        /// <summary>
        /// Ranks a colour property: the MainColor flag gives 1000, a blocked word gives 0 (the "2"
        /// blocks names like "_color2"), then exact names, descriptions and partial names.
        /// "_BaseColor" scores 880; "_SkinColour" matches only "colour" and scores 300.
        /// </summary>
        private static int ColorScore(string l, string d, ShaderPropertyFlags flags)
        {
            if ((flags & ShaderPropertyFlags.MainColor) != 0) return 1000;
            if (Has(l, "emission", "overlay", "shadow", "rim", "spec", "outline", "fresnel", "highlight", "fog", "ambient", "subsurface", "sss", "edge", "glow", "light", "dark", "ramp", "second", "back", "erosion", "line", "blink", "2")) return 0;
            switch (l)
            {
                case "_color": return 900;
                case "_basecolor": return 880;
                case "_maincolor": return 860;
                case "_albedocolor": return 840;
                case "_tint":
                    return 700;
            }
            if (d == "tint" || d == "color" || d == "base color" || d == "albedo") return 650;
            if (l.Contains("albedo") || l.Contains("base")) return 500;
            return l.Contains("color") || l.Contains("colour") ? 300 : 0;
        }

        /// <summary>
        /// Same ranking for textures: the MainTexture flag gives 1000, blocked words 0, then exact
        /// names such as "_maintex" (900) or "_basemap" (880), then description matches (700), then
        /// partial names (500).
        /// </summary>
        private static int TexScore(string l, string d, ShaderPropertyFlags flags)
        {
            if ((flags & ShaderPropertyFlags.MainTexture) != 0) return 1000;
            if (Has(l, "normal", "bump", "emission", "overlay", "noise", "ramp", "mask", "detail", "occlusion", "metal", "rough", "smooth", "height", "matcap", "spec", "flow", "dissolve", "erosion", "light", "lut", "gradient", "dither")) return 0;
            switch (l)
            {
                case "_maintex": return 900;
                case "_tex": return 890;
                case "_basemap": return 880;
                case "_maintexture": return 870;
                case "_albedo":
                case "_albedomap":
                case "_albedotex":
                case "_albedotexture": return 860;
                case "_basetex":
                case "_basetexture": return 840;
                case "_texture": return 820;
                case "_diffuse":
                case "_diffusemap": return 800;
            }
            if (Has(d, "main tex", "main texture", "albedo", "base map", "base tex", "diffuse") || d == "texture") return 700;
            return Has(l, "albedo", "diffuse", "base", "main") ? 500 : 0;
        }

        public static Material Solid(Color c, float glow)
        {
            // Copying the reference keeps its shader, queue and remaining settings;
            // HideAndDontSave keeps the copy out of the hierarchy and out of saved scenes.
            var m = new Material(reference) { name = "MOD_GameSolid", hideFlags = HideFlags.HideAndDontSave };
            foreach (string keyword in OffKeywords)
                if (m.IsKeywordEnabled(keyword)) m.DisableKeyword(keyword);
            foreach (string map in clearTexProps)
                if (m.HasProperty(map)) m.SetTexture(map, null);
            foreach (string flag in mapSwitches)
                if (m.HasProperty(flag)) m.SetFloat(flag, 0f);
            // Clears the game's overlay glow and hit blink, so a copy taken from a monster
            // material doesn't carry them.
            if (m.HasProperty("_EmissionOverlayColor")) m.SetColor("_EmissionOverlayColor", Color.clear);
            if (m.HasProperty("_EmissionOverlayTexture")) m.SetTexture("_EmissionOverlayTexture", null);
            if (m.HasProperty("_HitBlinkAmount")) m.SetFloat("_HitBlinkAmount", 0f);
            if (texProp != null && m.HasProperty(texProp))
            {
                // A white main texture at unit tiling and zero offset leaves colorProp as the only
                // source of colour.
                m.SetTexture(texProp, Texture2D.whiteTexture);
                m.SetTextureScale(texProp, Vector2.one);
                m.SetTextureOffset(texProp, Vector2.zero);
            }
            if (snap)
            {
                m.SetFloat("_VertexSnap", 1f);
                // The keyword is enabled only if the shader declares it.
                if (m.shader.keywordSpace.FindKeyword("_VERTEX_SNAP_ON").isValid) m.EnableKeyword("_VERTEX_SNAP_ON");
            }
            // Alpha is forced to 1 here; SetColor later passes alpha through unchanged.
            m.SetColor(colorProp, new Color(c.r, c.g, c.b, 1f));
            foreach (string emissionColor in emissionColors)
                if (m.HasProperty(emissionColor)) m.SetColor(emissionColor, Color.black);
            // Glow below 0 counts as 0; glow 0 sends black, so the emission textures are nulled
            // and emissionProp set to black. The copy shares the shader, so SetEmission's Owns
            // check passes.
            SetEmission(m, new Color(c.r, c.g, c.b, 1f) * Mathf.Max(0f, glow));
            return m;
        }

        public static void SetColor(Material m, Color c)
        {
            if (Owns(m) && colorProp != null) m.SetColor(colorProp, c);
        }

        public static void SetEmission(Material m, Color c)
        {
            if (!Owns(m)) return;
            // Any channel above 0.0001 counts as lit; lit swaps the emission textures to white so
            // the colour alone sets the glow.
            bool lit = c.maxColorComponent > 0.0001f;
            foreach (string prop in emissionTexProps)
                if (m.HasProperty(prop)) m.SetTexture(prop, lit ? Texture2D.whiteTexture : null);
            if (emissionProp != null && m.HasProperty(emissionProp)) m.SetColor(emissionProp, lit ? c : Color.black);
        }

        public static void SetTexture(Material m, Texture tex, Vector2 tiling)
        {
            if (!Owns(m) || texProp == null || !m.HasProperty(texProp)) return;
            // A null texture falls back to white, so the colour shows plain; only tiling is set
            // and the offset is left as it is.
            m.SetTexture(texProp, tex != null ? tex : Texture2D.whiteTexture);
            m.SetTextureScale(texProp, tiling);
        }

        public static void SetSmoothness(Material m, float smoothness)
        {
            // Converts smoothness to roughness: 0.8 gives 0.2, and 1.5 is clamped to 0.
            if (Owns(m) && m.HasProperty("_Roughness")) m.SetFloat("_Roughness", Mathf.Clamp01(1f - smoothness));
        }

        public static void Pixel(Texture tex)
        {
            // Point filtering is applied only while the game look is active.
            if (tex != null && Active) tex.filterMode = FilterMode.Point;
        }

        public static Mesh Primitive(PrimitiveType type, Mesh original)
        {
            // A cached copy is returned for its type whatever original is passed later; an
            // unreadable original is returned as is and not cached, so it is checked again next
            // call.
            if (original == null) return null;
            Mesh colored2;
            if (coloredPrimitives.TryGetValue(type, out colored2) && colored2 != null) return colored2;
            if (!original.isReadable) return original;
            colored2 = Object.Instantiate(original);
            colored2.name = original.name + " (MOD colours)";
            colored2.hideFlags = HideFlags.HideAndDontSave;
            EnsureColors(colored2);
            coloredPrimitives[type] = colored2;
            return colored2;
        }

        public static void EnsureColors(Mesh mesh)
        {
            // Returns early for null, already-handled or unreadable meshes; the mesh is marked
            // before the write, and any exception in the write is swallowed.
            if (mesh == null || colored.Contains(mesh) || !mesh.isReadable) return;
            colored.Add(mesh);
            try
            {
                int n = mesh.vertexCount;
                // A mesh with no vertices, or one whose colour array already matches its vertex
                // count, is left alone.
                if (n == 0 || mesh.colors32.Length == n) return;
                var c = new Color32[n];
                // Opaque white vertex colours, which the game's shader may multiply into the
                // result.
                for (int i = 0; i < n; i++) c[i] = new Color32(255, 255, 255, 255);
                mesh.colors32 = c;
            }
            catch (System.Exception) { }
        }
    }

    internal static class GameParts
    {
        public static YAPYAP.LockSpell LockDonor;
        public static YAPYAP.StatusSO LockedStatus;
        public static GameObject ExplosionVfx;
        public static FMODUnity.EventReference ExplosionSfx;
        public static FMODUnity.EventReference BeamLoopSfx;
        /// <summary>
        /// Defaults used when the matching spell isn't found; a layer mask of -1 selects all
        /// layers.
        /// </summary>
        public static float UpdogDuration = 5f;
        public static YAPYAP.GuidanceSpell GuidanceDonor;
        public static YAPYAP.SwapSpell SwapDonor;
        public static GameObject DecoyPrefab;
        public static GameObject ReviveVfx;
        public static FMODUnity.EventReference ReviveSfx;
        public static GameObject ChantVfx;
        public static GameObject PoofVfx;
        public static GameObject HealVfx;
        public static FMODUnity.EventReference HealSfx;
        public static float ReviveReach = 20f;
        public static float ReviveAssist = 2f;
        public static LayerMask ReviveLayers = -1;

        /// <summary>
        /// Each lookup stands alone: a missing spell leaves its fields at their defaults and is
        /// logged, and the rest still run.
        /// </summary>
        public static void Collect(Catalog c)
        {
            YAPYAP.ReviveSpell revive = c.Spell<YAPYAP.ReviveSpell>(null);
            if (revive != null)
            {
                ReviveVfx = revive.reviveVFX;
                ReviveSfx = revive.reviveSfx;
                ChantVfx = revive.chantVFX;
                // Reach is at least 5 and the cast radius is clamped to 0.3–3, whatever the spell
                // holds.
                ReviveReach = Mathf.Max(5f, revive.maxDistance);
                ReviveAssist = Mathf.Clamp(revive.sphereCastRadius, 0.3f, 3f);
                ReviveLayers = revive.targetLayer;
            }
            else Plugin.Log.LogInfo("The game's revive spell wasn't found; Revive uses only the mod's own effects.");
            YAPYAP.HealFlySpell heal = c.Spell<YAPYAP.HealFlySpell>(null);
            if (heal != null)
            {
                HealVfx = heal.healVFX;
                HealSfx = heal.healSfx;
            }

            LockDonor = c.Spell<YAPYAP.LockSpell>(null);
            GuidanceDonor = c.Spell<YAPYAP.GuidanceSpell>(null);
            SwapDonor = c.Spell<YAPYAP.SwapSpell>(null);
            YAPYAP.AIDecoySpell decoy = c.Spell<YAPYAP.AIDecoySpell>(null);
            // The decoy pawn comes from the decoy spell's spawn prefab; without spell or data it
            // stays null.
            DecoyPrefab = decoy != null && decoy.SpellData != null ? decoy.SpellData.objectToSpawnPrefab : null;
            if (DecoyPrefab != null) Plugin.Log.LogInfo("Decoy pawn for clones and illusions: '" + DecoyPrefab.name + "' (scale " + DecoyPrefab.transform.localScale.x.ToString("0.##") + ").");
            else Plugin.Log.LogWarning("The game's decoy spell wasn't found; Shadow Clone Jutsu and Genjutsu won't work.");
            YAPYAP.PawnView decoyView = DecoyPrefab != null ? DecoyPrefab.GetComponentInChildren<YAPYAP.PawnView>(true) : null;
            // The summon smoke comes from the decoy's pawn view first and falls back to the mimic
            // spell's effect.
            PoofVfx = decoyView != null ? decoyView._magicPoofVfxPrefab : null;
            if (PoofVfx == null)
            {
                YAPYAP.MimicAllySpell mimic = c.Spell<YAPYAP.MimicAllySpell>(null);
                if (mimic != null) PoofVfx = mimic.mimicVFX;
            }
            Plugin.Log.LogInfo(PoofVfx != null ? "Summoning smoke: the game's '" + PoofVfx.name + "'." : "The game's magic poof wasn't found; summons use the mod's own smoke.");
            if (SwapDonor == null) Plugin.Log.LogWarning("The game's swap spell wasn't found; Rinnegan won't work.");
            if (GuidanceDonor == null) Plugin.Log.LogInfo("The game's guidance spell wasn't found on a wand; Spiritual Message uses its own sound.");
            LockedStatus = LockDonor != null ? LockDonor.statusLockedSO : null;
            YAPYAP.MineSpell mine = c.Spell<YAPYAP.MineSpell>(null);
            if (mine != null) { ExplosionVfx = mine.ExplosionVfxPrefab; ExplosionSfx = mine.ExplosionSfx; }
            // The first of these four spells whose data has a loop event supplies the beam sound,
            // so list order sets priority.
            foreach (string beam in new [] { "SPELL_FIR_TONGUE", "SPELL_TEL_TELE_FLOAT", "SPELL_BAS_TEMPEST", "SPELL_ARC_GRAB_ANA" })
            {
                YAPYAP.SpellData data = c.Data(beam);
                if (data == null || data.loopEvent.IsNull) continue;
                BeamLoopSfx = data.loopEvent;
                Plugin.Log.LogInfo("Beam hum borrowed from " + beam + ".");
                break;
            }
            c.AverageWandPrice();
            YAPYAP.UpdraftSpell updog = c.Spell<YAPYAP.UpdraftSpell>(null);
            // Duration is at least 0.5 s; the log multiplies it by the config factor floored at
            // 0.1, so 5 s at 1.5 gives 7.5 s.
            if (updog != null) UpdogDuration = Mathf.Max(0.5f, updog.duration);
            Plugin.Log.LogInfo("Up Dog lasts " + UpdogDuration.ToString("0.#") + "s, so Crack Flight lasts " + (UpdogDuration * Mathf.Max(0.1f, Cfg.CrackFlightVsUpdog.Value)).ToString("0.#") + "s.");
            if (LockDonor == null) Plugin.Log.LogWarning("The game's freeze spell wasn't found; Infinite Void won't work.");
            if (LockedStatus == null) Plugin.Log.LogWarning("The game's 'locked in place' effect wasn't found; Hyper Beam and Malevolent Shrine won't hold you still.");
            if (ExplosionVfx == null) Plugin.Log.LogWarning("The game's explosion effect wasn't found; fireballs will use only the mod's own effects.");
        }

        public static void HoldInPlace(YAPYAP.Pawn pawn, float seconds)
        {
            // Does nothing if the pawn, the borrowed status or the pawn's status holder is
            // missing.
            if (pawn != null && LockedStatus != null && pawn.PawnStatus != null) pawn.PawnStatus.AddStatus(LockedStatus, seconds, 0f);
        }
    }
}
