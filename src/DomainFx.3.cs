/*
 * Draws a domain's visuals for a fixed duration. Init picks the palette and particle rate by
 * style, builds the shell sphere, two ground circles, particles and a separate full-screen tint
 * canvas, then calls Step once. Update advances t, destroys the object when the duration is
 * reached, follows the given transform and calls Step. Step derives an opening factor that eases
 * over 0.6 s and a closing factor that fades over the last 0.8 s, and these drive shell size and
 * alpha, ring alpha, particle rate and tint. OnDestroy releases the material instance and the tint
 * canvas, which is not a child of this object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JujutsuWand
{
    // Domain presence around an unfolding (and, as its duration ends, closing) domain:
    // a shell sphere that grows outward and fades back, a ring and a shock on the ground, floating particles
    // for the style's element, and (when the local camera is inside) a whole-screen tint

    internal class DomainFx : MonoBehaviour
    {
        /// <summary>
        /// Number of points on each ground circle.
        /// </summary>
        private const int RingSegments = 96;

        private DomainStyle style;
        private Transform follow;   // The user moves; so should we
        private float radius;
        /// <summary>
        /// Total lifetime in seconds, after clamping; Update destroys the object once t reaches it.
        /// </summary>
        private float duration;
        private float t;

        // Per-style colors and particle rate.

        private Color shellColor;
        private Color ringColor;
        private Color tintColor;
        private float particleRate; // particles per second
        /// <summary>
        /// Fractional accumulator, so the leftover part of a particle carries over between frames.
        /// </summary>
        private float particleBudget;

        private GameObject shell;
        private Material shellMaterial;
        private LineRenderer ring;
        private LineRenderer shock;
        private ParticleSystem ambience;

        private GameObject tintCanvas;
        private Image tint;
        /// <summary>
        /// The tint's current alpha, moved toward its target each Step.
        /// </summary>
        private float tintAlpha;

        public void Init(DomainStyle style, Vector3 center, Transform follow, float radius, float duration)
        {
            this.style = style;
            this.follow = follow;
            // Limits on the inputs, so a requested radius of 100 becomes 60 and a duration of 0.5
            // becomes 1.
            this.radius = Mathf.Clamp(radius, 2f, 60f);
            this.duration = Mathf.Clamp(duration, 1f, 120f);
            transform.position = center;

            // Any style not listed, IronMountain included, gets the orange palette.
            switch (style)
            {
                case DomainStyle.InfiniteVoid:
                    shellColor = new Color(0.01f, 0.02f, 0.08f, 0.6f);
                    ringColor = new Color(0.7f, 0.9f, 1f); tintColor = new Color(0.02f, 0.03f, 0.14f, 0.45f);
                    particleRate = 70f; break;
                case DomainStyle.MalevolentShrine:
                    shellColor = new Color(0.22f, 0f, 0.02f, 0.45f);
                    ringColor = new Color(1f, 0.12f, 0.1f); tintColor = new Color(0.4f, 0f, 0.03f, 0.3f);
                    particleRate = 45f; break;
                case DomainStyle.PaperOcean:
                    shellColor = new Color(0.9f, 0.92f, 0.98f, 0.2f);
                    ringColor = new Color(0.68f, 0.82f, 1f); tintColor = new Color(0.86f, 0.86f, 0.92f, 0.16f);
                    particleRate = 55f; break;
                default:
                    shellColor = new Color(0.3f, 0.09f, 0.01f, 0.35f);
                    ringColor = new Color(1f, 0.45f, 0.08f); tintColor = new Color(0.45f, 0.14f, 0f, 0.22f);
                    particleRate = 70f; break;
            }

            // Sphere shell, without collider or shadows.

            shell = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            shell.name = "shell";
            var col = shell.GetComponent<Collider>();
            // With the collider removed, the sphere is purely visual and has no physical presence.
            if (col != null) Destroy(col);
            shell.transform.SetParent(transform, false);
            // Starts at 0.2 to match the start value of the Lerp in Step.
            shell.transform.localScale = Vector3.one * 0.2f;
            var sr = shell.GetComponent<MeshRenderer>();
            sr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; sr.receiveShadows = false;
            // The material is a per-domain instance destroyed in OnDestroy. Its alpha starts at 0,
            // so nothing shows before Step.
            shellMaterial = new Material(Fx.LineMaterial) { hideFlags = HideFlags.HideAndDontSave };
            Fx.SetColor(shellMaterial, new Color(shellColor.r, shellColor.g, shellColor.b, 0f));
            sr.sharedMaterial = shellMaterial;

            // Circles hugging the ground:  a steady ring and an expanding shock
            ring = Fx.NewLine(transform, "ring"); ring.sharedMaterial = Fx.SoftLine;
            // loop closes each circle from the last point back to the first.
            ring.loop = true; ring.positionCount = RingSegments;
            shock = Fx.NewLine(transform, "shock"); shock.sharedMaterial = Fx.SoftLine;
            shock.loop = true; shock.positionCount = RingSegments;

            // Ambient particles, with gravity by style
            var gravity = style == DomainStyle.IronMountain ? -0.06f
                        : style == DomainStyle.MalevolentShrine ? 0.05f : 0f;
            ambience = Fx.NewParticles(transform, "ambience", 900, gravity);

            // The tint is built before the first Step so that Step can already set its alpha.
            BuildTint();
            Fx.Shake(center, this.radius * 1.5f, 0.35f);
            // Calling Step with dt 0 places everything for the first frame without emitting
            // particles.
            Step(0f);
        }

        // Fullscreen tint behind all other UI, visible while the local camera is within bounds.
        private void BuildTint()
        {
            tintCanvas = new GameObject("MOD_DomainTint");
            var canvas = tintCanvas.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A negative sorting order places this overlay beneath overlay canvases with a higher
            // order.
            canvas.sortingOrder = -100;
            var go = new GameObject("tint");
            go.transform.SetParent(tintCanvas.transform, false);
            tint = go.AddComponent<Image>();
            // Disabling raycast targeting keeps the full-screen image from catching UI pointer
            // events.
            tint.raycastTarget = false;
            tint.color = new Color(tintColor.r, tintColor.g, tintColor.b, 0f);
            var rt = tint.rectTransform;
            // Zero offsets on 0..1 anchors stretch the image over the whole screen.
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Destroying before Step means Step never sees t >= duration, so close stays above
            // zero until the last frame.
            if (t >= duration) { Destroy(gameObject); return; }
            // With no follow target the domain stays where Init placed it.
            if (follow != null) transform.position = follow.position;
            Step(Time.deltaTime);
        }

        // A brief blow outward at the start, collapsing back in over the last 0.8s
        private void Step(float dt)
        {
            var center = transform.position;
            var open = Mathf.Clamp01(t / 0.6f);
            // This ease-out gives t=0.3 → 0.5 → 0.75. With duration 10, t=9.6 gives close 0.5, and
            // life is their product.
            open = 1f - (1f - open) * (1f - open);
            var close = Mathf.Clamp01((duration - t) / 0.8f);
            var life = open * close;

            if (shell != null)
                shell.transform.localScale = Vector3.one * Mathf.Lerp(0.2f, radius * 2f, open);
            Fx.SetColor(shellMaterial,
                new Color(shellColor.r, shellColor.g, shellColor.b, shellColor.a * life));

            // Steady ring hugging the ground at the boundary
            var edge = Mathf.Lerp(0.3f, radius, open);
            for (var i = 0; i < RingSegments; i++)
            {
                float a = i / (float)RingSegments * Mathf.PI * 2f;
                ring.SetPosition(i, center + new Vector3(Mathf.Cos(a) * edge, 0.1f, Mathf.Sin(a) * edge));
            }
            // Alpha pulses between 0.7 and 1.0 with a period of about 1.26 s. It uses close only,
            // so the ring is at full strength from the start.
            var pulse = 0.85f + 0.15f * Mathf.Sin(t * 5f);
            Fx.SetLine(ring, ringColor, close * pulse, 0.35f);

            // Fast expanding shock, first 0.7s
            var sk = Mathf.Clamp01(t / 0.7f);
            if (sk < 1f)
            {
                // Eased radius reaching 1.05*radius at 0.7 s, while alpha falls to 0 and width
                // shrinks from 1.3 to 0.1.
                var r = radius * (1f - (1f - sk) * (1f - sk)) * 1.05f;
                for (var i = 0; i < RingSegments; i++)
                {
                    float a = i / (float)RingSegments * Mathf.PI * 2f;
                    shock.SetPosition(i, center + new Vector3(Mathf.Cos(a) * r, 0.6f, Mathf.Sin(a) * r));
                }
                Fx.SetLine(shock, Color.white, 1f - sk, 1.2f * (1f - sk) + 0.1f);
            }
            else if (shock.enabled) shock.enabled = false;

            // Particles over the domain at the style's rate (capped per frame so a long frame can't flood it).
            particleBudget += particleRate * dt * close;
            for (var guard = 0; particleBudget >= 1f && guard++ < 40; )
            {
                particleBudget -= 1f;
                EmitOne(center);
            }

            // The screen tint when the local camera is within bounds; eases in 
            var cam = Camera.main;
            // The tint targets its full alpha (scaled by close) only while the camera is inside
            // the sphere, by 3D distance to the center.
            var wanted = cam != null && (cam.transform.position - center).sqrMagnitude < radius * radius
                ? tintColor.a * close : 0f;
            // Alpha moves by at least 0.024 per call, about 1.5 per second at 60 fps, so a 0.45
            // tint takes roughly 0.3 s to ease in.
            tintAlpha = Mathf.MoveTowards(tintAlpha, wanted, Mathf.Max(dt, 0.016f) * 1.5f);
            if (tint != null)
                tint.color = new Color(tintColor.r, tintColor.g, tintColor.b, tintAlpha);
        }

        // One style-appropriate particle: a void mote drifting in the dark, a crimson cinder falling,
        // a rising paper scrap, a rising ember. All spread over the domain's ground disc
        private void EmitOne(Vector3 center)
        {
            // The random point in the disc supplies the x and z offsets. Height and velocity then
            // depend on the style.
            var p = Random.insideUnitCircle * radius;
            switch (style)
            {
                case DomainStyle.InfiniteVoid:
                    Fx.Emit(ambience, center + new Vector3(p.x, Random.Range(0.3f, radius * 0.6f), p.y),
                        Random.insideUnitSphere * 0.08f, Random.Range(0.04f, 0.14f), Random.Range(0.8f, 2f),
                        Random.value < 0.6f ? Color.white : new Color(0.6f, 0.85f, 1f));
                    break;
                case DomainStyle.MalevolentShrine:
                    Fx.Emit(ambience, center + new Vector3(p.x, Random.Range(3f, 6f), p.y),
                        Vector3.down * Random.Range(0.5f, 1.4f) + Random.insideUnitSphere * 0.3f,
                        Random.Range(0.05f, 0.13f), Random.Range(2f, 3f),
                        Random.value < 0.5f ? new Color(0.55f, 0.02f, 0.03f, 0.9f) : new Color(0.12f, 0f, 0f, 0.9f));
                    break;
                case DomainStyle.PaperOcean:
                    Fx.Emit(ambience, center + new Vector3(p.x, Random.Range(0.1f, 0.6f), p.y),
                        Vector3.up * Random.Range(0.3f, 1.2f) + Random.insideUnitSphere * 0.8f,
                        Random.Range(0.05f, 0.11f), Random.Range(1.4f, 2.6f),
                        Random.value < 0.75f ? new Color(0.98f, 0.97f, 0.93f, 0.95f) : new Color(0.7f, 0.82f, 1f, 0.9f));
                    break;
                default:
                    Fx.Emit(ambience, center + new Vector3(p.x, 0.1f, p.y),
                        Vector3.up * Random.Range(1f, 3f) + Random.insideUnitSphere * 0.5f,
                        Random.Range(0.05f, 0.15f), Random.Range(1f, 2f),
                        Color.Lerp(Fx.FireCore, Fx.FireGlow, Random.value));
                    break;
            }
        }

        private void OnDestroy()
        {
            // The tint canvas is a root object and is not removed with this one, so it is
            // destroyed explicitly here.
            if (shellMaterial != null) Destroy(shellMaterial);
            if (tintCanvas != null) Destroy(tintCanvas);
        }
    }
}
