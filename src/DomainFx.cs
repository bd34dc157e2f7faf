/*
 * Draws a temporary domain sphere around a point and tints the screen while the main camera is
 * inside it. Init clamps the radius and duration and picks colours and a particle rate by style.
 * It then builds the shell, two ring lines, a particle system and a separate overlay canvas, and
 * calls Step once so the first frame is already drawn. Update advances the shared timer t, follows
 * the anchor if there is one and calls Step, which derives every visual from t. That covers an
 * eased growth over the first 0.6 s, a fade over the last 0.8 s, a one-off shockwave and metered
 * particle emission. OnDestroy frees what isn't a child of this object.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace JujutsuWand
{
    /// <summary>
    /// A player's Domain Expansion: a world-space sphere (translucent shell, glowing pulsing ring, a
    /// shockwave when it snaps into place, drifting ambience particles) plus a full-screen tint while
    /// the camera is inside it. The sphere follows its anchor transform when one is given.
    /// </summary>
    internal class DomainFx : MonoBehaviour
    {
        /// <summary>
        /// Point count shared by the ring and the shockwave, both drawn as closed loops.
        /// </summary>
        private const int RingSegments = 96;

        private DomainStyle style;
        private Transform follow;
        /// <summary>
        /// t is seconds since Init, advanced only in Update; particleBudget carries fractional
        /// particles between frames.
        /// </summary>
        private float radius, duration, t, particleRate, particleBudget;
        private Color shellColor, ringColor, tintColor;

        private GameObject shell;
        private Material shellMaterial;
        private LineRenderer ring;
        private LineRenderer shock;
        private ParticleSystem ambience;
        private GameObject tintCanvas;
        private Image tint;
        /// <summary>
        /// Current tint opacity, eased toward its target in Step rather than set directly.
        /// </summary>
        private float tintAlpha;

        public void Init(DomainStyle style, Vector3 center, Transform follow, float radius, float duration)
        {
            this.style = style;
            this.follow = follow;
            // Everything in Step scales from these clamped values: radius 2–60 m, duration 1–120
            // s.
            this.radius = Mathf.Clamp(radius, 2f, 60f);
            this.duration = Mathf.Clamp(duration, 1f, 120f);
            transform.position = center;

            // per-style colours and particle rates
            switch (style)
            {
                // The alpha of shellColor and tintColor is the peak opacity; Step scales it by the
                // envelope or the fade.
                case DomainStyle.InfiniteVoid:
                    shellColor = new Color(0.010f, 0.020f, 0.080f, 0.60f);
                    ringColor = new Color(0.70f, 0.90f, 1.00f, 1f);
                    tintColor = new Color(0.020f, 0.030f, 0.140f, 0.45f);
                    particleRate = 70f;
                    break;
                case DomainStyle.MalevolentShrine:
                    shellColor = new Color(0.220f, 0.000f, 0.020f, 0.45f);
                    ringColor = new Color(1.00f, 0.120f, 0.10f, 1f);
                    tintColor = new Color(0.400f, 0.000f, 0.030f, 0.30f);
                    particleRate = 45f;
                    break;
                case DomainStyle.PaperOcean:
                    shellColor = new Color(0.90f, 0.92f, 0.98f, 0.20f);
                    ringColor = new Color(0.68f, 0.82f, 1.00f, 1f);
                    tintColor = new Color(0.86f, 0.86f, 0.92f, 0.16f);
                    particleRate = 55f;
                    break;
                // Any style value not listed above also lands here, not only IronMountain.
                default: // IronMountain
                    shellColor = new Color(0.300f, 0.090f, 0.010f, 0.35f);
                    ringColor = new Color(1.00f, 0.450f, 0.08f, 1f);
                    tintColor = new Color(0.450f, 0.140f, 0.000f, 0.22f);
                    particleRate = 70f;
                    break;
            }

            shell = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            shell.name = "shell";
            Collider c = shell.GetComponent<Collider>();
            // The sphere primitive comes with a collider; removing it keeps the shell from
            // blocking movement or raycasts.
            if (c != null) Destroy(c);
            shell.transform.SetParent(transform, false);
            // Starts tiny and fully transparent; Step sets the real size and opacity.
            shell.transform.localScale = Vector3.one * 0.2f;
            MeshRenderer mr = shell.GetComponent<MeshRenderer>();
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            // HideAndDontSave keeps the material out of the hierarchy and out of automatic
            // unloading, so OnDestroy has to destroy it.
            shellMaterial = new Material(Fx.LineMaterial) { hideFlags = HideFlags.HideAndDontSave };
            Fx.SetColor(shellMaterial, new Color(shellColor.r, shellColor.g, shellColor.b, 0f));
            mr.sharedMaterial = shellMaterial;

            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            ring.positionCount = RingSegments;
            shock = Fx.NewLine(transform, "shock");
            shock.sharedMaterial = Fx.SoftLine;
            shock.loop = true;
            shock.positionCount = RingSegments;

            float yVel = style == DomainStyle.MalevolentShrine ? 0.05f : style == DomainStyle.IronMountain ? -0.06f : 0f;
            ambience = Fx.NewParticles(transform, "ambience", 900, yVel);

            BuildTint();
            // the snap: a camera shake around the centre
            Fx.Shake(center, this.radius * 1.5f, 0.35f);
            // A zero step draws the state at t = 0 before the first Update: the shell at 0.2 scale
            // and invisible, the ring at 0.3 m, and no particles.
            Step(0f);
        }

        // full-screen, non-interactive, sorted behind anything else that UI manages
        private void BuildTint()
        {
            // A separate root object, not parented to this one, so it outlives this object unless
            // OnDestroy removes it.
            tintCanvas = new GameObject("MOD_DomainTint");
            Canvas canvas = tintCanvas.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = -100;
            GameObject go = new GameObject("tint");
            go.transform.SetParent(tintCanvas.transform, false);
            tint = go.AddComponent<Image>();
            tint.raycastTarget = false;
            tint.color = new Color(tintColor.r, tintColor.g, tintColor.b, 0f);
            RectTransform rt = tint.rectTransform;
            // Anchors stretched to 0–1 with zero offsets make the image cover the whole screen at
            // any resolution.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        private void Update()
        {
            t += Time.deltaTime;
            // By the time t reaches duration, the fade in Step has brought the shell, ring and
            // tint close to zero.
            if (t >= duration) { Destroy(gameObject); return; }
            // Without an anchor the sphere stays at the centre given to Init.
            if (follow != null) transform.position = follow.position;
            Step(Time.deltaTime);
        }

        private void Step(float dt)
        {
            Vector3 c = transform.position;

            // grow over 0.6s with an ease-out; fade out over the last 0.8s
            float grow = Mathf.Clamp01(t / 0.6f);
            // Ease-out: at t = 0.3 s the linear value is 0.5, the squared remainder 0.25, so grow
            // is 0.75.
            grow = 1f - (1f - grow) * (1f - grow);
            // With a 10 s duration, t = 9.6 s gives fade 0.5.
            float fade = Mathf.Clamp01((duration - t) / 0.8f);
            float envelope = grow * fade;

            // The sphere primitive is one unit across, so scale 2r gives a shell of radius r.
            if (shell != null) shell.transform.localScale = Vector3.one * Mathf.Lerp(0.2f, radius * 2f, grow);
            Fx.SetColor(shellMaterial, new Color(shellColor.r, shellColor.g, shellColor.b, shellColor.a * envelope));

            // The ring grows with the shell, but its opacity below uses only fade and a pulse
            // between 0.7 and 1.0, so it is bright from the first frame.
            float r = Mathf.Lerp(0.3f, radius, grow);
            for (int i = 0; i < RingSegments; i++)
            {
                float theta = i / (float)RingSegments * Mathf.PI * 2f;
                ring.SetPosition(i, c + new Vector3(Mathf.Cos(theta) * r, 0.1f, Mathf.Sin(theta) * r));
            }
            float pulse = 0.85f + 0.15f * Mathf.Sin(t * 5f);
            Fx.SetLine(ring, ringColor, fade * pulse, 0.35f);

            // the shockwave: one sharp ring racing out to the edge
            float shockProg = Mathf.Clamp01(t / 0.7f);
            // After 0.7 s the shockwave line is disabled and never drawn again, since t only
            // grows.
            if (shockProg < 1f)
            {
                // Same ease-out over 0.7 s, overshooting the edge by 5%. At t = 0.35 s it reaches
                // 0.75 × 1.05 of the radius, with opacity 0.5 and width 0.7.
                float sr = radius * (1f - (1f - shockProg) * (1f - shockProg)) * 1.05f;
                for (int i = 0; i < RingSegments; i++)
                {
                    float theta = i / (float)RingSegments * Mathf.PI * 2f;
                    shock.SetPosition(i, c + new Vector3(Mathf.Cos(theta) * sr, 0.6f, Mathf.Sin(theta) * sr));
                }
                Fx.SetLine(shock, Color.white, 1f - shockProg, 1.2f * (1f - shockProg) + 0.1f);
            }
            else if (shock.enabled) shock.enabled = false;

            // ambience: a fractional accumulator so small particle counts still drift rather than
            // bursting on every frame that rounds up
            particleBudget += particleRate * dt * fade;
            int emits = 0;
            // At most 40 particles per frame, with any excess left in the budget for later frames.
            // At rate 70 with a 0.016 s frame and full fade, 1.12 is added, so one particle goes
            // out and 0.12 carries over. Scaling by fade tapers emission at the end.
            while (particleBudget >= 1f && emits++ < 40)
            {
                particleBudget -= 1f;
                EmitOne(c);
            }

            // Tests against the full clamped radius, not the grown one, so the tint can start as
            // soon as the camera is within range.
            bool insideDomain = Camera.main != null && (Camera.main.transform.position - c).sqrMagnitude < radius * radius;
            float targetAlpha = insideDomain ? tintColor.a * fade : 0f;
            // Alpha moves at 1.5 per second, with the step floored to 0.016 s so the zero-step
            // call from Init still moves it. InfiniteVoid's 0.45 is reached in about 0.3 s.
            tintAlpha = Mathf.MoveTowards(tintAlpha, targetAlpha, Mathf.Max(dt, 0.016f) * 1.5f);
            if (tint != null) tint.color = new Color(tintColor.r, tintColor.g, tintColor.b, tintAlpha);
        }

        private void EmitOne(Vector3 center)
        {
            // insideUnitCircle scaled by the radius spreads particles uniformly over the domain's
            // floor disc; each style then picks a height.
            Vector2 disc = Random.insideUnitCircle * radius;
            switch (style)
            {
                case DomainStyle.InfiniteVoid:
                {
                    // cold floaters: drifting white specks, the occasional pale blue one
                    Vector3 p = center + new Vector3(disc.x, Random.Range(0.3f, radius * 0.6f), disc.y);
                    // 60% white, otherwise pale blue.
                    Color pc = Random.value < 0.6f ? Color.white : new Color(0.6f, 0.85f, 1f, 1f);
                    Fx.Emit(ambience, p, Random.insideUnitSphere * 0.08f, Random.Range(0.04f, 0.14f), Random.Range(0.8f, 2f), pc);
                    break;
                }
                case DomainStyle.MalevolentShrine:
                {
                    // oozing blood that slides down, from a ceiling that isn't really there
                    Vector3 p = center + new Vector3(disc.x, Random.Range(3f, 6f), disc.y);
                    Color pc = Random.value < 0.5f ? new Color(0.55f, 0.02f, 0.03f, 0.9f) : new Color(0.120f, 0f, 0f, 0.9f);
                    Fx.Emit(ambience, p, Vector3.down * Random.Range(0.5f, 1.4f) + Random.insideUnitSphere * 0.3f, Random.Range(0.05f, 0.13f), Random.Range(2f, 3f), pc);
                    break;
                }
                case DomainStyle.PaperOcean:
                {
                    // Starts low over the floor with an upward vector and a wide random spread;
                    // 75% are off-white, the rest pale blue.
                    Vector3 p = center + new Vector3(disc.x, Random.Range(0.1f, 0.6f), disc.y);
                    Color pc = Random.value < 0.75f ? new Color(0.98f, 0.97f, 0.93f, 0.95f) : new Color(0.70f, 0.82f, 1f, 0.9f);
                    Fx.Emit(ambience, p, Vector3.up * Random.Range(0.3f, 1.2f) + Random.insideUnitSphere * 0.8f, Random.Range(0.05f, 0.11f), Random.Range(1.4f, 2.6f), pc);
                    break;
                }
                default:
                {
                    // Starts just above the floor with an upward vector of 1–3 plus spread, in a
                    // colour anywhere between Fx.FireCore and Fx.FireGlow.
                    Vector3 p = center + new Vector3(disc.x, 0.1f, disc.y);
                    Color pc = Color.Lerp(Fx.FireCore, Fx.FireGlow, Random.value);
                    Fx.Emit(ambience, p, Vector3.up * Random.Range(1f, 3f) + Random.insideUnitSphere * 0.5f, Random.Range(0.05f, 0.15f), Random.Range(1f, 2f), pc);
                    break;
                }
            }
        }

        private void OnDestroy()
        {
            // The shell, rings and particles are children and are destroyed with this object; the
            // material and the root tint canvas are not, so they are destroyed here.
            if (shellMaterial != null) Destroy(shellMaterial);
            if (tintCanvas != null) Destroy(tintCanvas);
        }
    }
}
