// Stand-in for the Unity engine's UI package (see README.md): graphics (Image, RawImage), their mesh
// and mesh effects, layout components. Plain holders of what the code sets; the mesh is built for
// real (a quad over the rectangle, passed through the mesh effects) but never drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;
        public Vector4 uv2;
        public Vector4 uv3;

        public static UIVertex simpleVert = new UIVertex
        {
            normal = new Vector3(0f, 0f, -1f),
            tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255)
        };
    }

    /// <summary>A mesh under construction: vertices and triangles (three indices each).</summary>
    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();

        public int currentVertCount => m_Verts.Count;
        public int currentIndexCount => m_Indices.Count;

        public void Clear()
        {
            m_Verts.Clear();
            m_Indices.Clear();
        }

        public void AddVert(UIVertex v) => m_Verts.Add(v);

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            UIVertex v = UIVertex.simpleVert;
            v.position = position;
            v.color = color;
            v.uv0 = uv0;
            m_Verts.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = m_Verts[i];
        public void SetUIVertex(UIVertex vertex, int i) => m_Verts[i] = vertex;

        /// <summary>The triangles as a flat list of vertices, three per triangle.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            if (stream == null) return;
            stream.Clear();
            foreach (int i in m_Indices) stream.Add(m_Verts[i]);
        }

        /// <summary>Adds triangles given as a flat list of vertices, three per triangle.</summary>
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null) return;
            int start = m_Verts.Count;
            m_Verts.AddRange(verts);
            for (int i = 0; i + 2 < verts.Count; i += 3) AddTriangle(start + i, start + i + 1, start + i + 2);
        }

        public void Dispose() => Clear();
    }

    /// <summary>Anything the UI shows: a colour over the object's rectangle.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        bool m_Dirty = true;
        readonly List<UIVertex> m_Mesh = new List<UIVertex>();

        public virtual Color color
        {
            get => m_Color;
            set { m_Color = value; SetVerticesDirty(); }
        }

        public bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The nearest canvas at or above this object.</summary>
        public Canvas canvas => GetComponentInParent<Canvas>();

        public virtual void SetVerticesDirty() => m_Dirty = true;
        public virtual void SetAllDirty() => SetVerticesDirty();

        /// <summary>The quad over the rectangle, in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            RectTransform rt = rectTransform;
            if (rt == null) return;
            Rect r = rt.rect;
            Color32 c = m_Color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector4(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>
        /// Stand-in only: the mesh the graphic would draw now, as triangles (three vertices
        /// each), after every enabled mesh effect on the object has changed it.
        /// </summary>
        public IReadOnlyList<UIVertex> mesh
        {
            get
            {
                if (m_Dirty)
                {
                    m_Dirty = false;
                    var vh = new VertexHelper();
                    OnPopulateMesh(vh);
                    foreach (var modifier in GetComponents<IMeshModifier>())
                    {
                        if (modifier is Behaviour b && !b.isActiveAndEnabled) continue;
                        modifier.ModifyMesh(vh);
                    }
                    vh.GetUIVertexStream(m_Mesh);
                }
                return m_Mesh;
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set { m_Sprite = value; SetVerticesDirty(); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        Texture m_Texture;

        public Texture texture
        {
            get => m_Texture;
            set { m_Texture = value; SetVerticesDirty(); }
        }
    }

    /// <summary>A component that changes the mesh of the graphic on its object.</summary>
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        public Graphic graphic => GetComponent<Graphic>();

        protected virtual void OnEnable() { if (graphic != null) graphic.SetVerticesDirty(); }
        protected virtual void OnDisable() { if (graphic != null) graphic.SetVerticesDirty(); }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    /// <summary>Places its children; here it is only a holder that says a layout is in charge.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    /// <summary>Sizes its rectangle to keep a width-to-height ratio.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None = 0, WidthControlsHeight = 1, HeightControlsWidth = 2 }

        AspectMode m_AspectMode = AspectMode.None;
        float m_AspectRatio = 1f;

        public AspectMode aspectMode
        {
            get => m_AspectMode;
            set { m_AspectMode = value; Fit(); }
        }

        public float aspectRatio
        {
            get => m_AspectRatio;
            set { m_AspectRatio = value; Fit(); }
        }

        void OnEnable() => Fit();

        void Fit()
        {
            var rt = transform as RectTransform;
            if (rt == null || m_AspectRatio <= 0f) return;
            Rect r = rt.rect;
            if (m_AspectMode == AspectMode.WidthControlsHeight)
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, r.width / m_AspectRatio);
            else if (m_AspectMode == AspectMode.HeightControlsWidth)
                rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, r.height * m_AspectRatio);
        }
    }
}
