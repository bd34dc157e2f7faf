/*
 * Two self-animating effect components each build their visuals in Init, change them every frame
 * in Update, then destroy their own GameObject. YellowFlashFx joins two points with a streak, two
 * spheres and two lights, all fading over Life seconds. RasenganFx flies an orb with spinning
 * rings from one point to another, then switches to a burst phase with an expanding sphere, a
 * shock ring, particles, a sound and a shake. Init must run once before the first Update, because
 * Update reads the fields it sets. Each OnDestroy destroys materials the component itself created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Effect between two points whose visuals fade out together over Life seconds.
    /// </summary>
    class YellowFlashFx : MonoBehaviour
    {
        /// <summary>
        /// Visuals fade over this time, and the object stays alive 0.6 s longer, so the total
        /// lifetime is 1.05 s.
        /// </summary>
        const float Life = 0.45f;
        /// <summary>
        /// Both points are stored one unit higher than the positions passed to Init.
        /// </summary>
        Vector3 from, to;
        float t;
        LineRenderer streak;
        GameObject flashA, flashB;
        Material flashMaterial;
        Light lightA, lightB;

        /// <summary>
        /// Builds every child at once, then calls Step so the first rendered frame already shows
        /// full strength (k = 1).
        /// </summary>
        public void Init(Vector3 from, Vector3 to)
        {
            this.from = from + Vector3.up;
            this.to = to + Vector3.up;
            transform.position = this.to;

            streak = Fx.NewLine(transform, "streak");
            streak.sharedMaterial = Fx.SoftLine;
            streak.SetPosition(0, this.from);
            streak.SetPosition(1, this.to);

            // Both spheres share this one material, so a single SetColor in Step fades both. This
            // component owns it and destroys it in OnDestroy.
            flashMaterial = Fx.Tinted(new Color(1f, 0.92f, 0.5f, 0.8f));
            flashA = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.4f, Vector3.zero, flashMaterial);
            flashA.transform.position = this.from;
            flashB = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.4f, Vector3.zero, flashMaterial);
            flashB.transform.position = this.to;

            GameObject lightFrom = new GameObject("lightA");
            lightFrom.transform.SetParent(transform, false);
            lightFrom.transform.position = this.from;
            lightA = Fx.AddLight(lightFrom, Fx.RaijinYellow, 8f);
            GameObject lightTo = new GameObject("lightB");
            lightTo.transform.SetParent(transform, false);
            lightTo.transform.position = this.to;
            lightB = Fx.AddLight(lightTo, Fx.RaijinYellow, 8f);

            ParticleSystem sparks = Fx.NewParticles(transform, "sparks", 120, 0.5f);
            // Each pass emits one yellow spark at the start point and one white spark at the end
            // point, giving 60 in total.
            for (int i = 0; i < 30; i++)
            {
                Fx.Emit(sparks, this.from, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 6f),
                    UnityEngine.Random.Range(0.04f, 0.1f), UnityEngine.Random.Range(0.3f, 0.6f), Fx.RaijinYellow);
                Fx.Emit(sparks, this.to, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(2f, 6f),
                    UnityEngine.Random.Range(0.04f, 0.1f), UnityEngine.Random.Range(0.3f, 0.6f), Color.white);
            }
            Step();
        }

        void Step()
        {
            // k falls from 1 at t = 0 to 0 at t = Life. For example, at t = 0.225, k = 0.5, the
            // sphere scale is Lerp(1.8, 0.3, 0.5) = 1.05, and the light intensity is 4.
            float k = 1f - Mathf.Clamp01(t / Life);
            Fx.SetLine(streak, Fx.RaijinYellow, k, 0.7f * k);
            // grow rises from 0.3 to 1.8 as k falls, so the spheres expand while they fade.
            float grow = Mathf.Lerp(1.8f, 0.3f, k);
            if (flashA != null) flashA.transform.localScale = Vector3.one * grow;
            if (flashB != null) flashB.transform.localScale = Vector3.one * grow;
            Fx.SetColor(flashMaterial, new Color(1f, 0.92f, 0.5f, 0.8f * k));
            if (lightA != null) lightA.intensity = 8f * k;
            if (lightB != null) lightB.intensity = 8f * k;
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t >= Life + 0.6f)
            {
                Destroy(gameObject);
                return;
            }
            // Step is skipped once t passes Life. If a frame jumps past Life, the visuals keep the
            // small k from the last step.
            if (t <= Life)
                Step();
        }

        void OnDestroy()
        {
            // Only this material is destroyed here, because it is the only one Init creates
            // directly.
            if (flashMaterial != null) UnityEngine.Object.Destroy(flashMaterial);
        }
    }

    /// <summary>
    /// Two-phase effect: a flight from 'from' to 'to' over travel seconds, then a burst at 'to'.
    /// </summary>
    class RasenganFx : MonoBehaviour
    {
        Vector3 from, to;
        float travel, radius;
        float t;
        FMODUnity.EventReference impact;
        Transform orb, shell;
        readonly List<Transform> rings = new List<Transform>();
        readonly List<Vector3> ringAxes = new List<Vector3>();
        readonly List<Material> materials = new List<Material>();
        Material shellMaterial;
        Light glow;
        ParticleSystem particles;
        /// <summary>
        /// A negative value means the orb is still in flight. Burst sets it to the current t.
        /// </summary>
        float burstAt = -1f;
        GameObject burstShell;
        Material burstMaterial;
        LineRenderer shock;
        Color blue = Fx.ChakraBlue;

        /// <summary>
        /// lighten is clamped to 0..1 and blends every tint toward white. At 0 the colors are plain
        /// chakra blue, and at 1 they are white.
        /// </summary>
        public void Init(Vector3 from, Vector3 to, float travel, float radius, FMODUnity.EventReference impact, float lighten = 0f)
        {
            float k = Mathf.Clamp01(lighten);
            blue = Color.Lerp(Fx.ChakraBlue, Color.white, k);
            this.from = from;
            this.to = to;
            this.travel = travel;
            // The burst size is kept between 0.5 and 8. For example, 10 becomes 8 and 0.2 becomes
            // 0.5.
            this.radius = Mathf.Clamp(radius, 0.5f, 8f);
            this.impact = impact;
            transform.position = from;

            orb = new GameObject("orb").transform;
            orb.SetParent(transform, false);
            Material coreMaterial = Fx.Tinted(Color.Lerp(Fx.ChakraCore, Color.white, k));
            // Every created material goes into this list so that OnDestroy can free it.
            materials.Add(coreMaterial);
            Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.24f, Vector3.zero, coreMaterial);
            shellMaterial = Fx.Tinted(new Color(blue.r, blue.g, blue.b, 0.45f));
            materials.Add(shellMaterial);
            shell = Fx.Part(orb, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.55f, Vector3.zero, shellMaterial).transform;

            // Three rings, each a 24-point loop of radius 0.34 in the orb's local space, each
            // spinning about its own random axis.
            for (int i = 0; i < 3; i++)
            {
                GameObject ring = new GameObject("ring");
                ring.transform.SetParent(orb, false);
                LineRenderer line = ring.AddComponent<LineRenderer>();
                line.useWorldSpace = false;
                line.loop = true;
                line.positionCount = 24;
                line.sharedMaterial = Fx.SoftLine;
                line.widthMultiplier = 0.06f;
                line.shadowCastingMode = ShadowCastingMode.Off;
                line.receiveShadows = false;
                line.startColor = Color.Lerp(new Color(0.75f, 0.92f, 1f, 0.9f), new Color(1f, 1f, 1f, 0.9f), k);
                line.endColor = line.startColor;
                for (int p = 0; p < 24; p++)
                {
                    float a = p / 24f * Mathf.PI * 2f;
                    line.SetPosition(p, new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.34f);
                }
                rings.Add(ring.transform);
                ringAxes.Add(UnityEngine.Random.onUnitSphere);
            }

            glow = Fx.AddLight(gameObject, Color.Lerp(new Color(0.4f, 0.7f, 1f), Color.white, k), 6f);
            glow.intensity = 4f;
            particles = Fx.NewParticles(transform, "particles", 400, 0.4f);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (burstAt < 0f)
            {
                // p is the flight progress. For example, with travel = 0.5 and t = 0.25, p = 0.5
                // and the orb sits halfway.
                float p = Mathf.Clamp01(t / travel);
                Vector3 previous = transform.position;
                transform.position = Vector3.Lerp(from, to, p);
                for (int i = 0; i < rings.Count; i++)
                    rings[i].localRotation = Quaternion.AngleAxis(t * (540f + 180f * i), ringAxes[i]);
                // The shell pulses between scale 0.49 and 0.61.
                if (shell != null) shell.localScale = Vector3.one * (0.55f + 0.06f * Mathf.Sin(t * 40f));
                for (int j = 0; j < 3; j++)
                {
                    // Points are spread along the segment crossed since the last frame, so the
                    // trail stays continuous at any speed or frame rate.
                    Vector3 at = Vector3.Lerp(previous, transform.position, UnityEngine.Random.value) + UnityEngine.Random.insideUnitSphere * 0.15f;
                    Fx.Emit(particles, at, UnityEngine.Random.insideUnitSphere * 0.4f,
                        UnityEngine.Random.Range(0.08f, 0.2f), UnityEngine.Random.Range(0.2f, 0.35f),
                        UnityEngine.Random.value < 0.5f ? blue : Color.white);
                }
                // Burst runs on the frame p reaches 1. The return means the burst animation starts
                // on the next frame.
                if (p >= 1f) Burst();
                return;
            }
            // age counts in 0.4 s units. Fading ends at age 1 (0.4 s), and the object is destroyed
            // at age 2.5 (1 s after the burst).
            float age = (t - burstAt) / 0.4f;
            if (age >= 2.5f) { Destroy(gameObject); return; }
            float fade = 1f - Mathf.Clamp01(age);
            // The sphere grows from 0.3 to twice the radius. For example, radius 3 grows it to 6.
            if (burstShell != null) burstShell.transform.localScale = Vector3.one * Mathf.Lerp(0.3f, radius * 2f, Mathf.Clamp01(age));
            Fx.SetColor(burstMaterial, new Color(blue.r, blue.g, blue.b, 0.5f * fade));
            if (shock != null)
            {
                // The shock ring widens to 1.4 × radius over 48 points, drawn 0.1 above 'to'.
                float grow = radius * 1.4f * Mathf.Clamp01(age);
                for (int i = 0; i < 48; i++)
                {
                    float a = i / 48f * Mathf.PI * 2f;
                    shock.SetPosition(i, to + new Vector3(Mathf.Cos(a) * grow, 0.1f, Mathf.Sin(a) * grow));
                }
                Fx.SetLine(shock, Color.white, fade, 0.25f * fade + 0.02f);
            }
            if (glow != null) glow.intensity = 9f * fade;
        }

        void Burst()
        {
            // Setting burstAt moves Update into the burst branch for good.
            burstAt = t;
            transform.position = to;
            // Hiding the orb also hides its shell and rings, which are its children.
            if (orb != null) orb.gameObject.SetActive(false);
            burstMaterial = Fx.Tinted(new Color(blue.r, blue.g, blue.b, 0.5f));
            materials.Add(burstMaterial);
            burstShell = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.3f, Vector3.zero, burstMaterial);
            shock = Fx.NewLine(transform, "shock");
            shock.sharedMaterial = Fx.SoftLine;
            shock.loop = true;
            shock.positionCount = 48;
            for (int i = 0; i < 45; i++)
                Fx.Emit(particles, to, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(3f, 8f),
                    UnityEngine.Random.Range(0.06f, 0.14f), UnityEngine.Random.Range(0.3f, 0.6f),
                    UnityEngine.Random.value < 0.5f ? blue : Color.white);
            Fx.PlaySound(impact, to);
            // The second argument is radius × 5 with a floor of 8. For example, radius 1 gives 8
            // and radius 3 gives 15.
            Fx.Shake(to, Mathf.Max(8f, radius * 5f), 0.3f);
        }

        void OnDestroy()
        {
            // Frees the core, shell and, if the burst happened, the burst material.
            foreach (Material m in materials)
                if (m != null) UnityEngine.Object.Destroy(m);
        }
    }
}
