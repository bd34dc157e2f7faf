/*
 * Spreads a dark pool on the ground around center that grows in, lasts duration seconds, then
 * shrinks and fades before destroying itself. Init clamps the settings and builds the floor disc,
 * dome shell, edge, ripple and tendril lines, mote particles and a screen tint canvas. It also
 * subscribes once to round start and end so EndAll can clear every live pool. Update recomputes
 * every shape each frame from t through the grow and fade factors. It also raises the screen tint
 * while the main camera is inside the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JujutsuWand
{
    /// <summary>Dark water spreading across the ground, with ripples and
    /// swaying tendrils along its edge. Tints the screen while the camera is
    /// inside it, and is cleared when a round starts or ends.</summary>
    internal class MegumiGardenFx : MonoBehaviour
    {
        /// <summary>
        /// Every pool not yet destroyed; EndAll destroys them all.
        /// </summary>
        static readonly List<MegumiGardenFx> Live = new List<MegumiGardenFx>();

        const int Ripples = 10;
        const int Tendrils = 12;
        const int TendrilPoints = 8;

        Vector3 center;
        float radius, duration, t;
        Transform floor, shell;
        Material shellMat;
        LineRenderer edge;
        ParticleSystem motes;
        readonly List<LineRenderer> ripples = new List<LineRenderer>();
        readonly List<Vector3> rippleAt = new List<Vector3>();
        readonly List<float> rippleAge = new List<float>();
        readonly List<LineRenderer> tendrils = new List<LineRenderer>();
        readonly Vector3[] tpts = new Vector3[TendrilPoints];
        GameObject tintCanvas;
        Image tint;
        float tintAlpha;
        /// <summary>
        /// Shared by all instances so the round events are subscribed only once.
        /// </summary>
        static bool hooked;

        static void EndAll()
        {
            // Iterates a snapshot of Live, because OnDestroy removes entries from it.
            foreach (var g in Live.ToArray()) if (g != null) Destroy(g.gameObject);
        }

        public void Init(Vector3 center, float radius, float duration)
        {
            if (!hooked) { hooked = true; RoundEvents.Started += EndAll; RoundEvents.Ended += EndAll; }
            Live.Add(this);
            this.center = center;
            // Radius is kept within 2..60 units and duration within 1..180 seconds.
            this.radius = Mathf.Clamp(radius, 2f, 60f);
            this.duration = Mathf.Clamp(duration, 1f, 180f);
            transform.position = center;

            // Starts as a tiny disc; Update scales it to the current radius every frame.
            floor = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.up * 0.035f, new Vector3(0.01f, 0.004f, 0.01f), Vector3.zero, MegumiShadow.Ink).transform;
            shellMat = Fx.Tinted(new Color(0.05f, 0.02f, 0.1f, 0f));
            shell = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.2f, Vector3.zero, shellMat).transform;

            edge = Line("edge", 96, true);
            for (int i = 0; i < Ripples; i++)
            {
                ripples.Add(Line("ripple", 32, true));
                rippleAt.Add(center);
                // Random starting ages keep the ripples from pulsing in step.
                rippleAge.Add(Random.Range(0f, 1.2f));
            }
            for (int i = 0; i < Tendrils; i++)
            {
                var l = Line("tendril", TendrilPoints, false);
                // Tendrils taper from full width at the base to 10% at the tip.
                l.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.1f);
                tendrils.Add(l);
            }
            motes = Fx.NewParticles(transform, "motes", 600, -0.04f);
            BuildTint();

            Fx.Shake(center, this.radius * 1.5f, 0.35f);
            Fx.MegumiSplash(center + Vector3.up * 0.2f, 2f, 40);
        }

        LineRenderer Line(string name, int points, bool loop)
        {
            var l = Fx.NewLine(transform, name);
            l.sharedMaterial = Fx.SoftLine;
            l.positionCount = points;
            l.loop = loop;
            return l;
        }

        void BuildTint()
        {
            // The tint canvas is a separate root object, not a child of this effect, so OnDestroy
            // has to destroy it.
            tintCanvas = new GameObject("MOD_MegumiGardenTint");
            var c = tintCanvas.AddComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            // A low sorting order draws the tint beneath other overlay canvases, and turning
            // raycastTarget off keeps it from catching UI clicks.
            c.sortingOrder = -100;
            var go = new GameObject("tint");
            go.transform.SetParent(tintCanvas.transform, false);
            tint = go.AddComponent<Image>();
            tint.raycastTarget = false;
            tint.color = new Color(0.04f, 0f, 0.1f, 0f);
            var rt = tint.rectTransform;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero; rt.offsetMax = Vector2.zero;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (t >= duration) { Destroy(gameObject); return; }

            float grow = Mathf.Clamp01(t / 0.8f);
            // Ease-out growth over 0.8 s: at t = 0.4 the linear 0.5 becomes 1 - 0.25 = 0.75.
            grow = 1f - (1f - grow) * (1f - grow);
            // fade stays 1 until the last 0.9 s, then falls to 0.
            float fade = Mathf.Clamp01((duration - t) / 0.9f);
            float life = grow * fade;
            // The radius grows from 0.3 to radius, then shrinks to 85% as the pool fades.
            float r = Mathf.Lerp(0.3f, radius, grow) * Mathf.Lerp(0.85f, 1f, fade);

            floor.localScale = new Vector3(r * 2f, 0.004f, r * 2f);
            shell.localScale = Vector3.one * r * 2f;
            Fx.SetColor(shellMat, new Color(0.05f, 0.02f, 0.1f, 0.42f * life));

            const int n = 96;
            for (int i = 0; i < n; i++)
            {
                float a = i / (float)n * Mathf.PI * 2f;
                // Nine bumps of ±1.5% travel around the rim. The edge sits at 0.07, just above the
                // floor disc at 0.035.
                float bump = 1f + 0.015f * Mathf.Sin(a * 9f + t * 3f);
                edge.SetPosition(i, center + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * r * bump + Vector3.up * 0.07f);
            }
            Fx.SetLine(edge, MegumiShadow.Violet, 0.9f * life, 0.25f);

            for (int i = 0; i < Ripples; i++)
            {
                rippleAge[i] += dt;
                // Each ripple lives 1.2 s, then restarts at a random point within 90% of the
                // current radius.
                if (rippleAge[i] >= 1.2f)
                {
                    rippleAge[i] = 0f;
                    var p = Random.insideUnitCircle * r * 0.9f;
                    rippleAt[i] = center + new Vector3(p.x, 0.06f, p.y);
                }
                float a = rippleAge[i] / 1.2f;
                // The ring grows to radius 1.8 while its alpha falls to 0; every third ripple is
                // violet.
                Fx.Circle(ripples[i], rippleAt[i], Vector3.right, Vector3.forward, Mathf.Max(0.02f, 1.8f * a));
                Fx.SetLine(ripples[i], i % 3 == 0 ? MegumiShadow.Violet : new Color(0.3f, 0.2f, 0.5f, 1f), 0.6f * life * (1f - a), 0.06f);
            }

            // Tendrils: slow reaching arcs along the edge, swaying.
            for (int i = 0; i < Tendrils; i++)
            {
                // Bases are evenly spaced around the rim, each wobbling by up to 0.1 radians.
                float baseA = i / (float)Tendrils * Mathf.PI * 2f + Mathf.Sin(t * 0.3f + i) * 0.1f;
                var baseP = center + new Vector3(Mathf.Cos(baseA), 0f, Mathf.Sin(baseA)) * r * 0.97f;
                // Height varies per tendril between 0.3 and 2.5 and scales with life.
                float reach = (1.4f + 1.1f * Mathf.Sin(i * 1.7f)) * life;
                for (int k = 0; k < TendrilPoints; k++)
                {
                    float u = k / (float)(TendrilPoints - 1);
                    // Sway grows with u, so the base stays on the rim while the tip moves most.
                    var sway = new Vector3(Mathf.Sin(t * 2f + i + u * 3f), 0f, Mathf.Cos(t * 1.7f + i * 2f + u * 2f)) * 0.35f * u;
                    tpts[k] = baseP + Vector3.up * reach * u + sway;
                }
                tendrils[i].SetPositions(tpts);
                Fx.SetLine(tendrils[i], new Color(0.06f, 0.02f, 0.12f, 1f), 0.9f * life, 0.22f);
            }

            // Emits at most one mote per frame, with chance 0.9 * life.
            if (Random.value < 0.9f * life)
            {
                var p = Random.insideUnitCircle * r;
                Fx.Emit(motes, center + new Vector3(p.x, 0.08f, p.y), Vector3.up * Random.Range(0.3f, 1.1f), Random.Range(0.06f, 0.18f), Random.Range(0.8f, 1.6f),
                    Random.value < 0.7f ? new Color(0.05f, 0.02f, 0.1f, 0.8f) : new Color(0.5f, 0.3f, 0.95f, 0.8f));
            }

            var cam = Camera.main;
            bool inside = false;
            if (cam != null)
            {
                var d = cam.transform.position - center;
                float h = d.y; d.y = 0f;
                // Inside means within the current radius horizontally and between 2 below and 8
                // above the centre.
                inside = d.sqrMagnitude < r * r && h > -2f && h < 8f;
            }
            float target = inside ? 0.3f * fade : 0f;
            // Alpha moves at 1.2 per second, so going from clear to the full 0.3 takes 0.25 s. The
            // 0.016 minimum keeps it moving when dt is zero or tiny.
            tintAlpha = Mathf.MoveTowards(tintAlpha, target, Mathf.Max(dt, 0.016f) * 1.2f);
            if (tint != null) tint.color = new Color(0.04f, 0f, 0.1f, tintAlpha);
        }

        void OnDestroy()
        {
            // Frees the shell material and the tint canvas created in Init, since neither goes
            // away with this object.
            Live.Remove(this);
            if (shellMat != null) Destroy(shellMat);
            if (tintCanvas != null) Destroy(tintCanvas);
        }
    }
}
