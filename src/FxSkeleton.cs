/*
 * Turns a revived pawn into a skeleton for a set time, and separately scatters bone pieces when
 * one crumbles. SkeletonFx finds its Pawn by network id among Mirror's client-spawned objects. On
 * first contact it records the model to lower and adds glowing eyes. It then re-applies the
 * skeleton look every 0.5 s while LateUpdate lifts the model from below ground during the rise. A
 * static table maps each id to its newest SkeletonFx so Forget can end it early, and OnDestroy
 * restores the model position and material. CrumbleFx is a 2.6 s burst of falling bone pieces that
 * settle on the ground and shrink away.
 */
using System;
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Revived skeleton on the resurrected body: the model rises out of the ground, then
    // stands as a pale servant with glowing eyes. LateUpdate offsets the model in its
    // parent's local space during the rise.
    [DefaultExecutionOrder(10000)]
    internal class SkeletonFx : MonoBehaviour
    {
        /// <summary>
        /// Init overwrites any existing entry, so the newest effect for an id wins.
        /// </summary>
        static readonly Dictionary<uint, SkeletonFx> Active = new Dictionary<uint, SkeletonFx>();

        uint id;
        float duration, rise, t;
        Pawn pawn;
        Transform model;
        Vector3 modelStart;
        /// <summary>
        /// sawPawn distinguishes a pawn that disappeared from one that was never found.
        /// </summary>
        bool applied, sawPawn;
        /// <summary>
        /// The Time.time at which Dress is next re-applied.
        /// </summary>
        float nextApply;
        Light eyes;
        ParticleSystem wisps;
        Material pale;
        bool paleApplied;

        // Cuts a lingering skeleton effect short.
        public static void Forget(uint id)
        {
            // Destroy is deferred. The table entry is removed later in OnDestroy.
            if (Active.TryGetValue(id, out var fx) && fx != null) Destroy(fx.gameObject);
        }

        public void Init(uint id, float duration, float rise)
        {
            this.id = id;
            // Duration is clamped to 1 to 600 s, and the object lives 2 s longer than that.
            this.duration = Mathf.Clamp(duration, 1f, 600f);
            // The floor of 0.05 s keeps t / rise in LateUpdate finite.
            this.rise = Mathf.Max(0.05f, rise);
            Active[id] = this;
            // Wisps are only created when Fx.LineMaterial exists. Update checks for null before
            // emitting.
            if (Fx.LineMaterial != null) wisps = Fx.NewParticles(transform, "wisps", 200, -0.08f);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t > duration + 2f) { Destroy(gameObject); return; }

            // The lookup repeats every frame until the pawn is found.
            if (pawn == null && NetworkClient.spawned.TryGetValue(id, out var ni) && ni != null)
                pawn = ni.GetComponent<Pawn>();
            if (pawn == null)
            {
                // Gives up after 3 s if the pawn never appeared, or at once if a pawn that was
                // found is now gone.
                if (sawPawn || t > 3f) Destroy(gameObject);
                return;
            }
            sawPawn = true;

            if (!applied) Apply();
            // Re-dressing every 0.5 s puts the look back and hides the plate and light again if
            // they have been re-enabled since.
            if (Time.time >= nextApply) { nextApply = Time.time + 0.5f; Dress(); }

            // The eyes sit 8 cm in front of the head bone, or 1.6 units above the pawn's origin
            // when there is no head bone.
            var eyePos = pawn.View != null && pawn.View.HeadBone != null
                ? pawn.View.HeadBone.position + pawn.View.HeadBone.forward * 0.08f
                : pawn.transform.position + Vector3.up * 1.6f;
            if (eyes != null)
            {
                eyes.transform.position = eyePos;
                // The eye light pulses between 0.8 and 1.6.
                eyes.intensity = 1.2f + 0.4f * Mathf.Sin(t * 9f);
            }
            if (wisps != null && UnityEngine.Random.value < 0.6f)
                Fx.Emit(wisps, eyePos + UnityEngine.Random.insideUnitSphere * 0.05f,
                    Vector3.up * UnityEngine.Random.Range(0.3f, 0.8f) + UnityEngine.Random.insideUnitSphere * 0.1f,
                    UnityEngine.Random.Range(0.03f, 0.07f), UnityEngine.Random.Range(0.3f, 0.6f), Fx.ShadowGreen);
        }

        void LateUpdate()
        {
            // Stops driving the model after rise + 0.5. Any frame with t ≥ rise gives drop = 0, so
            // the model is left at modelStart.
            if (pawn == null || model == null || model.parent == null || t > rise + 0.5f) return;
            // Rise out of the ground with an ease-out.
            float k = Mathf.Clamp01(t / rise);
            float e = 1f - (1f - k) * (1f - k);
            // With rise = 2 and t = 1: k = 0.5 and e = 0.75. At a pawn scale of 1, drop is 1.9 ×
            // 0.25 = 0.475. The scale is floored at 0.2.
            float drop = 1.9f * Mathf.Max(0.2f, pawn.transform.lossyScale.y) * (1f - e);
            // InverseTransformVector converts the world-space drop into the parent's local space,
            // so the model sinks straight down even under a rotated or scaled parent.
            model.localPosition = modelStart + model.parent.InverseTransformVector(Vector3.down * drop);
        }

        void Apply()
        {
            // The flag is set first so that an exception below does not cause Apply to run again
            // every frame.
            applied = true;
            try
            {
                // Only a model transform separate from the pawn root is moved, so the root itself
                // is never offset.
                if (pawn.View != null && pawn.View.AnimatorTransform != null &&
                    pawn.View.AnimatorTransform != pawn.transform)
                {
                    model = pawn.View.AnimatorTransform;
                    modelStart = model.localPosition;
                }
            }
            catch (Exception) { model = null; }

            var eyesGo = new GameObject("eyes");
            eyesGo.transform.SetParent(transform, false);
            eyes = Fx.AddLight(eyesGo, Fx.ShadowGreen, 2.5f);
            Dress();
        }

        void Dress()
        {
            // The game's own skeleton material swap; a pale override if that fails.
            try { pawn.PawnMaterial.SetPawnSkeletonVisual(true); }
            catch (Exception)
            {
                // The pale fallback is applied at most once, and only when the game's swap throws.
                if (!paleApplied && pawn.PawnMaterial != null)
                {
                    try { pale = Fx.Solid(Fx.BoneWhite, 0.1f, false); pawn.PawnMaterial.SetOverrideMaterial(pale); paleApplied = true; }
                    catch (Exception) { }
                }
            }
            // Hide the name plate and the follower light.
            try
            {
                var plate = pawn.View != null ? pawn.View.PlayerNameText : null;
                if (plate != null && plate.gameObject.activeSelf) plate.gameObject.SetActive(false);
                var follower = pawn.GetComponent<PawnAIFollower>();
                if (follower != null && follower.followLight != null && follower.followLight.gameObject.activeSelf)
                    follower.followLight.gameObject.SetActive(false);
            }
            catch (Exception) { }
        }

        void OnDestroy()
        {
            // Removes the entry only if it still points to this instance, so a newer effect for
            // the same id keeps its registration.
            if (Active.TryGetValue(id, out var fx) && fx == this) Active.Remove(id);
            try
            {
                // Restores the model to where it was before the rise, including when the effect is
                // cut short mid-rise.
                if (model != null) model.localPosition = modelStart;
                if (paleApplied && pawn != null && pawn.PawnMaterial != null)
                    pawn.PawnMaterial.RevertOverrideMaterial(pale);
            }
            catch (Exception) { }
            // The pale material is created at runtime in Dress and is destroyed here.
            if (pale != null) Destroy(pale);
        }
    }

    /// <summary>
    /// Scatters 14 bone pieces under hand-rolled gravity. They stop where they reach the ground
    /// height found once in Init, then shrink out during the last 0.6 s of a 2.6 s life.
    /// </summary>
    internal class CrumbleFx : MonoBehaviour
    {
        /// <summary>
        /// V is the velocity in units per second, and Spin is the angular velocity in degrees per
        /// second around world axes.
        /// </summary>
        class Piece { public Transform T; public Vector3 V; public Vector3 Spin; public bool Landed; }
        readonly List<Piece> pieces = new List<Piece>();
        Material bone;
        float groundY, t;

        public void Init(Vector3 at)
        {
            transform.position = at;
            // The ground height is sampled once here. Pieces land at this y wherever they drift.
            groundY = Combat.GroundBelow(at + Vector3.up * 0.5f, null, 3f).y;
            bone = Fx.Solid(Fx.BoneWhite, 0.1f, false);

            // Piece 0 is a skull-like sphere. The other 13 are cylinders with random lengths and
            // random rotations.
            for (int i = 0; i < 14; i++)
            {
                var piece = i == 0
                    ? Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero,
                        new Vector3(0.2f, 0.22f, 0.24f), Vector3.zero, bone)
                    : Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero,
                        new Vector3(0.05f, UnityEngine.Random.Range(0.1f, 0.22f), 0.05f),
                        UnityEngine.Random.insideUnitSphere * 180f, bone);
                piece.transform.position = at + Vector3.up * UnityEngine.Random.Range(0.3f, 1.6f)
                    + UnityEngine.Random.insideUnitSphere * 0.2f;
                pieces.Add(new Piece
                {
                    T = piece.transform,
                    V = UnityEngine.Random.insideUnitSphere * 2.5f + Vector3.up * UnityEngine.Random.Range(1f, 3f),
                    Spin = UnityEngine.Random.insideUnitSphere * 600f,
                });
            }

            var dust = Fx.NewParticles(transform, "dust", 120, -0.03f);
            for (int i = 0; i < 40; i++)
                Fx.Emit(dust, at + Vector3.up * UnityEngine.Random.Range(0.1f, 1.6f),
                    UnityEngine.Random.insideUnitSphere * 1.2f,
                    UnityEngine.Random.Range(0.3f, 0.7f),
                    UnityEngine.Random.Range(0.6f, 1.2f),
                    UnityEngine.Random.value < 0.6f ? new Color(0.75f, 0.72f, 0.65f, 0.5f) : new Color(0.35f, 0.1f, 0.5f, 0.5f));
            Fx.Shake(at, 8f, 0.12f);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (t >= 2.6f) { Destroy(gameObject); return; }

            // vanish stays 1 until t = 2 and is only used as a gate for the shrink below.
            float vanish = 1f - Mathf.Clamp01((t - 2f) / 0.6f);
            foreach (var p in pieces)
            {
                if (p.T == null) continue;
                if (!p.Landed)
                {
                    // Gravity of 14 units/s² is applied to the velocity before the position step.
                    p.V += Vector3.down * 14f * dt;
                    var pos = p.T.position + p.V * dt;
                    // A piece lands only while moving down, so one starting below the threshold
                    // but thrown upward is not pinned. It stops 0.04 above the ground with no
                    // bounce and stops spinning.
                    if (pos.y <= groundY + 0.04f && p.V.y < 0f)
                    {
                        pos.y = groundY + 0.04f;
                        p.Landed = true;
                    }
                    p.T.position = pos;
                    p.T.Rotate(p.Spin * dt, Space.World);
                }
                // Scale is multiplied by 1 - dt/0.6 each frame. At 60 fps that is about 0.972 per
                // frame, leaving roughly 37% of the size after 0.6 s. The 0.01 floor stops a long
                // frame from flipping the scale negative.
                if (vanish < 1f) p.T.localScale *= Mathf.Max(0.01f, 1f - dt / 0.6f);
            }
        }

        void OnDestroy()
        {
            // The shared bone material is created in Init and is freed with the effect.
            if (bone != null) Destroy(bone);
        }
    }
}
