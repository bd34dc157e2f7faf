// Stand-in for the Unity engine's UI module (see README.md): RectTransform, the Transform of a UI
// element, laid out inside its parent's rectangle by anchors, pivot and size. Nothing is drawn.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        // ------------------------------------------------------------ the parent's rectangle

        /// <summary>The rectangle this one is anchored in, in the parent's local space.</summary>
        Rect ParentRect()
        {
            var p = parent as RectTransform;
            return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
        }

        /// <summary>A root canvas drawn over the screen fills the screen and ignores its anchors.</summary>
        bool DrivenByScreen(out Vector2 size)
        {
            size = Vector2.zero;
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return false;
            size = new Vector2(Screen.width, Screen.height);
            return true;
        }

        /// <summary>Where anchoredPosition is measured from, in the parent's local space.</summary>
        Vector2 AnchorReference()
        {
            Rect pr = ParentRect();
            Vector2 anchor = new Vector2(Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                                         Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            return new Vector2(pr.xMin + pr.width * anchor.x, pr.yMin + pr.height * anchor.y);
        }

        // ------------------------------------------------------------ layout values

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set { Vector2 keep = anchoredPosition; m_AnchorMin = value; anchoredPosition = keep; }
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set { Vector2 keep = anchoredPosition; m_AnchorMax = value; anchoredPosition = keep; }
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set { Vector2 keep = anchoredPosition; m_Pivot = value; anchoredPosition = keep; }
        }

        /// <summary>The pivot's offset from its anchor point; kept in localPosition, as the engine does.</summary>
        public Vector2 anchoredPosition
        {
            get
            {
                Vector3 lp = localPosition;
                return new Vector2(lp.x, lp.y) - AnchorReference();
            }
            set
            {
                Vector2 at = AnchorReference() + value;
                localPosition = new Vector3(at.x, at.y, localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); Vector3 lp = localPosition; lp.z = value.z; localPosition = lp; }
        }

        /// <summary>How much bigger the rectangle is than the span between its anchors.</summary>
        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        /// <summary>The lower-left corner relative to the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        /// <summary>The upper-right corner relative to the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        /// <summary>The rectangle in this transform's own space (the pivot is the origin).</summary>
        public Rect rect
        {
            get
            {
                Vector2 size;
                if (!DrivenByScreen(out size))
                {
                    Rect pr = ParentRect();
                    size = new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x),
                                       pr.height * (m_AnchorMax.y - m_AnchorMin.y)) + m_SizeDelta;
                    return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
                }
                return new Rect(-0.5f * size.x, -0.5f * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect pr = ParentRect();
            int i = (int)axis;
            float span = i == 0 ? pr.width * (m_AnchorMax.x - m_AnchorMin.x) : pr.height * (m_AnchorMax.y - m_AnchorMin.y);
            Vector2 sd = m_SizeDelta;
            if (i == 0) sd.x = size - span; else sd.y = size - span;
            m_SizeDelta = sd;
        }

        /// <summary>Corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) return;
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        /// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) return;
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }
}
