// Stand-in for the Unity engine (see README.md): renderers (mesh, skinned mesh, line, trail),
// mesh filters and LOD groups. They hold what the code sets; world bounds are computed for real
// from the mesh or the points and the transform. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material[] m_Materials = new Material[0];
        private bool[] m_Instanced = new bool[0];
        private MaterialPropertyBlock m_Block;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// Computed here from enabled, active state and forceRenderingOff alone; in Unity,
        /// isVisible is true only when some camera actually sees the renderer, so an enabled
        /// renderer off every camera reads false there.
        /// </summary>
        public bool isVisible => m_Enabled && gameObject != null && gameObject.activeInHierarchy && !forceRenderingOff;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public uint renderingLayerMask { get; set; } = 1;
        public int rendererPriority { get; set; }
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public Transform probeAnchor { get; set; }
        public bool staticShadowCaster { get; set; }
        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;
        public Matrix4x4 worldToLocalMatrix => transform.worldToLocalMatrix;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) { m_Materials = new Material[1]; m_Instanced = new bool[1]; }
                m_Materials = (Material[])m_Materials.Clone();
                m_Materials[0] = value;
                m_Instanced = (bool[])m_Instanced.Clone();
                m_Instanced[0] = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                m_Instanced = new bool[m_Materials.Length];
            }
        }

        /// <summary>This renderer's own copy of the first material (made on first use, as the engine does).</summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) return null;
                Instance(0);
                return m_Materials[0];
            }
            set => sharedMaterial = value;
        }

        /// <summary>This renderer's own copies of its materials.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) Instance(i);
                return (Material[])m_Materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < m_Instanced.Length; i++) m_Instanced[i] = true;
            }
        }

        private void Instance(int i)
        {
            if (m_Instanced.Length != m_Materials.Length) m_Instanced = new bool[m_Materials.Length];
            if (m_Instanced[i] || m_Materials[i] == null) return;
            m_Materials = (Material[])m_Materials.Clone();
            m_Instanced = (bool[])m_Instanced.Clone();
            m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
            m_Instanced[i] = true;
        }

        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(m_Materials); }
        public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }

        public bool HasPropertyBlock() => m_Block != null && !m_Block.isEmpty;
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            m_Block = new MaterialPropertyBlock();
            properties.CopyTo(m_Block);
        }
        /// <summary>
        /// The materialIndex is ignored, so this replaces the renderer's single block; in Unity a
        /// block set with an index applies to that material slot only and is kept apart from the
        /// renderer-wide block.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            if (dest == null) return;
            if (m_Block != null) m_Block.CopyTo(dest); else dest.Clear();
        }
        /// <summary>
        /// The index is ignored, so this returns the renderer's single block; Unity returns the
        /// block stored for that material slot.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) => GetPropertyBlock(dest);

        /// <summary>The box this renderer covers in its own space, or null when it covers nothing.</summary>
        internal virtual Bounds? LocalBox() => null;

        /// <summary>True when LocalBox is already in world space.</summary>
        internal virtual bool BoxIsWorld => false;

        /// <summary>The renderer's box in world space: its local box's corners through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds? box = LocalBox();
                Transform t = transform;
                if (box == null) return new Bounds(t != null ? t.position : Vector3.zero, Vector3.zero);
                if (BoxIsWorld || t == null) return box.Value;
                return WorldBox(box.Value, BoundsSpace() ?? t);
            }
        }

        public Bounds localBounds
        {
            get => LocalBox() ?? new Bounds(Vector3.zero, Vector3.zero);
            set => SetLocalBounds(value);
        }

        internal virtual void SetLocalBounds(Bounds b) { }
        internal virtual Transform BoundsSpace() => null;

        internal static Bounds WorldBox(Bounds local, Transform space)
        {
            Vector3 c = local.center, e = local.extents;
            Bounds world = new Bounds(space.TransformPoint(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3(
                    c.x + ((i & 1) != 0 ? e.x : -e.x),
                    c.y + ((i & 2) != 0 ? e.y : -e.y),
                    c.z + ((i & 4) != 0 ? e.z : -e.z));
                world.Encapsulate(space.TransformPoint(corner));
            }
            return world;
        }
    }

    public class MeshFilter : Component
    {
        private Mesh m_Shared;
        private bool m_Owned;

        public Mesh sharedMesh
        {
            get => m_Shared;
            set { m_Shared = value; m_Owned = false; }
        }

        /// <summary>This filter's own copy of the mesh (made on first use, as the engine does).</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Shared == null) { m_Shared = new Mesh(); m_Owned = true; }
                else if (!m_Owned)
                {
                    m_Shared = m_Shared.Copy(m_Shared.name + " Instance");
                    m_Owned = true;
                }
                return m_Shared;
            }
            set { m_Shared = value; m_Owned = true; }
        }
    }

    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
        /// <summary>
        /// Always 0 in this stub; in Unity this is the first sub-mesh index of the renderer within
        /// a statically batched combined mesh, so it is 0 only for renderers that are not batched.
        /// </summary>
        public int subMeshStartIndex => 0;

        internal override Bounds? LocalBox()
        {
            MeshFilter f = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
            return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : (Bounds?)null;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private Bounds? m_LocalBounds;
        private Transform[] m_Bones = new Transform[0];

        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public bool skinnedMotionVectors { get; set; } = true;
        public SkinQuality quality { get; set; } = SkinQuality.Auto;
        private readonly Dictionary<int, float> m_BlendWeights = new Dictionary<int, float>();

        public Transform[] bones
        {
            get => (Transform[])m_Bones.Clone();
            set => m_Bones = value != null ? (Transform[])value.Clone() : new Transform[0];
        }

        internal override Bounds? LocalBox() => m_LocalBounds ?? (sharedMesh != null ? sharedMesh.bounds : (Bounds?)null);
        internal override void SetLocalBounds(Bounds b) => m_LocalBounds = b;
        internal override Transform BoundsSpace() => rootBone;

        public float GetBlendShapeWeight(int index) => m_BlendWeights.TryGetValue(index, out float w) ? w : 0f;
        public void SetBlendShapeWeight(int index, float value) => m_BlendWeights[index] = value;

        public void BakeMesh(Mesh mesh) => BakeMesh(mesh, false);

        /// <summary>Writes the current pose into mesh. With no skinning data here the pose is the
        /// mesh as authored, in the renderer's own space.</summary>
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            mesh.Clear();
            if (sharedMesh != null) sharedMesh.CopyInto(mesh);
        }
    }

    /// <summary>What LineRenderer and TrailRenderer share: widths, colours, corners and caps.</summary>
    public abstract class LineLikeRenderer : Renderer
    {
        private AnimationCurve m_WidthCurve = AnimationCurve.Constant(0f, 1f, 1f);
        private Gradient m_Gradient = new Gradient();

        public float widthMultiplier { get; set; } = 1f;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineAlignment alignment { get; set; } = LineAlignment.View;
        public LineTextureMode textureMode { get; set; } = LineTextureMode.Stretch;
        public Vector2 textureScale { get; set; } = Vector2.one;
        public float shadowBias { get; set; }
        public bool generateLightingData { get; set; }

        /// <summary>Width along the line (0..1), before widthMultiplier. Reading gives a copy.</summary>
        public AnimationCurve widthCurve
        {
            get => new AnimationCurve(m_WidthCurve.keys);
            set => m_WidthCurve = value != null ? new AnimationCurve(value.keys) : AnimationCurve.Constant(0f, 1f, 1f);
        }

        /// <summary>Colour along the line (0..1). Reading gives a copy.</summary>
        public Gradient colorGradient
        {
            get => CopyOf(m_Gradient);
            set => m_Gradient = value != null ? CopyOf(value) : new Gradient();
        }

        private static Gradient CopyOf(Gradient g)
        {
            var c = new Gradient { mode = g.mode };
            c.SetKeys(g.colorKeys, g.alphaKeys);
            return c;
        }

        /// <summary>The width drawn at a point part way (0..1) along the line.</summary>
        public float WidthAt(float t) => m_WidthCurve.Evaluate(t) * widthMultiplier;

        public float startWidth
        {
            get => WidthAt(0f);
            set => SetWidths(value, endWidth);
        }

        public float endWidth
        {
            get => WidthAt(1f);
            set => SetWidths(startWidth, value);
        }

        private void SetWidths(float start, float end)
        {
            float m = widthMultiplier != 0f ? widthMultiplier : 1f;
            widthMultiplier = m;
            m_WidthCurve = AnimationCurve.Linear(0f, start / m, 1f, end / m);
        }

        public Color startColor
        {
            get => m_Gradient.Evaluate(0f);
            set => SetColors(value, endColor);
        }

        public Color endColor
        {
            get => m_Gradient.Evaluate(1f);
            set => SetColors(startColor, value);
        }

        private void SetColors(Color start, Color end)
        {
            var g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(start, 0f), new GradientColorKey(end, 1f) },
                new[] { new GradientAlphaKey(start.a, 0f), new GradientAlphaKey(end.a, 1f) });
            m_Gradient = g;
        }
    }

    public class LineRenderer : LineLikeRenderer
    {
        private List<Vector3> m_Positions = new List<Vector3> { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get => m_Positions.Count;
            set
            {
                int n = Math.Max(0, value);
                if (n == m_Positions.Count) return;
                var list = new List<Vector3>(m_Positions);
                while (list.Count > n) list.RemoveAt(list.Count - 1);
                while (list.Count < n) list.Add(Vector3.zero);
                m_Positions = list;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Count)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Count)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return m_Positions[index];
        }

        /// <summary>Sets the first positionCount points (at most positions.Length of them).</summary>
        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            int n = Math.Min(positions.Length, m_Positions.Count);
            for (int i = 0; i < n; i++) m_Positions[i] = positions[i];
        }

        public int GetPositions(Vector3[] positions)
        {
            if (positions == null) return 0;
            int n = Math.Min(positions.Length, m_Positions.Count);
            for (int i = 0; i < n; i++) positions[i] = m_Positions[i];
            return n;
        }

        internal override bool BoxIsWorld => useWorldSpace;

        internal override Bounds? LocalBox()
        {
            if (m_Positions.Count == 0) return null;
            var b = new Bounds(m_Positions[0], Vector3.zero);
            foreach (Vector3 p in m_Positions) b.Encapsulate(p);
            float w = Mathf.Max(startWidth, endWidth) * 0.5f;
            b.Expand(w * 2f);
            return b;
        }
    }

    public class TrailRenderer : LineLikeRenderer
    {
        /// <summary>
        /// Points change only through Clear, AddPosition, AddPositions and SetPosition; unlike
        /// Unity, nothing adds points as the transform moves, drops them after time seconds, or
        /// acts on emitting, minVertexDistance or autodestruct.
        /// </summary>
        private List<Vector3> m_Points = new List<Vector3>();

        public float time { get; set; } = 5f;
        public float minVertexDistance { get; set; } = 0.1f;
        public bool autodestruct { get; set; }
        public bool emitting { get; set; } = true;
        public int positionCount => m_Points.Count;

        public void Clear() => m_Points = new List<Vector3>();
        public void AddPosition(Vector3 position) { m_Points = new List<Vector3>(m_Points) { position }; }
        public void AddPositions(Vector3[] positions) { var l = new List<Vector3>(m_Points); l.AddRange(positions); m_Points = l; }
        public Vector3 GetPosition(int index) => m_Points[index];
        public void SetPosition(int index, Vector3 position) => m_Points[index] = position;

        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Points.Count);
            for (int i = 0; i < n; i++) positions[i] = m_Points[i];
            return n;
        }

        internal override bool BoxIsWorld => true;

        internal override Bounds? LocalBox()
        {
            if (m_Points.Count == 0) return null;
            var b = new Bounds(m_Points[0], Vector3.zero);
            foreach (Vector3 p in m_Points) b.Encapsulate(p);
            return b;
        }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            fadeTransitionWidth = 0f;
            this.renderers = renderers;
        }
    }

    public enum LODFadeMode { None = 0, CrossFade = 1, SpeedTree = 2 }

    public class LODGroup : Component
    {
        // The levels are kept flat (all renderers in one array, with each level's count), so a
        // copy made by Instantiate points at the copy's own renderers.
        private Renderer[] m_Renderers = new Renderer[0];
        private int[] m_Counts = new int[0];
        private float[] m_Heights = new float[0];
        private float[] m_Fades = new float[0];

        public bool enabled { get; set; } = true;
        public Vector3 localReferencePoint { get; set; }
        public float size { get; set; } = 1f;
        public int lodCount => m_Counts.Length;
        public LODFadeMode fadeMode { get; set; }
        public bool animateCrossFading { get; set; }

        /// <summary>A copy of the levels, each with its own renderer array.</summary>
        public LOD[] GetLODs()
        {
            var lods = new LOD[m_Counts.Length];
            int at = 0;
            for (int i = 0; i < lods.Length; i++)
            {
                var r = new Renderer[m_Counts[i]];
                Array.Copy(m_Renderers, at, r, 0, r.Length);
                at += r.Length;
                lods[i] = new LOD(m_Heights[i], r) { fadeTransitionWidth = m_Fades[i] };
            }
            return lods;
        }

        public void SetLODs(LOD[] lods)
        {
            lods = lods ?? new LOD[0];
            var all = new List<Renderer>();
            m_Counts = new int[lods.Length];
            m_Heights = new float[lods.Length];
            m_Fades = new float[lods.Length];
            for (int i = 0; i < lods.Length; i++)
            {
                Renderer[] r = lods[i].renderers ?? new Renderer[0];
                all.AddRange(r);
                m_Counts[i] = r.Length;
                m_Heights[i] = lods[i].screenRelativeTransitionHeight;
                m_Fades[i] = lods[i].fadeTransitionWidth;
            }
            m_Renderers = all.ToArray();
        }

        /// <summary>Shows only the given level's renderers (-1 turns forcing off and shows the first).</summary>
        public void ForceLOD(int index)
        {
            LOD[] lods = GetLODs();
            int show = index < 0 ? 0 : index;
            for (int i = 0; i < lods.Length; i++)
                foreach (Renderer r in lods[i].renderers)
                    if (r != null) r.enabled = i == show;
        }

        /// <summary>
        /// Empty in this stub; in Unity this recomputes size and localReferencePoint from the
        /// group's renderers, so here both keep whatever was last assigned.
        /// </summary>
        public void RecalculateBounds() { }
    }
}
