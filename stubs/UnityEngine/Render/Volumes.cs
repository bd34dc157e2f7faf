// Stand-in for the Unity engine (see README.md): post-processing volumes, their profiles and
// the render pipeline's effect components (colour adjustments, vignette, bloom ...), as holders
// of what the code sets. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// isGlobal, priority, weight and blendDistance are only stored: this stub blends no profiles
    /// by them, unlike Unity's volume system.
    /// </summary>
    public class Volume : MonoBehaviour
    {
        private VolumeProfile m_Profile;

        public bool isGlobal { get; set; } = true;
        public float priority { get; set; }
        public float weight { get; set; } = 1f;
        public float blendDistance { get; set; }
        public VolumeProfile sharedProfile { get; set; }

        /// <summary>This volume's own copy of the shared profile (made on first use).</summary>
        public VolumeProfile profile
        {
            get
            {
                if (m_Profile == null)
                {
                    m_Profile = ScriptableObject.CreateInstance<VolumeProfile>();
                    if (sharedProfile != null)
                        foreach (VolumeComponent c in sharedProfile.components)
                            if (c != null) m_Profile.components.Add(c.Copy());
                    m_Profile.name = sharedProfile != null ? sharedProfile.name + " (Instance)" : "Profile (Instance)";
                }
                return m_Profile;
            }
            set => m_Profile = value;
        }

        public bool HasInstantiatedProfile() => m_Profile != null;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        public bool isDirty { get; set; } = true;

        public T Add<T>(bool overrides = false) where T : VolumeComponent => (T)Add(typeof(T), overrides);

        /// <summary>Adds a component of that type (one per type); overrides marks every parameter as set.</summary>
        public VolumeComponent Add(Type type, bool overrides = false)
        {
            if (Has(type)) throw new InvalidOperationException("Component already exists in the volume");
            var c = (VolumeComponent)ScriptableObject.CreateInstance(type);
            c.name = type.Name;
            c.SetAllOverridesTo(overrides);
            components.Add(c);
            isDirty = true;
            return c;
        }

        public void Remove<T>() where T : VolumeComponent => Remove(typeof(T));

        public void Remove(Type type)
        {
            components.RemoveAll(c => c != null && c.GetType() == type);
            isDirty = true;
        }

        public bool Has<T>() where T : VolumeComponent => Has(typeof(T));
        public bool Has(Type type) => components.Exists(c => c != null && c.GetType() == type);

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c is T t && c.GetType() == typeof(T)) { component = t; return true; }
            component = null;
            return false;
        }

        public bool TryGet<T>(Type type, out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c != null && c.GetType() == type && c is T t) { component = t; return true; }
            component = null;
            return false;
        }

        public void Reset() => isDirty = true;
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
        public string displayName { get; protected set; } = "";

        /// <summary>Every parameter field of this component, in declaration order.</summary>
        public IReadOnlyList<VolumeParameter> parameters
        {
            get
            {
                var list = new List<VolumeParameter>();
                foreach (var f in GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                    if (typeof(VolumeParameter).IsAssignableFrom(f.FieldType) && f.GetValue(this) is VolumeParameter p) list.Add(p);
                return list;
            }
        }

        public void SetAllOverridesTo(bool state)
        {
            foreach (VolumeParameter p in parameters) p.overrideState = state;
        }

        /// <summary>
        /// No effect component in this stub overrides IsActive, so it returns only active. In URP,
        /// Bloom, Vignette and ColorAdjustments count as active only when their settings make a
        /// visible change, such as intensity above zero.
        /// </summary>
        public virtual bool IsActive() => active;

        /// <summary>A copy with its own parameters.</summary>
        internal VolumeComponent Copy()
        {
            var copy = Instantiate(this);
            foreach (var f in GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                if (f.GetValue(this) is VolumeParameter p) f.SetValue(copy, p.Copy());
            return copy;
        }
    }

    public abstract class VolumeParameter
    {
        public virtual bool overrideState { get; set; }

        internal VolumeParameter Copy() => (VolumeParameter)MemberwiseClone();
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        protected T m_Value;

        public VolumeParameter() { }

        public VolumeParameter(T value, bool overrideState = false)
        {
            m_Value = value;
            this.overrideState = overrideState;
        }

        public virtual T value { get => m_Value; set => m_Value = value; }

        /// <summary>Sets the value and marks it as overridden.</summary>
        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public static implicit operator T(VolumeParameter<T> prop) => prop.m_Value;
        public override string ToString() => value + (overrideState ? "" : " (not overridden)");
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }

    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;
        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    public class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class ColorParameter : VolumeParameter<Color>
    {
        public bool hdr, showAlpha = true;
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
        /// <summary>
        /// showEyeDropper is accepted and dropped; Unity's ColorParameter keeps it as a field.
        /// </summary>
        public ColorParameter(Color value, bool hdr, bool showAlpha, bool showEyeDropper, bool overrideState = false) : base(value, overrideState) { this.hdr = hdr; this.showAlpha = showAlpha; }
    }

    public class Vector2Parameter : VolumeParameter<Vector2>
    {
        public Vector2Parameter(Vector2 value, bool overrideState = false) : base(value, overrideState) { }
    }

}

namespace UnityEngine.Rendering.Universal
{
    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ColorParameter colorFilter = new ColorParameter(Color.white, true, false, true);
        public ClampedFloatParameter hueShift = new ClampedFloatParameter(0f, -180f, 180f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);

        public ColorAdjustments() { displayName = "Color Adjustments"; }
    }

    public sealed class Vignette : VolumeComponent
    {
        public ColorParameter color = new ColorParameter(Color.black, false, false, true);
        public Vector2Parameter center = new Vector2Parameter(new Vector2(0.5f, 0.5f));
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
        public ClampedFloatParameter smoothness = new ClampedFloatParameter(0.2f, 0.01f, 1f);
        public BoolParameter rounded = new BoolParameter(false);

        public Vignette() { displayName = "Vignette"; }
    }

    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0.9f, 0f);
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
        public ClampedFloatParameter scatter = new ClampedFloatParameter(0.7f, 0f, 1f);
        public ColorParameter tint = new ColorParameter(Color.white, false, false, true);

        public Bloom() { displayName = "Bloom"; }
    }
}
