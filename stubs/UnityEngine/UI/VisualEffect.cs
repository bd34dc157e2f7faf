// Stand-in for the Unity engine's visual effect graph module (see README.md): an effect asset names the
// properties it exposes; a VisualEffect holds the values set on them. Nothing is simulated or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    /// <summary>A property an effect graph shows to scripts: its name and value type.</summary>
    public struct VFXExposedProperty
    {
        public string name;
        public Type type;
    }

    public class VisualEffectAsset : Object
    {
        readonly List<VFXExposedProperty> m_Exposed = new List<VFXExposedProperty>();

        /// <summary>Stand-in only: the graph exposes a property of this name and type.</summary>
        public void Expose(string propertyName, Type type)
            => m_Exposed.Add(new VFXExposedProperty { name = propertyName, type = type });

        public void GetExposedProperties(List<VFXExposedProperty> exposedProperties)
        {
            if (exposedProperties == null) return;
            exposedProperties.Clear();
            exposedProperties.AddRange(m_Exposed);
        }

        internal bool Exposes(int nameID, Type type)
        {
            foreach (var p in m_Exposed)
                if (p.type == type && Shader.PropertyToID(p.name) == nameID) return true;
            return false;
        }
    }

    public class VisualEffect : Behaviour
    {
        readonly Dictionary<int, Gradient> m_Gradients = new Dictionary<int, Gradient>();
        readonly Dictionary<int, Vector4> m_Vector4s = new Dictionary<int, Vector4>();

        public VisualEffectAsset visualEffectAsset { get; set; }

        bool Has(int nameID, Type type) => visualEffectAsset != null && visualEffectAsset.Exposes(nameID, type);

        public bool HasGradient(int nameID) => Has(nameID, typeof(Gradient));
        public Gradient GetGradient(int nameID) => m_Gradients.TryGetValue(nameID, out var g) ? g : new Gradient();
        public void SetGradient(int nameID, Gradient gradient) { if (HasGradient(nameID)) m_Gradients[nameID] = gradient; }

        /// <summary>A colour property answers as a Vector4 too.</summary>
        public bool HasVector4(int nameID) => Has(nameID, typeof(Vector4)) || Has(nameID, typeof(Color));
        public Vector4 GetVector4(int nameID) => m_Vector4s.TryGetValue(nameID, out var v) ? v : Vector4.zero;
        public void SetVector4(int nameID, Vector4 value) { if (HasVector4(nameID)) m_Vector4s[nameID] = value; }
    }
}
