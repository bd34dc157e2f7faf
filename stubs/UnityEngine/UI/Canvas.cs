// Stand-in for the Unity engine's UI module (see README.md): Canvas, the root of a UI tree, and how it
// is placed. Holds what the code sets; nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;

        public RenderMode renderMode
        {
            get => m_RenderMode;
            set { m_RenderMode = value; PlaceOnScreen(); }
        }

        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;

        /// <summary>The outermost canvas above (or on) this object.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform != null ? transform.parent : null; t != null; t = t.parent)
                {
                    var c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        public bool isRootCanvas => rootCanvas == this;

        void Awake() => PlaceOnScreen();

        /// <summary>
        /// A root canvas over the screen sits with its centre at the screen's centre, one unit a
        /// pixel, as the engine keeps it.
        /// </summary>
        void PlaceOnScreen()
        {
            if (transform == null || m_RenderMode == RenderMode.WorldSpace || !isRootCanvas) return;
            transform.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one * scaleFactor;
        }
    }
}
