// Stand-in for the Unity engine (see README.md): shaders, materials and material property
// blocks. A shader is a named list of declared properties and keywords; a material keeps the
// values set on it. Nothing is compiled or drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        private struct Property
        {
            public string Name;
            public ShaderPropertyType Type;
            public ShaderPropertyFlags Flags;
            public string Description;
            public string DefaultTexture;
        }

        private static readonly Dictionary<string, Shader> s_ByName = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly List<string> s_IdNames = new List<string>();

        private readonly List<Property> m_Properties = new List<Property>();
        private readonly LocalKeywordSpace m_Keywords = new LocalKeywordSpace();

        /// <summary>
        /// This is settable here so that Find can choose a queue for each family of shader names.
        /// In Unity, Shader.renderQueue is read-only and comes from the shader source.
        /// </summary>
        public int renderQueue { get; set; } = (int)RenderQueue.Geometry;
        /// <summary>
        /// Always true in this stub, whereas Unity reports whether the shader can run on the
        /// current graphics hardware.
        /// </summary>
        public bool isSupported => true;
        public int maximumLOD { get; set; } = -1;
        public LocalKeywordSpace keywordSpace => m_Keywords;

        /// <summary>The shader with that name; the first ask makes it, with the properties its family
        /// (URP Lit or Unlit, UI, sprites, unlit colour, or any other) declares.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (s_ByName.TryGetValue(name, out Shader found) && found != null) return found;
            // Any non-empty name not seen before yields a new shader here, while Unity's
            // Shader.Find returns null for a name that no loaded shader has. The properties come
            // only from the name checks below, matched without regard to case. The result is
            // cached under the exact name, so two spellings that differ only in case give two
            // separate shaders with the same properties.
            var s = new Shader { name = name };
            string n = name.ToLowerInvariant();
            bool urp = n.StartsWith("universal render pipeline/");
            if (urp && n.EndsWith("/lit") || n == "standard")
            {
                s.AddProperty("_BaseMap", ShaderPropertyType.Texture, ShaderPropertyFlags.MainTexture, "Albedo");
                s.AddProperty("_BaseColor", ShaderPropertyType.Color, ShaderPropertyFlags.MainColor, "Color");
                s.AddProperty("_Cutoff", ShaderPropertyType.Range, ShaderPropertyFlags.None, "Alpha Cutoff");
                s.AddProperty("_Smoothness", ShaderPropertyType.Range, ShaderPropertyFlags.None, "Smoothness");
                s.AddProperty("_Metallic", ShaderPropertyType.Range, ShaderPropertyFlags.None, "Metallic");
                s.AddProperty("_MetallicGlossMap", ShaderPropertyType.Texture, ShaderPropertyFlags.None, "Metallic");
                s.AddProperty("_BumpMap", ShaderPropertyType.Texture, ShaderPropertyFlags.Normal, "Normal Map", "bump");
                s.AddProperty("_OcclusionMap", ShaderPropertyType.Texture, ShaderPropertyFlags.None, "Occlusion");
                s.AddProperty("_EmissionColor", ShaderPropertyType.Color, ShaderPropertyFlags.HDR, "Color");
                s.AddProperty("_EmissionMap", ShaderPropertyType.Texture, ShaderPropertyFlags.None, "Emission", "black");
                s.AddSurfaceProperties();
                s.keywordSpace.Declare("_EMISSION", "_NORMALMAP", "_ALPHATEST_ON", "_SURFACE_TYPE_TRANSPARENT");
            }
            else if (urp || n.StartsWith("unlit/texture") || n.StartsWith("unlit/transparent"))
            {
                s.AddProperty("_BaseMap", ShaderPropertyType.Texture, ShaderPropertyFlags.MainTexture, "Texture");
                s.AddProperty("_BaseColor", ShaderPropertyType.Color, ShaderPropertyFlags.MainColor, "Color");
                s.AddProperty("_Cutoff", ShaderPropertyType.Range, ShaderPropertyFlags.None, "AlphaCutout");
                s.AddSurfaceProperties();
                s.keywordSpace.Declare("_ALPHATEST_ON", "_SURFACE_TYPE_TRANSPARENT");
            }
            else if (n.StartsWith("ui/") || n.StartsWith("sprites/"))
            {
                s.AddProperty("_MainTex", ShaderPropertyType.Texture, ShaderPropertyFlags.PerRendererData | ShaderPropertyFlags.MainTexture, "Sprite Texture");
                s.AddProperty("_Color", ShaderPropertyType.Color, ShaderPropertyFlags.MainColor, "Tint");
                s.renderQueue = (int)RenderQueue.Transparent;
            }
            else if (n == "unlit/color")
            {
                s.AddProperty("_Color", ShaderPropertyType.Color, ShaderPropertyFlags.MainColor, "Main Color");
            }
            else
            {
                s.AddProperty("_Color", ShaderPropertyType.Color, ShaderPropertyFlags.MainColor, "Color");
                s.AddProperty("_MainTex", ShaderPropertyType.Texture, ShaderPropertyFlags.MainTexture, "Texture");
            }
            if (n.Contains("transparent") || n.Contains("particle")) s.renderQueue = (int)RenderQueue.Transparent;
            s_ByName[name] = s;
            return s;
        }

        private void AddSurfaceProperties()
        {
            AddProperty("_Surface", ShaderPropertyType.Float, ShaderPropertyFlags.HideInInspector, "__surface");
            AddProperty("_Blend", ShaderPropertyType.Float, ShaderPropertyFlags.HideInInspector, "__blend");
            AddProperty("_Cull", ShaderPropertyType.Float, ShaderPropertyFlags.HideInInspector, "__cull");
            AddProperty("_SrcBlend", ShaderPropertyType.Float, ShaderPropertyFlags.HideInInspector, "__src");
            AddProperty("_DstBlend", ShaderPropertyType.Float, ShaderPropertyFlags.HideInInspector, "__dst");
            AddProperty("_ZWrite", ShaderPropertyType.Float, ShaderPropertyFlags.HideInInspector, "__zw");
            AddProperty("_MainTex", ShaderPropertyType.Texture, ShaderPropertyFlags.HideInInspector, "BaseMap");
            AddProperty("_Color", ShaderPropertyType.Color, ShaderPropertyFlags.HideInInspector, "Base Color");
        }

        /// <summary>Stand-in extra: declares a property on this shader (the game's own shaders use it).</summary>
        public void AddProperty(string name, ShaderPropertyType type, ShaderPropertyFlags flags = ShaderPropertyFlags.None,
            string description = null, string defaultTexture = "white")
        {
            if (FindPropertyIndex(name) >= 0) return;
            PropertyToID(name);
            m_Properties.Add(new Property
            {
                Name = name, Type = type, Flags = flags, Description = description ?? name,
                DefaultTexture = type == ShaderPropertyType.Texture ? defaultTexture : null,
            });
        }

        /// <summary>The same id for the same name, every time.</summary>
        public static int PropertyToID(string name)
        {
            name = name ?? "";
            lock (s_Ids)
            {
                if (s_Ids.TryGetValue(name, out int id)) return id;
                id = s_IdNames.Count + 1;
                s_IdNames.Add(name);
                s_Ids[name] = id;
                return id;
            }
        }

        internal static string NameOfID(int id)
        {
            lock (s_Ids) return id >= 1 && id <= s_IdNames.Count ? s_IdNames[id - 1] : "";
        }

        public int GetPropertyCount() => m_Properties.Count;
        public string GetPropertyName(int propertyIndex) => m_Properties[propertyIndex].Name;
        public int GetPropertyNameId(int propertyIndex) => PropertyToID(m_Properties[propertyIndex].Name);
        public ShaderPropertyType GetPropertyType(int propertyIndex) => m_Properties[propertyIndex].Type;
        public ShaderPropertyFlags GetPropertyFlags(int propertyIndex) => m_Properties[propertyIndex].Flags;
        public string GetPropertyDescription(int propertyIndex) => m_Properties[propertyIndex].Description;
        public string GetPropertyTextureDefaultName(int propertyIndex) => m_Properties[propertyIndex].DefaultTexture;

        /// <summary>
        /// Every texture property reports Tex2D here, including ones declared through AddProperty,
        /// while Unity reports the dimension the shader declares, such as Cube or Tex3D.
        /// </summary>
        public TextureDimension GetPropertyTextureDimension(int propertyIndex)
            => m_Properties[propertyIndex].Type == ShaderPropertyType.Texture ? TextureDimension.Tex2D : TextureDimension.None;

        public int FindPropertyIndex(string propertyName)
        {
            for (int i = 0; i < m_Properties.Count; i++)
                if (m_Properties[i].Name == propertyName) return i;
            return -1;
        }

        /// <summary>The name of the first property with this flag (MainColor, MainTexture), or null.</summary>
        internal string Flagged(ShaderPropertyFlags flag)
        {
            foreach (Property p in m_Properties)
                if ((p.Flags & flag) != 0) return p.Name;
            return null;
        }

        internal ShaderPropertyType? TypeOf(string name)
        {
            int i = FindPropertyIndex(name);
            return i >= 0 ? m_Properties[i].Type : (ShaderPropertyType?)null;
        }
    }

    public class Material : Object
    {
        private Shader m_Shader;
        private int m_RenderQueue = -1;
        private Values m_Values;

        /// <summary>The values set on a material. A copy made by Instantiate (which copies fields
        /// one by one) would share them, so a material that finds values owned by another takes
        /// its own copy first.</summary>
        private sealed class Values
        {
            public Material Owner;
            public readonly Dictionary<string, Color> Colors = new Dictionary<string, Color>();
            public readonly Dictionary<string, float> Floats = new Dictionary<string, float>();
            public readonly Dictionary<string, int> Ints = new Dictionary<string, int>();
            public readonly Dictionary<string, Vector4> Vectors = new Dictionary<string, Vector4>();
            public readonly Dictionary<string, Texture> Textures = new Dictionary<string, Texture>();
            public readonly Dictionary<string, Vector2> Scales = new Dictionary<string, Vector2>();
            public readonly Dictionary<string, Vector2> Offsets = new Dictionary<string, Vector2>();
            public readonly Dictionary<string, string> Tags = new Dictionary<string, string>();
            public readonly HashSet<string> Keywords = new HashSet<string>();

            public void CopyFrom(Values v)
            {
                Copy(v.Colors, Colors); Copy(v.Floats, Floats); Copy(v.Ints, Ints); Copy(v.Vectors, Vectors);
                Copy(v.Textures, Textures); Copy(v.Scales, Scales); Copy(v.Offsets, Offsets); Copy(v.Tags, Tags);
                Keywords.Clear();
                foreach (string k in v.Keywords) Keywords.Add(k);
            }

            private static void Copy<T>(Dictionary<string, T> from, Dictionary<string, T> to)
            {
                to.Clear();
                foreach (var kv in from) to[kv.Key] = kv.Value;
            }
        }

        private Values V
        {
            get
            {
                if (m_Values == null) m_Values = new Values { Owner = this };
                else if (!ReferenceEquals(m_Values.Owner, this))
                {
                    var mine = new Values { Owner = this };
                    mine.CopyFrom(m_Values);
                    m_Values = mine;
                }
                return m_Values;
            }
        }

        private Dictionary<string, Color> m_Colors => V.Colors;
        private Dictionary<string, float> m_Floats => V.Floats;
        private Dictionary<string, int> m_Ints => V.Ints;
        private Dictionary<string, Vector4> m_Vectors => V.Vectors;
        private Dictionary<string, Texture> m_Textures => V.Textures;
        private Dictionary<string, Vector2> m_Scales => V.Scales;
        private Dictionary<string, Vector2> m_Offsets => V.Offsets;
        private Dictionary<string, string> m_Tags => V.Tags;
        private HashSet<string> m_Keywords => V.Keywords;

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        /// <summary>A copy of source: same shader, values, keywords and queue.</summary>
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
            m_RenderQueue = source.m_RenderQueue;
            globalIlluminationFlags = source.globalIlluminationFlags;
            enableInstancing = source.enableInstancing;
        }

        public Shader shader
        {
            get => m_Shader;
            set => m_Shader = value;
        }

        public int renderQueue
        {
            get => m_RenderQueue >= 0 ? m_RenderQueue : m_Shader != null ? m_Shader.renderQueue : (int)RenderQueue.Geometry;
            set => m_RenderQueue = value;
        }

        public int rawRenderQueue => m_RenderQueue;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        public bool enableInstancing { get; set; }
        public bool doubleSidedGI { get; set; }
        /// <summary>
        /// Always 1 here, while Unity counts the passes the material's shader actually has.
        /// </summary>
        public int passCount => 1;

        private string MainColorName => (m_Shader != null ? m_Shader.Flagged(ShaderPropertyFlags.MainColor) : null) ?? "_Color";
        private string MainTextureName => (m_Shader != null ? m_Shader.Flagged(ShaderPropertyFlags.MainTexture) : null) ?? "_MainTex";

        public Color color { get => GetColor(MainColorName); set => SetColor(MainColorName, value); }
        public Texture mainTexture { get => GetTexture(MainTextureName); set => SetTexture(MainTextureName, value); }
        public Vector2 mainTextureScale { get => GetTextureScale(MainTextureName); set => SetTextureScale(MainTextureName, value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset(MainTextureName); set => SetTextureOffset(MainTextureName, value); }

        public string[] shaderKeywords
        {
            get { var a = new string[m_Keywords.Count]; m_Keywords.CopyTo(a); return a; }
            set { m_Keywords.Clear(); if (value != null) foreach (string k in value) m_Keywords.Add(k); }
        }

        /// <summary>True when the shader declares the property (values set on the material alone do not count).</summary>
        public bool HasProperty(string name) => m_Shader != null && m_Shader.FindPropertyIndex(name) >= 0;
        public bool HasProperty(int nameID) => HasProperty(Shader.NameOfID(nameID));
        public bool HasColor(string name) => m_Shader != null && m_Shader.TypeOf(name) == ShaderPropertyType.Color;
        public bool HasColor(int nameID) => HasColor(Shader.NameOfID(nameID));
        public bool HasFloat(string name) { var t = m_Shader != null ? m_Shader.TypeOf(name) : null; return t == ShaderPropertyType.Float || t == ShaderPropertyType.Range; }
        public bool HasFloat(int nameID) => HasFloat(Shader.NameOfID(nameID));
        public bool HasInt(string name) => m_Shader != null && m_Shader.TypeOf(name) == ShaderPropertyType.Int;
        public bool HasTexture(string name) => m_Shader != null && m_Shader.TypeOf(name) == ShaderPropertyType.Texture;
        public bool HasTexture(int nameID) => HasTexture(Shader.NameOfID(nameID));
        public bool HasVector(string name) => m_Shader != null && m_Shader.TypeOf(name) == ShaderPropertyType.Vector;

        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.NameOfID(nameID), value);
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color c) ? c : m_Vectors.TryGetValue(name, out Vector4 v) ? new Color(v.x, v.y, v.z, v.w) : DefaultColor(name);
        public Color GetColor(int nameID) => GetColor(Shader.NameOfID(nameID));

        private Color DefaultColor(string name) => name.ToLowerInvariant().Contains("emission") ? Color.black : Color.white;

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.NameOfID(nameID), value);
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float f) ? f : m_Ints.TryGetValue(name, out int i) ? i : 0f;
        public float GetFloat(int nameID) => GetFloat(Shader.NameOfID(nameID));

        public void SetInt(string name, int value) => m_Ints[name] = value;
        public void SetInt(int nameID, int value) => SetInt(Shader.NameOfID(nameID), value);
        public void SetInteger(string name, int value) => SetInt(name, value);
        public void SetInteger(int nameID, int value) => SetInt(nameID, value);
        public int GetInt(string name) => m_Ints.TryGetValue(name, out int i) ? i : (int)GetFloat(name);
        public int GetInt(int nameID) => GetInt(Shader.NameOfID(nameID));
        public int GetInteger(string name) => GetInt(name);

        public void SetVector(string name, Vector4 value) => m_Vectors[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.NameOfID(nameID), value);
        public Vector4 GetVector(string name) => m_Vectors.TryGetValue(name, out Vector4 v) ? v : m_Colors.TryGetValue(name, out Color c) ? new Vector4(c.r, c.g, c.b, c.a) : Vector4.zero;
        public Vector4 GetVector(int nameID) => GetVector(Shader.NameOfID(nameID));

        public void SetTexture(string name, Texture value) => m_Textures[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.NameOfID(nameID), value);
        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out Texture t) ? t : null;
        public Texture GetTexture(int nameID) => GetTexture(Shader.NameOfID(nameID));

        public void SetTextureScale(string name, Vector2 value) => m_Scales[name] = value;
        public void SetTextureScale(int nameID, Vector2 value) => SetTextureScale(Shader.NameOfID(nameID), value);
        public Vector2 GetTextureScale(string name) => m_Scales.TryGetValue(name, out Vector2 v) ? v : Vector2.one;
        public void SetTextureOffset(string name, Vector2 value) => m_Offsets[name] = value;
        public void SetTextureOffset(int nameID, Vector2 value) => SetTextureOffset(Shader.NameOfID(nameID), value);
        public Vector2 GetTextureOffset(string name) => m_Offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero;

        public string[] GetTexturePropertyNames()
        {
            var names = new List<string>();
            if (m_Shader != null)
                for (int i = 0; i < m_Shader.GetPropertyCount(); i++)
                    if (m_Shader.GetPropertyType(i) == ShaderPropertyType.Texture) names.Add(m_Shader.GetPropertyName(i));
            foreach (string k in m_Textures.Keys) if (!names.Contains(k)) names.Add(k);
            return names.ToArray();
        }

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
        public void EnableKeyword(in LocalKeyword keyword) => m_Keywords.Add(keyword.name);
        public void DisableKeyword(in LocalKeyword keyword) => m_Keywords.Remove(keyword.name);
        public bool IsKeywordEnabled(in LocalKeyword keyword) => m_Keywords.Contains(keyword.name);
        public void SetKeyword(in LocalKeyword keyword, bool value) { if (value) EnableKeyword(keyword); else DisableKeyword(keyword); }

        public void SetOverrideTag(string tag, string val) => m_Tags[tag] = val;
        public string GetTag(string tag, bool searchFallbacks) => GetTag(tag, searchFallbacks, "");
        /// <summary>
        /// searchFallbacks is ignored, and only tags set through SetOverrideTag are found. A
        /// shader's own tags, such as RenderType, are never returned here, unlike Unity, which also
        /// reads the subshader's tags.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue) => m_Tags.TryGetValue(tag, out string v) ? v : defaultValue;
        /// <summary>
        /// Does nothing here, whereas in Unity this turns a named shader pass on or off for the
        /// material.
        /// </summary>
        public void SetShaderPassEnabled(string passName, bool enabled) { }

        /// <summary>Copies every value and keyword of mat onto this material.</summary>
        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null || ReferenceEquals(mat, this)) return;
            V.CopyFrom(mat.V);
        }

        /// <summary>Sets colours and floats part way (t) from start to end.</summary>
        public void Lerp(Material start, Material end, float t)
        {
            foreach (var kv in new Dictionary<string, Color>(end.m_Colors)) SetColor(kv.Key, Color.Lerp(start.GetColor(kv.Key), kv.Value, t));
            foreach (var kv in new Dictionary<string, float>(end.m_Floats)) SetFloat(kv.Key, Mathf.Lerp(start.GetFloat(kv.Key), kv.Value, t));
        }
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        internal readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        internal readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        internal readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        public bool isEmpty => m_Colors.Count + m_Floats.Count + m_Vectors.Count + m_Textures.Count == 0;

        public void Clear()
        {
            m_Colors.Clear(); m_Floats.Clear(); m_Vectors.Clear(); m_Textures.Clear();
        }

        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.NameOfID(nameID), value);
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color c) ? c : Color.clear;
        public Color GetColor(int nameID) => GetColor(Shader.NameOfID(nameID));
        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.NameOfID(nameID), value);
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float f) ? f : 0f;
        public float GetFloat(int nameID) => GetFloat(Shader.NameOfID(nameID));
        public void SetVector(string name, Vector4 value) => m_Vectors[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.NameOfID(nameID), value);
        public Vector4 GetVector(string name) => m_Vectors.TryGetValue(name, out Vector4 v) ? v : Vector4.zero;
        public void SetTexture(string name, Texture value) => m_Textures[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.NameOfID(nameID), value);
        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out Texture t) ? t : null;
        public bool HasColor(string name) => m_Colors.ContainsKey(name);
        public bool HasFloat(string name) => m_Floats.ContainsKey(name);
        public bool HasTexture(string name) => m_Textures.ContainsKey(name);
        public bool HasVector(string name) => m_Vectors.ContainsKey(name);

        internal void CopyTo(MaterialPropertyBlock other)
        {
            other.Clear();
            foreach (var kv in m_Colors) other.m_Colors[kv.Key] = kv.Value;
            foreach (var kv in m_Floats) other.m_Floats[kv.Key] = kv.Value;
            foreach (var kv in m_Vectors) other.m_Vectors[kv.Key] = kv.Value;
            foreach (var kv in m_Textures) other.m_Textures[kv.Key] = kv.Value;
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>The keywords a shader declares.</summary>
    public class LocalKeywordSpace
    {
        private readonly List<string> m_Names = new List<string>();

        public int keywordCount => m_Names.Count;
        public string[] keywordNames => m_Names.ToArray();

        public LocalKeyword[] keywords
        {
            get
            {
                var a = new LocalKeyword[m_Names.Count];
                for (int i = 0; i < a.Length; i++) a[i] = new LocalKeyword(m_Names[i], true);
                return a;
            }
        }

        /// <summary>The keyword with that name; isValid is false when the shader does not declare it.</summary>
        public LocalKeyword FindKeyword(string name) => new LocalKeyword(name, m_Names.Contains(name));

        /// <summary>Stand-in extra: declares keywords on the shader (the game's own shaders use it).</summary>
        public void Declare(params string[] names)
        {
            foreach (string n in names) if (!m_Names.Contains(n)) m_Names.Add(n);
        }
    }

    public readonly struct LocalKeyword
    {
        public string name { get; }
        public bool isValid { get; }

        public LocalKeyword(Shader shader, string name)
        {
            this.name = name;
            isValid = shader != null && shader.keywordSpace.FindKeyword(name).isValid;
        }

        internal LocalKeyword(string name, bool valid)
        {
            this.name = name;
            isValid = valid;
        }

        public override string ToString() => name;
    }
}
