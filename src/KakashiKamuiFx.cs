/*
 * Kamui effect: Init finds the target by network id, moves the centre `at` to its bounds, bakes a
 * frozen copy and hides the real renderers, then builds the arms, rings, core sphere, motes and
 * light around a basis (axis, u, v) facing the caster. Update runs on elapsed time `t`: the pocket
 * forms over 0.35 s, and from `suck` it collapses over 0.4 s. The shrinking radius `er` scales the
 * arms, rings, core, glow and motes together. Renderers come back one second after engulfing ends,
 * the object destroys itself 0.2 s later, and OnDestroy frees what the instance made.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    // Kakashi's Kamui: six spiralling arms and three shrinking rings swallow the target into a dark core, then
    // snap shut. A frozen copy of the target spins into the fold while its real renderers stay hidden.
    internal class KakashiKamuiFx : MonoBehaviour
    {
        private const int Arms = 6;
        private const int ArmPoints = 28;
        private Transform caster;
        private uint id;
        private Vector3 at;
        /// <summary>
        /// suck is the second at which the copy reaches the centre and the collapse begins; radius
        /// is the full outer radius before form and collapse scale it.
        /// </summary>
        private float suck, t, radius;
        /// <summary>
        /// axis points from the target centre toward the caster's head height; u and v are unit
        /// vectors perpendicular to it and span the plane the arms and rings lie in.
        /// </summary>
        private Vector3 axis, u, v;
        private FMODUnity.EventReference sound;
        private bool snapped;

        private readonly List<LineRenderer> arms = new List<LineRenderer>();
        private readonly List<LineRenderer> rings = new List<LineRenderer>();
        /// <summary>
        /// One buffer is filled for each arm in turn and passed to SetPositions, so its length must
        /// match each arm's positionCount.
        /// </summary>
        private readonly Vector3[] pts = new Vector3[ArmPoints];
        private readonly List<Mesh> baked = new List<Mesh>();
        /// <summary>
        /// Only renderers this effect disabled are listed here, so Restore re-enables nothing else.
        /// </summary>
        private readonly List<Renderer> hidden = new List<Renderer>();

        private Transform core;
        private Material coreMat;
        private ParticleSystem motes;
        private Light glow;

        // A frozen body-shaped copy of the target. It spins and shrinks into the fold, then is hidden.
        private GameObject copy;
        private Vector3 copyPos;
        private Quaternion copyRot;
        private Vector3 copyScale;

        private GameObject targetGo;

        /// <summary>
        /// Update indexes arms by the Arms constant, so Init must run before the first frame.
        /// </summary>
        public void Init(Transform caster, uint id, Vector3 at, float suck, bool isObject, FMODUnity.EventReference sound)
        {
            this.caster = caster;
            this.id = id;
            this.at = at;
            this.suck = suck;
            this.sound = sound;
            transform.position = at;

            float size = 1f;
            // If the id is not spawned on this client, the effect plays at the given point with
            // size 1, and there is no copy and nothing is hidden.
            if (NetworkClient.spawned.TryGetValue(id, out NetworkIdentity ni) && ni != null)
            {
                targetGo = ni.gameObject;
                Bounds b = Transmute.BoundsOf(targetGo);
                this.at = b.center;
                // Largest bounds extent, clamped: an extent of 1 gives radius 1·1.5+0.5 = 2, and
                // radius always stays between 0.875 and 6.5.
                size = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.y, b.extents.z), 0.25f, 4f);
                SaiRevealFx.End(id);
                // Snapshot before the renderers are hidden.
                Snapshot(ni.transform);
            }
            radius = size * 1.5f + 0.5f;

            Vector3 dir = caster != null ? (caster.position + Vector3.up * 1.4f - this.at) : -Vector3.forward;
            axis = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
            u = Vector3.Cross(axis, Vector3.up);
            // When the axis is nearly vertical, crossing it with up gives almost zero, so the
            // right vector is used instead.
            if (u.sqrMagnitude < 0.001f) u = Vector3.Cross(axis, Vector3.right);
            u.Normalize();
            v = Vector3.Cross(axis, u).normalized;

            for (int i = 0; i < Arms; i++)
            {
                var lr = Fx.NewLine(transform, "arm");
                lr.sharedMaterial = Fx.SoftLine;
                lr.positionCount = ArmPoints;
                // Arms are full width at their outer end and taper to 15% at the centre.
                lr.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.15f));
                arms.Add(lr);
            }
            for (int i = 0; i < 3; i++)
            {
                var lr = Fx.NewLine(transform, "ring");
                lr.sharedMaterial = Fx.SoftLine;
                lr.loop = true;
                lr.positionCount = 48;
                rings.Add(lr);
            }

            // Alpha starts at zero; Update raises it as the pocket forms.
            coreMat = Fx.Tinted(new Color(0.02f, 0f, 0.05f, 0f));
            core = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.01f, Vector3.zero, coreMat).transform;
            core.position = this.at;

            motes = Fx.NewParticles(transform, "motes", 400, 0f);
            var lightGo = new GameObject("glow");
            lightGo.transform.SetParent(transform, false);
            lightGo.transform.position = this.at;
            glow = Fx.AddLight(lightGo, new Color(0.55f, 0.35f, 1f), radius * 3f);

            Fx.PlaySound(sound, this.at);
        }

        // Bakes the target's mesh in its current pose into a copy placed where the target stands, and hides the
        // target's own renderers until the effect ends.
        private void Snapshot(Transform target)
        {
            // A failed bake is logged and the effect plays without a copy; any renderers already
            // hidden stay in the list and are still restored.
            try
            {
                copy = MiniMe.BuildBaked(target, baked);
                if (copy == null) return;
                copy.transform.SetParent(transform, false);
                copyPos = target.position;
                copyRot = target.rotation;
                copyScale = target.lossyScale;
                copy.transform.SetPositionAndRotation(copyPos, copyRot);
                // The target's world scale becomes the copy's local scale.
                copy.transform.localScale = copyScale;

                foreach (var r in target.GetComponentsInChildren<Renderer>(false))
                {
                    // Already-disabled renderers and particle, line and trail renderers are
                    // skipped.
                    if (r == null || !r.enabled || r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue;
                    r.enabled = false;
                    hidden.Add(r);
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Kamui: couldn't copy the target's look: " + e.Message);
                if (copy != null) Destroy(copy);
                copy = null;
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // With suck = 1: collapse completes at 1.4, engulfing ends at 1.45, renderers return
            // at 2.45 and the object is destroyed at 2.65.
            float life = suck + 0.45f;
            if (t >= life + 1.2f)
            {
                Destroy(gameObject);
                return;
            }

            // The pocket dimension forms first, then collapses into the fold.
            float form = Smooth(Mathf.Clamp01(t / 0.35f));
            float collapse = t > suck ? Smooth(Mathf.Clamp01((t - suck) / 0.4f)) : 0f;
            float er = radius * form * (1f - collapse);
            bool engulfed = t < life;

            // The copy spirals in toward the centre, shrinking to nothing, and is hidden once it arrives.
            if (copy != null)
            {
                // cu runs from 0 to 1 between 0.12 s and suck. The Max keeps the divisor positive
                // when suck is 0.22 or less. With suck = 1 and t = 0.56, cu = 0.5 and rise = 0.25,
                // so the copy has turned 67.5° and shrunk to 0.75^1.6 ≈ 0.63.
                float cu = Mathf.Clamp01((t - 0.12f) / Mathf.Max(0.1f, suck - 0.12f));
                float rise = cu * cu;
                Vector3 off = copyPos - at;
                Quaternion turn = Quaternion.AngleAxis(rise * rise * 1080f, axis);
                float shrink = Mathf.Pow(1f - rise, 1.6f);
                // The copy's start offset from the centre is turned about the axis and scaled
                // down, so it spirals into `at`.
                copy.transform.position = at + turn * (off * shrink);
                copy.transform.rotation = turn * copyRot;
                // The scale never reaches exactly zero.
                copy.transform.localScale = copyScale * Mathf.Max(0.001f, shrink);
                if (cu >= 1f) copy.SetActive(false);
            }

            float spin = t * (3f + 6f * Mathf.Clamp01(t / suck));
            for (int a = 0; a < Arms; a++)
            {
                var lr = arms[a];
                if (!engulfed) { lr.enabled = false; continue; }
                for (int i = 0; i < ArmPoints; i++)
                {
                    float f = i / (float)(ArmPoints - 1);
                    float rr = er * (1f - f);
                    // Each arm starts at its own sixth of the circle and twists a further 4.2
                    // radians by the centre. Its points are also pushed along -axis, away from the
                    // caster, by up to 0.15·er.
                    float ang = a * Mathf.PI * 2f / Arms + f * 4.2f + spin;
                    pts[i] = at + (u * Mathf.Cos(ang) + v * Mathf.Sin(ang)) * rr
                        - axis * (f * 0.15f * er);
                }
                lr.SetPositions(pts);
                // Even arms are dark and nearly opaque; odd arms are pale, at half the alpha.
                Color c = a % 2 == 0 ? new Color(0.1f, 0.03f, 0.22f, 1f) : new Color(0.82f, 0.82f, 1f, 1f);
                Fx.SetLine(lr, c, (a % 2 == 0 ? 0.9f : 0.45f) * form * (1f - collapse), Mathf.Max(0.02f, 0.11f * er));
            }

            for (int rg = 0; rg < rings.Count; rg++)
            {
                var lr = rings[rg];
                if (!engulfed) { lr.enabled = false; continue; }
                // Rings that keep shrinking inward: space screwing shut.
                float u = Mathf.Repeat(t * 1.4f + rg / 3f, 1f);
                // Each ring shrinks from 1.15·er to 0.2·er over a 1/1.4 s cycle, then jumps back
                // out. Its alpha, sin(uπ), is zero at both ends, which hides the jump; the three
                // rings are a third of a cycle apart.
                float rr = er * (1.15f - u * 0.95f);
                Fx.Circle(lr, at, this.u, v, Mathf.Max(0.01f, rr));
                Fx.SetLine(lr, new Color(0.6f, 0.5f, 1f, 1f), 0.5f * Mathf.Sin(u * Mathf.PI) * form * (1f - collapse), 0.04f);
            }

            // A dark core eating the light, and a glow fading out as it closes.
            if (core != null)
            {
                core.gameObject.SetActive(engulfed);
                // The core is 45% of er and pulses ±15% at 20 rad/s.
                core.localScale = Vector3.one * Mathf.Max(0.01f, er * 0.45f * (1f + 0.15f * Mathf.Sin(t * 20f)));
                Fx.SetColor(coreMat, new Color(0.02f, 0f, 0.05f, 0.92f * form * (1f - collapse)));
            }
            if (glow != null) glow.intensity = engulfed ? 2.5f * form * (1f - collapse) : 0f;

            // On about 90% of frames, three motes spawn on a ring near er and move inward with a
            // tangential swirl.
            if (engulfed && motes != null && UnityEngine.Random.value < 0.9f)
            {
                for (int i = 0; i < 3; i++)
                {
                    float a2 = UnityEngine.Random.value * Mathf.PI * 2f;
                    Vector3 off = (u * Mathf.Cos(a2) + v * Mathf.Sin(a2)) * er * UnityEngine.Random.Range(0.8f, 1.2f);
                    Vector3 tan = Vector3.Cross(axis, off).normalized;
                    Fx.Emit(motes, at + off, -off * 1.6f + tan * er * 3f, UnityEngine.Random.Range(0.03f, 0.08f), 0.45f,
                        UnityEngine.Random.value < 0.5f ? new Color(0.75f, 0.7f, 1f, 0.9f) : new Color(0.15f, 0.05f, 0.3f, 0.9f));
                }
            }

            if (!snapped && t >= suck)
            {
                snapped = true;
                Fx.Shake(at, 10f, 0.25f);
                Fx.Sparkle(at, new Color(0.7f, 0.6f, 1f, 1f), 0.6f);
            }

            // This runs once, because Restore empties the list.
            if (t >= life + 1f && hidden.Count > 0) Restore();
        }

        /// <summary>
        /// Smoothstep: 0 and 1 at the ends, with zero slope there.
        /// </summary>
        private static float Smooth(float x) { return x * x * (3f - 2f * x); }

        private void Restore()
        {
            foreach (var r in hidden) if (r != null) r.enabled = true;
            hidden.Clear();
        }

        /// <summary>
        /// If the object is destroyed early, this still brings the target back and frees the baked
        /// meshes and core material this instance created.
        /// </summary>
        private void OnDestroy()
        {
            Restore();
            if (copy != null) Destroy(copy);
            foreach (var m in baked) if (m != null) Destroy(m);
            if (coreMat != null) Destroy(coreMat);
        }
    }
}
