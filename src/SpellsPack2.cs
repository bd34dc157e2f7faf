/*
 * Builds four short-lived spell effects, each a MonoBehaviour that is set up by an Init call and
 * then animated from its own Update until its time runs out, when it destroys its own GameObject.
 * Init creates child parts, lines and lights through the Fx helpers. Update reads elapsed time (or
 * an absolute end time) and turns it into a visibility factor: the smaller of a short fade-in ramp
 * and a fade-out ramp toward the end. Materials cloned in Init are destroyed in OnDestroy, because
 * they are not owned by any scene object.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering.Universal;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Expecto Patronus: a glowing stag that gallops along a path ahead of the
    /// caster, trailing sparkles, and fades out when its duration is spent.
    /// </summary>
    internal class PatronusFx : MonoBehaviour
    {
        /// <summary>
        /// Filled by AddLeg in call order (front-left, front-right, back-left, back-right), so each
        /// index lines up with the stride offset at the same index in Update.
        /// </summary>
        private readonly List<Transform> legs = new List<Transform>();
        /// <summary>
        /// start, dir and lastCasterPos feed PatronusPath.Position every frame; lastPos holds the
        /// previous frame's position so velocity can be derived from it.
        /// </summary>
        private Vector3 start, dir, lastCasterPos, lastPos;
        private Transform caster, model;
        /// <summary>
        /// t is seconds since Init and is compared against duration; phase is the gait angle in
        /// radians, advanced faster as the stag moves faster.
        /// </summary>
        private float duration, t, phase;
        private Material bodyMaterial;
        private Light glow;
        private ParticleSystem sparkles;

        public void Init(Vector3 start, Vector3 dir, float duration, Transform caster)
        {
            this.start = start;
            this.dir = dir;
            // Clamped to at least one second so the 0.35 s fade-in and 0.7 s fade-out fit; for
            // example, a requested 0.5 becomes 1.
            this.duration = Mathf.Max(1f, duration);
            this.caster = caster;
            // With no caster the path is anchored at the start point from the first frame.
            lastCasterPos = caster != null ? caster.position : start;
            transform.position = start;
            transform.rotation = Quaternion.LookRotation(dir);
            lastPos = start;

            // A per-stag copy, so changing its alpha leaves the shared Fx.LineMaterial untouched;
            // with HideAndDontSave it must be destroyed by hand, which OnDestroy does.
            bodyMaterial = new Material(Fx.LineMaterial) { hideFlags = HideFlags.HideAndDontSave };
            // Alpha starts at zero; Update raises it through the fade-in.
            Fx.SetColor(bodyMaterial, new Color(Fx.PatronusColor.r, Fx.PatronusColor.g, Fx.PatronusColor.b, 0f));
            model = new GameObject("stag").transform;
            model.SetParent(transform, false);
            // Every body part hangs under model, so Update can bob the whole body through
            // model.localPosition while the root follows the path.
            BuildStag(model, bodyMaterial);

            // The light sits on a sibling of model, so it keeps its fixed offset and does not bob
            // with the body.
            var lightOnly = new GameObject("glow");
            lightOnly.transform.SetParent(transform, false);
            lightOnly.transform.localPosition = new Vector3(0f, 1.4f, 0.2f);
            glow = Fx.AddLight(lightOnly, new Color(0.75f, 0.88f, 1f), 10f);

            sparkles = gameObject.AddComponent<ParticleSystem>();
            // A newly added ParticleSystem starts playing, and Unity does not allow main.duration
            // to be set while it plays, so it is stopped and cleared first.
            sparkles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = sparkles.main;
            main.duration = this.duration;
            main.loop = true;
            main.startLifetime = 0.9f;
            main.startSpeed = 0.25f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.03f, 0.09f);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.85f, 0.95f, 1f, 0.9f), new Color(1f, 1f, 1f, 0.6f));
            // World space leaves emitted sparkles where they spawned, so they form a trail behind
            // the moving stag.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 400;
            var emission = sparkles.emission;
            emission.rateOverTime = 70f;
            var shape = sparkles.shape;
            // The box is centred at body height and stretched along z, roughly covering the torso.
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.position = new Vector3(0f, 1.2f, 0f);
            shape.scale = new Vector3(0.6f, 1.2f, 1.4f);
            var colorOverLife = sparkles.colorOverLifetime;
            colorOverLife.enabled = true;
            var fade = new Gradient();
            // Alpha runs from 1 to 0 over each particle's life, so each sparkle fades out on its
            // own.
            fade.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            colorOverLife.color = fade;
            // Adding a ParticleSystem also adds its renderer, so this lookup finds one.
            var pRenderer = GetComponent<ParticleSystemRenderer>();
            pRenderer.sharedMaterial = Fx.LineMaterial;
            pRenderer.renderMode = ParticleSystemRenderMode.Billboard;
            sparkles.Play();
        }

        /// <summary>
        /// Parts are laid out in local space with +z forward (the axis LookRotation points along
        /// the travel direction) and y up: body, chest and rump spheres, a neck bone, head, muzzle
        /// and tail, then mirrored antlers and four legs.
        /// </summary>
        private void BuildStag(Transform root, Material m)
        {
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.08f, -0.05f), new Vector3(0.46f, 0.5f, 1.15f), Vector3.zero, m);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.16f, 0.38f), new Vector3(0.42f, 0.55f, 0.5f), Vector3.zero, m);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.1f, -0.5f), new Vector3(0.42f, 0.48f, 0.45f), Vector3.zero, m);
            Fx.Bone(root, new Vector3(0f, 1.25f, 0.48f), new Vector3(0f, 1.75f, 0.78f), 0.2f, m);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.82f, 0.86f), new Vector3(0.22f, 0.24f, 0.42f),
                new Vector3(25f, 0f, 0f), m);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.74f, 1.03f), new Vector3(0.14f, 0.13f, 0.2f), Vector3.zero, m);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.25f, -0.72f), new Vector3(0.1f, 0.16f, 0.08f),
                new Vector3(-30f, 0f, 0f), m);
            // side takes only -1 and +1, mirroring each antler across x.
            for (int side = -1; side <= 1; side += 2)
            {
                float s = side;
                Fx.Part(root, PrimitiveType.Sphere, new Vector3(s * 0.13f, 1.95f, 0.8f),
                    new Vector3(0.07f, 0.15f, 0.05f), new Vector3(0f, 0f, s * 30f), m);
                // Each antler is a chain burr → fork → y → branch with thinning bones, plus three
                // tines branching off it.
                var burr = new Vector3(s * 0.07f, 1.97f, 0.82f);
                var fork = new Vector3(s * 0.2f, 2.25f, 0.74f);
                var y = new Vector3(s * 0.33f, 2.52f, 0.6f);
                var branch = new Vector3(s * 0.4f, 2.78f, 0.42f);
                Fx.Bone(root, burr, fork, 0.045f, m);
                Fx.Bone(root, fork, y, 0.04f, m);
                Fx.Bone(root, y, branch, 0.035f, m);
                Fx.Bone(root, fork, new Vector3(s * 0.14f, 2.46f, 0.95f), 0.03f, m);
                Fx.Bone(root, y, new Vector3(s * 0.27f, 2.78f, 0.78f), 0.028f, m);
                Fx.Bone(root, y, new Vector3(s * 0.55f, 2.72f, 0.55f), 0.028f, m);
                Fx.Bone(root, branch, new Vector3(s * 0.5f, 2.98f, 0.38f), 0.025f, m);
            }
            // Call order fixes the legs index: the front pair gets stride offsets 0 and 0.5 rad,
            // and the back pair π and π+0.5, so front and back swing opposite.
            AddLeg(root, new Vector3(-0.16f, 0.95f, 0.42f), m);
            AddLeg(root, new Vector3(0.16f, 0.95f, 0.42f), m);
            AddLeg(root, new Vector3(-0.16f, 0.95f, -0.45f), m);
            AddLeg(root, new Vector3(0.16f, 0.95f, -0.45f), m);
        }

        /// <summary>
        /// The leg transform is the hip pivot, so rotating it about x swings both bones together.
        /// The segments reach 0.95 below a hip at y 0.95, which puts the hoof near local y 0.
        /// </summary>
        private void AddLeg(Transform root, Vector3 hip, Material m)
        {
            var leg = new GameObject("leg").transform;
            leg.SetParent(root, false);
            leg.localPosition = hip;
            Fx.Bone(leg, Vector3.zero, new Vector3(0f, -0.5f, 0.03f), 0.09f, m);
            Fx.Bone(leg, new Vector3(0f, -0.5f, 0.03f), new Vector3(0f, -0.95f, -0.02f), 0.06f, m);
            legs.Add(leg);
        }

        private void Update()
        {
            // When t reaches duration the object is destroyed before any further path or gait
            // update.
            t += Time.deltaTime;
            if (t >= duration)
            {
                Destroy(gameObject);
                return;
            }
            // Only track while the caster still exists; otherwise the path keeps
            // following the last known caster position.
            if (caster != null) lastCasterPos = caster.position;
            // The position is recomputed each frame from the fixed start and direction, the latest
            // caster position and elapsed time, rather than stepped from the last frame.
            Vector3 pos = PatronusPath.Position(start, dir, lastCasterPos, t);
            // Derived from positions, so the model turns along the direction of
            // travel and its gait follows its pace.
            Vector3 velocity = (pos - lastPos) / Mathf.Max(Time.deltaTime, 0.0001f);
            lastPos = pos;
            transform.position = pos;
            Vector3 horizontal = new Vector3(velocity.x, 0f, velocity.z);
            // A squared speed of 0.05 is about 0.22 units/s; below that the heading is kept, so a
            // nearly still stag does not spin. At 60 fps the slerp factor is about 0.17 per frame.
            if (horizontal.sqrMagnitude > 0.05f)
                transform.rotation = Quaternion.Slerp(transform.rotation,
                    Quaternion.LookRotation(horizontal), Time.deltaTime * 10f);

            // Speed is normalised against 9 units/s. At 4.5 the value is 0.5, giving a phase rate
            // of 9 rad/s and a swing of 29°.
            float speed = Mathf.Clamp01(horizontal.magnitude / 9f);
            phase += Time.deltaTime * Mathf.Lerp(5f, 13f, speed);
            float swing = Mathf.Lerp(20f, 38f, speed);
            float[] strides = { 0f, 0.5f, Mathf.PI, Mathf.PI + 0.5f };
            for (int i = 0; i < legs.Count && i < strides.Length; i++)
                legs[i].localRotation =
                    Quaternion.Euler(Mathf.Sin(phase + strides[i]) * swing, 0f, 0f);
            // Abs(sin) bounces twice per gait cycle, up to 0.1 units.
            model.localPosition = new Vector3(0f, Mathf.Abs(Mathf.Sin(phase)) * 0.1f, 0f);

            // With duration 5: at t=0.1, fadeIn is about 0.29 and vis equals it; at t=4.65,
            // fadeOut is 0.5, so vis is 0.5.
            float fadeIn = Mathf.Clamp01(t / 0.35f);
            float fadeOut = Mathf.Clamp01((duration - t) / 0.7f);
            float vis = Mathf.Min(fadeIn, fadeOut);
            Fx.SetColor(bodyMaterial, new Color(Fx.PatronusColor.r, Fx.PatronusColor.g,
                Fx.PatronusColor.b, Fx.PatronusColor.a * vis));
            // Light and sparkle rate scale with vis, so they fade together with the body.
            if (glow != null) glow.intensity = 3.2f * vis;
            if (sparkles != null)
            {
                var emission = sparkles.emission;
                emission.rateOverTime = 70f * vis;
            }
        }

        private void OnDestroy()
        {
            // Only the cloned material needs this step; the child parts go with the GameObject.
            if (bodyMaterial != null) Destroy(bodyMaterial);
        }
    }

    /// <summary>
    /// Lumos: a flickering light with a small glowing orb that fades in, and
    /// fades out when its duration is spent.
    /// </summary>
    internal class LumosLightFx : MonoBehaviour
    {
        private Light glow;
        private GameObject orb;
        private Material orbMaterial;
        /// <summary>
        /// Both are absolute Time.time values, so Extend can move the end without touching the
        /// fade-in start.
        /// </summary>
        private float started, ends;

        public void Init(float duration)
        {
            started = Time.time;
            // Lifetimes under half a second are raised to 0.5.
            ends = Time.time + Mathf.Max(0.5f, duration);
            glow = Fx.AddLight(gameObject, Fx.LumosColor, 14f);
            // Without the shared line material only the light is created, and Update skips the
            // orb.
            if (Fx.LineMaterial != null)
            {
                orbMaterial = new Material(Fx.LineMaterial) { hideFlags = HideFlags.HideAndDontSave };
                Fx.SetColor(orbMaterial, new Color(1f, 1f, 0.95f, 0.9f));
                orb = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.08f,
                    Vector3.zero, orbMaterial);
            }
        }

        /// <summary>Pushes the end time out; never shortens it.</summary>
        public void Extend(float duration)
        {
            // With ends=10 at time 8, Extend(1) leaves 10 and Extend(5) gives 13. Because started
            // is not reset, the light does not fade in again.
            ends = Mathf.Max(ends, Time.time + Mathf.Max(0.5f, duration));
        }

        private void Update()
        {
            if (Time.time >= ends)
            {
                Destroy(gameObject);
                return;
            }
            // 0.2 s fade-in and 0.4 s fade-out; pushing ends out through Extend lifts fade back
            // toward 1.
            float fade = Mathf.Min(Mathf.Clamp01((Time.time - started) / 0.2f),
                Mathf.Clamp01((ends - Time.time) / 0.4f));
            // Two sines at different rates keep the flicker between 0.91 and 1.09 of full
            // brightness.
            float flicker = 1f + Mathf.Sin(Time.time * 23f) * 0.04f + Mathf.Sin(Time.time * 7f) * 0.05f;
            if (glow != null) glow.intensity = 2.6f * fade * flicker;
            if (orb != null)
                orb.transform.localScale = Vector3.one * (0.06f + 0.025f * fade * flicker);
        }

        private void OnDestroy()
        {
            if (orbMaterial != null) Destroy(orbMaterial);
        }
    }

    /// <summary>
    /// A pulsing ring and a beacon line over each breakable prop near a point,
    /// shown for the given duration. Markers hide once their prop is destroyed.
    /// </summary>
    internal class LumosHighlightFx : MonoBehaviour
    {
        /// <summary>
        /// Caps the number of markers, and with it the line renderers, built per cast.
        /// </summary>
        private const int MaxMarkers = 40;
        private const int RingSegments = 28;
        /// <summary>
        /// Pairs each prop with its two lines so Update can hide them once the prop is gone.
        /// </summary>
        private class Marker
        {
            public NetworkPhysicsPropDestroy Prop;
            public LineRenderer Ring;
            public LineRenderer Beam;
        }
        private readonly List<Marker> markers = new List<Marker>();
        private float duration, t;

        public void Init(Vector3 center, float radius, float duration)
        {
            this.duration = Mathf.Max(0.5f, duration);
            var props = new List<NetworkPhysicsPropDestroy>();
            // Squared distances avoid a square root for every prop in the scene.
            float r2 = radius * radius;
            foreach (var p in FindObjectsByType<NetworkPhysicsPropDestroy>(FindObjectsSortMode.None))
            {
                if (p == null || !p.gameObject.activeInHierarchy || p.invincible || p.isDestroyed) continue;
                // Only props that can take damage and are not held in an inventory.
                if (!p.hasHealth && !p.destroyOnDamageHit) continue;
                if (p.IsInInventory()) continue;
                if ((p.transform.position - center).sqrMagnitude > r2) continue;
                props.Add(p);
            }
            // Nearest first, so the marker cap keeps the closest props.
            props.Sort((a, b) => (a.transform.position - center).sqrMagnitude
                .CompareTo((b.transform.position - center).sqrMagnitude));
            // Props whose bounds cannot be found are skipped without using up the 40-marker cap.
            for (int i = 0; i < props.Count && markers.Count < MaxMarkers; i++)
            {
                if (!TryBounds(props[i].gameObject, out var b)) continue;
                var marker = new Marker { Prop = props[i] };
                // The larger horizontal half-extent plus 0.15, clamped to 0.25–2.5. For example,
                // extents x 0.3 and z 0.5 give 0.65.
                float ringRadius = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z) + 0.15f, 0.25f, 2.5f);
                marker.Ring = Fx.NewLine(transform, "ring");
                marker.Ring.loop = true;
                // loop closes the circle between the last point and the first.
                marker.Ring.positionCount = RingSegments;
                marker.Ring.widthMultiplier = 0.035f;
                for (int j = 0; j < RingSegments; j++)
                {
                    // Points come from the prop's bounds as measured at Init, so the ring stays
                    // put even if the prop later moves.
                    float a = j / (float)RingSegments * Mathf.PI * 2f;
                    // Set just above the bottom of the bounds, so it sits at the prop's base.
                    marker.Ring.SetPosition(j, new Vector3(b.center.x + Mathf.Cos(a) * ringRadius,
                        b.min.y + 0.04f, b.center.z + Mathf.Sin(a) * ringRadius));
                }
                // A thin beacon above it: easily spotted in a cluttered pile.
                marker.Beam = Fx.NewLine(transform, "beam");
                var top = new Vector3(b.center.x, b.max.y + 0.1f, b.center.z);
                marker.Beam.SetPosition(0, top);
                marker.Beam.SetPosition(1, top + Vector3.up * 0.9f);
                // Width tapers from full at the top of the prop to zero at the tip.
                marker.Beam.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
                marker.Beam.widthMultiplier = 0.06f;
                markers.Add(marker);
            }
        }

        /// <summary>
        /// Merges the bounds of the object's renderers, skipping particle, line and trail
        /// renderers. Returns false when nothing is left to measure.
        /// </summary>
        private static bool TryBounds(GameObject go, out Bounds bounds)
        {
            bounds = default;
            bool found = false;
            foreach (var r in go.GetComponentsInChildren<Renderer>())
            {
                if (r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue;
                if (!found) { bounds = r.bounds; found = true; }
                else bounds.Encapsulate(r.bounds);
            }
            return found;
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= duration)
            {
                Destroy(gameObject);
                return;
            }
            // The markers fade in and out over the duration, with a pulse so
            // they draw the eye as a group.
            float g = Mathf.Min(Mathf.Clamp01(t / 0.3f), Mathf.Clamp01((duration - t) / 0.6f));
            // The pulse runs between 0.3 and 1.0 at 6 rad/s. For example, at t=0.15 the envelope g
            // is 0.5, so alpha peaks at 0.5.
            float pulse = 0.65f + 0.35f * Mathf.Sin(t * 6f);
            var c = Fx.HighlightColor;
            c.a = g * pulse;
            foreach (var m in markers)
            {
                // The null check catches a destroyed prop object; isDestroyed catches a prop
                // flagged destroyed while its object remains.
                bool stillThere = m.Prop != null && !m.Prop.isDestroyed;
                if (m.Ring != null)
                {
                    m.Ring.enabled = stillThere;
                    m.Ring.startColor = c;
                    m.Ring.endColor = c;
                }
                if (m.Beam != null)
                {
                    m.Beam.enabled = stillThere;
                    m.Beam.startColor = c;
                    // End alpha of zero makes the beacon fade toward its tip.
                    var fadeOut = c;
                    fadeOut.a = 0f;
                    m.Beam.endColor = fadeOut;
                }
            }
        }
    }
    /// <summary>
    /// Avada Kedavra: a jet of curse light from the wand to the target, with
    /// flashes at both ends (and a few sparks if it kills).
    /// </summary>
    internal class AvadaFx : MonoBehaviour
    {
        /// <summary>
        /// Total lifetime of the jet, also used as the shortest spark length.
        /// </summary>
        private const float Life = 0.7f;
        private LineRenderer jet, core;
        private Light targetFlash, wandFlash;
        private readonly List<LineRenderer> sparks = new List<LineRenderer>();
        private float t;

        public void Init(Vector3 from, Vector3 to, bool killed)
        {
            jet = Fx.NewLine(transform, "jet");
            jet.SetPosition(0, from);
            jet.SetPosition(1, to);
            // The jet runs from 0.6 of its width at the wand to full width at the target.
            jet.widthCurve = AnimationCurve.Linear(0f, 0.6f, 1f, 1f);
            core = Fx.NewLine(transform, "core");
            core.SetPosition(0, from);
            core.SetPosition(1, to);

            // The flash objects are children of the effect but placed at world points, marking the
            // target and wand ends.
            var impact = new GameObject("flash");
            impact.transform.SetParent(transform, false);
            impact.transform.position = to;
            targetFlash = Fx.AddLight(impact, Fx.CurseColor, 10f);
            var muzzle = new GameObject("wandFlash");
            muzzle.transform.SetParent(transform, false);
            muzzle.transform.position = from;
            wandFlash = Fx.AddLight(muzzle, Fx.CurseColor, 5f);

            if (killed)
            {
                // Ten sparks point in random directions, starting 0.15 out from the impact point.
                for (int i = 0; i < 10; i++)
                {
                    var spark = Fx.NewLine(transform, "spark");
                    Vector3 d = UnityEngine.Random.onUnitSphere;
                    spark.SetPosition(0, to + d * 0.15f);
                    spark.SetPosition(1, to + d * UnityEngine.Random.Range(Life, 1.4f));
                    spark.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
                    sparks.Add(spark);
                }
            }
            // Draws at full strength at once, before the first Update runs.
            Apply(1f);
        }

        /// <summary>
        /// k falls from 1 to 0. Widths scale with sqrt(k), so the jet thins more slowly than it
        /// fades: at k=0.25 the width is halved while alpha is 0.25.
        /// </summary>
        private void Apply(float k)
        {
            var ray = Fx.CurseColor;
            ray.a = k;
            var heart = Fx.CurseCore;
            heart.a = k;
            if (jet != null) { jet.widthMultiplier = 0.22f * Mathf.Sqrt(k); jet.startColor = ray; jet.endColor = ray; }
            if (core != null) { core.widthMultiplier = 0.07f * Mathf.Sqrt(k); core.startColor = heart; core.endColor = heart; }
            foreach (var spark in sparks) { spark.widthMultiplier = 0.06f * k; spark.startColor = ray; spark.endColor = ray; }
            if (targetFlash != null) targetFlash.intensity = 8f * k;
            if (wandFlash != null) wandFlash.intensity = 4f * k;
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life)
            {
                Destroy(gameObject);
                return;
            }
            // A linear fade: at t=0.35, k is 0.5.
            Apply(1f - t / Life);
        }
    }
}
