// Stand-in for the Unity engine (see README.md): cameras and the screen. Nothing is drawn, but
// the projections between world, viewport and screen are computed for real from the camera's
// transform, field of view and the screen's size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The game window: 1920 x 1080 unless the host sets another size.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// A fixed 96 in this stub, unlike Unity, where dpi reports the device's screen density and
        /// gives 0 when that is unknown.
        /// </summary>
        public static float dpi => 96f;
        public static bool fullScreen { get; set; } = true;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = Math.Max(1, width);
            Screen.height = Math.Max(1, height);
            fullScreen = fullscreen;
        }
    }

    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> s_Enabled = new List<Camera>();

        private float m_Aspect = -1f;
        private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>The enabled camera tagged MainCamera (the first one enabled), or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in s_Enabled)
                    if (c != null && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>
        /// This stub returns the main camera, unlike Unity, where current is the camera that is
        /// rendering at that moment and is null outside rendering.
        /// </summary>
        public static Camera current => main;
        public static int allCamerasCount => allCameras.Length;
        public static Camera[] allCameras => s_Enabled.FindAll(c => c != null && c.isActiveAndEnabled).ToArray();

        private void OnEnable() { if (!s_Enabled.Contains(this)) s_Enabled.Add(this); }
        private void OnDisable() => s_Enabled.Remove(this);
        private void OnDestroy() => s_Enabled.Remove(this);

        /// <summary>The part of the target the camera draws into, normalised (0..1).</summary>
        public Rect rect { get => m_Rect; set => m_Rect = value; }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
        }

        public int pixelWidth => Mathf.RoundToInt(pixelRect.width);
        public int pixelHeight => Mathf.RoundToInt(pixelRect.height);
        /// <summary>
        /// This stub gives the unscaled pixel size, unlike Unity, where the scaled sizes follow
        /// dynamic resolution scaling.
        /// </summary>
        public int scaledPixelWidth => pixelWidth;
        public int scaledPixelHeight => pixelHeight;

        /// <summary>Width over height of the view (set it to override; ResetAspect goes back).</summary>
        public float aspect
        {
            get => m_Aspect > 0f ? m_Aspect : pixelHeight > 0 ? pixelWidth / (float)pixelHeight : 1f;
            set => m_Aspect = value;
        }

        public void ResetAspect() => m_Aspect = -1f;

        public Matrix4x4 worldToCameraMatrix =>
            Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                var m = Matrix4x4.zero;
                float n = nearClipPlane, f = farClipPlane;
                if (orthographic)
                {
                    m.m00 = 1f / (orthographicSize * aspect);
                    m.m11 = 1f / orthographicSize;
                    m.m22 = -2f / (f - n);
                    m.m23 = -(f + n) / (f - n);
                    m.m33 = 1f;
                }
                else
                {
                    float cot = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                    m.m00 = cot / aspect;
                    m.m11 = cot;
                    m.m22 = -(f + n) / (f - n);
                    m.m23 = -2f * f * n / (f - n);
                    m.m32 = -1f;
                }
                return m;
            }
        }

        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; depth = other.depth;
            cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor;
            targetTexture = other.targetTexture; m_Rect = other.m_Rect; m_Aspect = other.m_Aspect;
            if (transform != null && other.transform != null)
                transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }

        /// <summary>Nothing is drawn.</summary>
        public void Render() { }

        // ---------------------------------------------------------------- projections

        /// <summary>position in the camera's own frame: x right, y up, z forward (distance along the view).</summary>
        private Vector3 ToView(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);

        private Vector3 FromView(Vector3 view) => transform.position + transform.rotation * view;

        /// <summary>Viewport (0..1 across the view, z = distance in front) of a world point. A point
        /// behind the camera comes out mirrored, with a negative z, as on the engine.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = ToView(position);
            float nx, ny;
            if (orthographic)
            {
                nx = v.x / (orthographicSize * aspect);
                ny = v.y / orthographicSize;
            }
            else
            {
                float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                float z = Mathf.Abs(v.z) < 1e-6f ? (v.z < 0f ? -1e-6f : 1e-6f) : v.z;
                nx = v.x / (z * tan * aspect);
                ny = v.y / (z * tan);
            }
            return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        /// <summary>The world point at viewport (x, y) and distance z in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f, z = position.z;
            Vector3 view;
            if (orthographic) view = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, z);
            else
            {
                float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                view = new Vector3(nx * z * tan * aspect, ny * z * tan, z);
            }
            return FromView(view);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect p = pixelRect;
            return new Vector3(p.width > 0f ? (position.x - p.x) / p.width : 0f, p.height > 0f ? (position.y - p.y) / p.height : 0f, position.z);
        }

        /// <summary>The ray from the near plane through viewport point (x, y).</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            if (orthographic)
            {
                Vector3 start = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
                return new Ray(start, transform.forward);
            }
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; } = 21.8f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public float shadowNormalBias { get; set; } = 0.4f;
        public float bounceIntensity { get; set; } = 1f;
        public float colorTemperature { get; set; } = 6570f;
        public bool useColorTemperature { get; set; }
        public LightRenderMode renderMode { get; set; } = LightRenderMode.Auto;
        public int cullingMask { get; set; } = -1;
        public uint renderingLayerMask { get; set; } = 1;
        public Texture cookie { get; set; }
        public float cookieSize { get; set; } = 10f;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color ambientSkyColor { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.11f, 0.13f, 0.13f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.05f, 0.04f, 0.04f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
    }

    public static class QualitySettings
    {
        public static int GetQualityLevel() => qualityLevel;
        public static void SetQualityLevel(int index) => qualityLevel = index;
        /// <summary>
        /// This stub ignores applyExpensiveChanges, unlike Unity, where it decides whether
        /// expensive changes such as anti-aliasing are applied at once.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => qualityLevel = index;
        public static int qualityLevel { get; private set; } = 3;
        /// <summary>
        /// This stub gives a fixed list of six names, unlike Unity, which returns the quality
        /// levels set up in the project.
        /// </summary>
        public static string[] names => new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int vSyncCount { get; set; } = 1;
        public static float lodBias { get; set; } = 1f;
        public static int maximumLODLevel { get; set; }
        public static int pixelLightCount { get; set; } = 4;
        public static float shadowDistance { get; set; } = 150f;
        public static int antiAliasing { get; set; }
        /// <summary>
        /// This stub is always Linear, unlike Unity, which reports the color space chosen in the
        /// project's player settings.
        /// </summary>
        public static ColorSpace activeColorSpace => ColorSpace.Linear;
    }
}
