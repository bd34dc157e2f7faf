/*
 * Provides two separate components. RobinEyeFx builds an eye from primitive parts, grows it,
 * sweeps it side to side and destroys it after its time. RobinEyeView places a second camera at a
 * given spot, renders it into a texture and shows that texture in a framed overlay at the top
 * right of the screen. Both use the same sweep formula, yaw + sin(t*0.6)*35, but each counts its
 * own t. Only one view exists at a time, tracked through a static field.
 */
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    // A floating eye: a ring of pink and gold petals around a white ball with an iris and pupil, slowly looking around.
    internal class RobinEyeFx : OnePieceAnim
    {
        private Transform eye;
        private Transform ball;
        private float seconds;
        private float yaw;

        public void Init(Vector3 at, float seconds, float yaw)
        {
            Hook();
            this.seconds = seconds;
            this.yaw = yaw;
            transform.position = at;
            eye = new GameObject("eye").transform;
            eye.SetParent(transform, false);
            // These two materials are shared by all the petals.
            Material pink = OnePieceFx.Solid(Fx.RobinPetal, 0.25f);
            Material gold = OnePieceFx.Solid(Fx.RobinPetalDeep, 0.2f);
            for (int i = 0; i < 7; i++)
            {
                Transform p = new GameObject("petal").transform;
                p.SetParent(eye, false);
                // The 7 petals sit about 51.4° apart. Colours alternate by index parity, so petals
                // 0 and 6 are both pink and sit next to each other.
                p.localRotation = Quaternion.Euler(0f, 0f, i * 360f / 7f);
                Fx.Part(p, PrimitiveType.Sphere, new Vector3(0f, 0.22f, -0.02f), new Vector3(0.14f, 0.24f, 0.03f), Vector3.zero, i % 2 == 0 ? pink : gold);
            }
            ball = new GameObject("ball").transform;
            ball.SetParent(eye, false);
            Fx.Part(ball, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.24f, Vector3.zero, OnePieceFx.Solid(new Color(0.97f, 0.97f, 0.95f, 1f), 0.2f));
            // The iris and pupil sit further along local +z, so they show on the side the eye
            // faces.
            Fx.Part(ball, PrimitiveType.Sphere, new Vector3(0f, 0f, 0.09f), new Vector3(0.13f, 0.13f, 0.08f), Vector3.zero, OnePieceFx.Solid(new Color(0.15f, 0.35f, 0.6f, 1f), 0.3f));
            Fx.Part(ball, PrimitiveType.Sphere, new Vector3(0f, 0f, 0.12f), new Vector3(0.06f, 0.06f, 0.04f), Vector3.zero, OnePieceFx.Solid(new Color(0.02f, 0.02f, 0.03f, 1f), 0f));
            // The eye starts at almost zero scale; Update grows it.
            eye.localScale = Vector3.one * 0.01f;
            Fx.RobinPetals(at, 0.6f, 14);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The eye grows over 0.3s (half size at t=0.15), holds, then shrinks over the 0.3s
            // after seconds. The object is destroyed at seconds+0.3.
            float grow = Mathf.Clamp01(t / 0.3f) * (1f - Mathf.Clamp01((t - seconds) / 0.3f));
            eye.localScale = Vector3.one * Mathf.Max(0.001f, grow);
            // the eye sweeps slowly from side to side, and the ball wobbles a little on its own
            float look = yaw + Mathf.Sin(t * 0.6f) * 35f;
            eye.rotation = Quaternion.Euler(0f, look, 0f);
            if (ball != null) ball.localRotation = Quaternion.Euler(Mathf.Sin(t * 1.7f) * 8f, Mathf.Sin(t * 1.1f) * 10f, 0f);
            if (t >= seconds + 0.3f) Destroy(gameObject);
        }
    }

    // What the eye is seeing: a second camera at the eye's spot renders into a framed picture in the top right corner of the
    // screen, until the time runs out, the local pawn is gone or dead, or a round starts or ends.
    internal class RobinEyeView : MonoBehaviour
    {
        /// <summary>
        /// This holds the newest view, and Show destroys the previous one before making another.
        /// </summary>
        private static RobinEyeView current;
        /// <summary>
        /// This is static: after one exception in Show, every later Show call returns at once.
        /// </summary>
        private static bool failed;

        private Camera cam;
        private RenderTexture rt;
        private GameObject canvas;
        private Vector3 at;
        private float yaw;
        private float until;
        private float t;

        public static void Show(Vector3 at, float yaw, float seconds)
        {
            if (failed) return;
            try
            {
                if (current != null) Destroy(current.gameObject);
                GameObject go = new GameObject("MOD_RobinEyeView");
                RobinEyeView view = go.AddComponent<RobinEyeView>();
                view.Init(at, yaw, seconds);
                current = view;
            }
            catch (System.Exception e)
            {
                failed = true;
                Plugin.Log.LogWarning("Ojos Fleur: the eye's view couldn't be shown (" + e.Message + ").");
            }
        }

        private void Init(Vector3 at, float yaw, float seconds)
        {
            this.at = at;
            this.yaw = yaw;
            // until is an absolute game time, which Update compares with Time.time.
            until = Time.time + seconds;
            // 480x300 has the same 1.6 aspect ratio as the 360x225 image it fills, and the texture
            // has a 16-bit depth buffer.
            rt = new RenderTexture(480, 300, 16) { name = "MOD_RobinEyeView" };
            GameObject cg = new GameObject("eyeCam");
            cg.transform.SetParent(transform, false);
            cam = cg.AddComponent<Camera>();
            cam.targetTexture = rt;
            cam.fieldOfView = 75f;
            cam.nearClipPlane = 0.05f;
            cam.farClipPlane = 120f;
            // A low depth makes Unity render this camera before cameras with higher depth.
            cam.depth = -50f;
            transform.position = at;
            // The camera is pitched 8° down.
            transform.rotation = Quaternion.Euler(8f, yaw, 0f);
            canvas = new GameObject("MOD_RobinEyeCanvas");
            Canvas c = canvas.AddComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order draws this overlay above overlay canvases with lower orders.
            c.sortingOrder = 29000;
            Image frame = new GameObject("frame").AddComponent<Image>();
            frame.transform.SetParent(canvas.transform, false);
            frame.raycastTarget = false;
            frame.color = new Color(1f, 0.55f, 0.75f, 0.9f);
            // The frame and view are both pinned top-right. The frame's 376x241 at margin 16 is 8
            // pixels larger on every side than the view's 360x225 at margin 24, which leaves an
            // 8-pixel border.
            Corner(frame.rectTransform, 376f, 241f, 16f);
            RawImage view = new GameObject("view").AddComponent<RawImage>();
            view.transform.SetParent(canvas.transform, false);
            view.raycastTarget = false;
            view.texture = rt;
            Corner(view.rectTransform, 360f, 225f, 24f);
            // Closes the view when a round starts or ends. OnDestroy removes both handlers.
            RoundEvents.Started += Close;
            RoundEvents.Ended += Close;
        }

        private static void Corner(RectTransform r, float w, float h, float margin)
        {
            r.anchorMin = new Vector2(1f, 1f);
            r.anchorMax = new Vector2(1f, 1f);
            r.pivot = new Vector2(1f, 1f);
            r.sizeDelta = new Vector2(w, h);
            // Both rects are pushed a further 60 down from the top edge.
            r.anchoredPosition = new Vector2(-margin, -margin - 60f);
        }

        private void Close()
        {
            // Unity's null check is true for a destroyed component, so a late event cannot destroy
            // it twice.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            Pawn mine = Pawn.LocalInstance;
            // gone when the time is up or the local pawn is missing or dead
            if (Time.time >= until || mine == null || mine.IsDead) { Destroy(gameObject); return; }
            // looks the way the eye looks, sweeping slowly from side to side
            transform.rotation = Quaternion.Euler(8f, yaw + Mathf.Sin(t * 0.6f) * 35f, 0f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Close;
            RoundEvents.Ended -= Close;
            // Destroy is deferred, so a replaced view's OnDestroy runs after Show has already set
            // current to the new view. This check leaves the new view registered.
            if (current == this) current = null;
            // The camera is detached from the texture before the texture is released.
            if (cam != null) cam.targetTexture = null;
            // The canvas is a separate root object, not a child, so it must be destroyed
            // explicitly.
            if (canvas != null) Destroy(canvas);
            if (rt != null) { rt.Release(); Destroy(rt); }
        }
    }
}
