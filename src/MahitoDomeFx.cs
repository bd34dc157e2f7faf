/*
 * Draws a timed dome effect: Make places a GameObject at the centre and Init clamps the radius and
 * duration, then builds a sphere shell, a floor ring, a particle system for motes and a
 * screen-overlay tint canvas. Each Update advances the age, eases the shell and ring open over the
 * first 0.6 s, scatters motes, and moves the tint toward the tint colour's alpha while the main
 * camera is inside the radius. A fade factor scales everything; it falls over the last 0.8 s of
 * the duration, or over 0.6 s after Close. Update alone destroys the object, and OnDestroy then
 * frees the shell material and the canvas, which is not parented to the dome.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    // The domain: a sphere shell that opens out to its radius, with a ring on
    // the floor and drifting motes. A screen tint fades in while the main
    // camera is inside. It fades out at the end of its time or once closed.
    internal class MahitoDomeFx : MonoBehaviour
    {
        /// <summary>
        /// Number of ring points; the LineRenderer has exactly this many and loops back to the
        /// first.
        /// </summary>
        private const int Segments = 96;

        private float radius;
        private float duration;
        private float t;
        /// <summary>
        /// Below zero means not closing; from Close on it counts seconds since closing began.
        /// </summary>
        private float closing = -1f;
        private Color shellColor;
        private Color ringColor;
        private Color tintColor;
        private Color moteColor;
        private GameObject shell;
        private Material shellMaterial;
        private LineRenderer ring;
        private ParticleSystem motes;
        private GameObject tintCanvas;
        private Image tint;
        private float tintAlpha;

        public float Radius => radius;
        public float Age => t;

        public static MahitoDomeFx Make(Transform parent, Vector3 center, float radius, float duration,
                                        Color shell, Color ring, Color tint, Color mote)
        {
            var go = new GameObject("MOD_Dome");
            go.transform.SetParent(parent, false);
            go.transform.position = center;
            var dome = go.AddComponent<MahitoDomeFx>();
            dome.Init(radius, duration, shell, ring, tint, mote);
            return dome;
        }

        private void Init(float radius, float duration, Color shellC, Color ringC, Color tintC, Color moteC)
        {
            // Out-of-range values are pinned, for example a radius of 100 becomes 60 and a
            // duration of 0.5 becomes 1.
            this.radius = Mathf.Clamp(radius, 2f, 60f);
            this.duration = Mathf.Clamp(duration, 1f, 300f);
            shellColor = shellC;
            ringColor = ringC;
            tintColor = tintC;
            moteColor = moteC;

            shell = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            shell.name = "shell";
            var col = shell.GetComponent<Collider>();
            if (col != null) DestroyImmediate(col);
            shell.transform.SetParent(transform, false);
            // Matches the 0.2 start of the scale lerp in Update, so there is no jump on the first
            // frame.
            shell.transform.localScale = Vector3.one * 0.2f;
            var mr = shell.GetComponent<MeshRenderer>();
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            shellMaterial = new Material(Fx.LineMaterial) { hideFlags = HideFlags.HideAndDontSave };
            // Alpha starts at zero; the first Update gives it its eased alpha.
            Fx.SetColor(shellMaterial, new Color(shellColor.r, shellColor.g, shellColor.b, 0f));
            mr.sharedMaterial = shellMaterial;

            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = Segments;

            motes = Fx.NewParticles(transform, "motes", 700, -0.02f);

            // A full-screen overlay image, faded in while the camera is inside.
            tintCanvas = new GameObject("MOD_DomeTint");
            var canvas = tintCanvas.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = -100;
            var img = new GameObject("tint");
            img.transform.SetParent(tintCanvas.transform, false);
            tint = img.AddComponent<Image>();
            tint.raycastTarget = false;
            tint.color = new Color(tintColor.r, tintColor.g, tintColor.b, 0f);
            var rt = tint.rectTransform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;

            Fx.Shake(transform.position, this.radius * 1.5f, 0.35f);
        }

        public void Close()
        {
            // Only the first call starts the close clock, so repeated calls do not restart the
            // fade.
            if (closing < 0f) closing = 0f;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (closing >= 0f) closing += dt;

            // Example: duration 10 and age 9.6 give (10 - 9.6) / 0.8 = 0.5; after Close, 0.3 s of
            // closing gives 1 - 0.5 = 0.5.
            float fade = closing >= 0f
                ? 1f - Mathf.Clamp01(closing / 0.6f)
                : Mathf.Clamp01((duration - t) / 0.8f);
            if (t >= duration || (closing >= 0f && fade <= 0f)) { Destroy(gameObject); return; }

            Vector3 center = transform.position;
            float open = Mathf.Clamp01(t / 0.6f);
            // Ease-out: at age 0.3 the linear 0.5 becomes 1 - 0.25 = 0.75.
            open = 1f - (1f - open) * (1f - open);
            float alpha = open * fade;

            // A Unity sphere primitive has diameter 1, so scaling by radius * 2 makes the shell
            // reach the radius.
            if (shell != null) shell.transform.localScale = Vector3.one * Mathf.Lerp(0.2f, radius * 2f, open);
            Fx.SetColor(shellMaterial, new Color(shellColor.r, shellColor.g, shellColor.b, shellColor.a * alpha));

            float ringRadius = Mathf.Lerp(0.3f, radius, open);
            for (int i = 0; i < Segments; i++)
            {
                float angle = i / (float)Segments * Mathf.PI * 2f;
                // Points lie on a horizontal circle 0.1 above the centre, one every 360/96 = 3.75
                // degrees.
                ring.SetPosition(i, center + new Vector3(Mathf.Cos(angle) * ringRadius, 0.1f, Mathf.Sin(angle) * ringRadius));
            }
            Fx.SetLine(ring, ringColor, fade * (0.85f + 0.15f * Mathf.Sin(t * 5f)), 0.35f);

            // Spawn chance per frame is dt * 40 * fade, about 40 motes a second at full fade while
            // the product stays under 1.
            if (UnityEngine.Random.value < dt * 40f * fade)
            {
                Vector2 spot = UnityEngine.Random.insideUnitCircle * radius;
                Fx.Emit(motes, center + new Vector3(spot.x, UnityEngine.Random.Range(0.2f, radius * 0.5f), spot.y),
                        UnityEngine.Random.insideUnitSphere * 0.2f, UnityEngine.Random.Range(0.05f, 0.12f),
                        UnityEngine.Random.Range(1f, 2.2f), moteColor);
            }

            var cam = Camera.main;
            // Squared distance against squared radius tests containment without a square root.
            float target = cam != null && (cam.transform.position - center).sqrMagnitude < radius * radius
                ? tintColor.a * fade
                : 0f;
            // The tint moves at most 1.5 alpha per second, and at least 0.024 per frame on fast
            // frames because the step is floored at 0.016 s.
            tintAlpha = Mathf.MoveTowards(tintAlpha, target, Mathf.Max(dt, 0.016f) * 1.5f);
            if (tint != null) tint.color = new Color(tintColor.r, tintColor.g, tintColor.b, tintAlpha);
        }

        private void OnDestroy()
        {
            // The material was made with new and HideAndDontSave, so it has to be destroyed
            // explicitly here.
            if (shellMaterial != null) Destroy(shellMaterial);
            if (tintCanvas != null) Destroy(tintCanvas);
        }
    }
}
