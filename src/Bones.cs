/*
 * Finds humanoid bone transforms on pawns and falls back to proportional guesses when none is
 * found. Get resolves an Animator through AnimatorOf, then tries the view's head bone, the
 * Animator's humanoid mapping and a name search over the hierarchy. It caches each result per pawn
 * in Rigs and throttles repeated misses. Position, Mouth and Hand build on Get and Guess, while
 * Mouth and Hand switch to camera-relative points through InFirstPerson and Facing for the local
 * player in first person.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Humanoid bone lookup for other pawns. Found at runtime through the Animator first and by
/// name only as a fallback, because character models are not all named the way the game expects
/// and a dead bone makes every effect aimed at it silently do nothing.
/// </summary>
internal static class Bones
{
    /// <summary>
    /// Per-pawn cache holding the Animator it was built from, every lookup result with misses
    /// stored as null, and the time before which missed bones are not searched again.
    /// </summary>
    private class Rig
    {
        public Animator Animator;
        public readonly Dictionary<HumanBodyBones, Transform> Found = new();
        /// <summary>
        /// Shared by all bones of the rig, so a miss on one bone also postpones retries of every
        /// other bone that previously missed.
        /// </summary>
        public float CheckedAt;
    }

    /// <summary>
    /// Only trimmed by Prune when a new rig is created, so entries for destroyed pawns stay until
    /// the table holds 16 or more.
    /// </summary>
    private static readonly Dictionary<Pawn, Rig> Rigs = new();

    /// <summary>
    /// Tries the Animator on the view's animator transform, then the one behind its
    /// NetworkAnimator, and finally any Animator under the pawn; an exception while reading the
    /// view skips straight to that last search.
    /// </summary>
    public static Animator AnimatorOf(Pawn pawn)
    {
        if (pawn == null) return null;
        try
        {
            var view = pawn.View;
            if (view != null && view.AnimatorTransform != null)
            {
                var direct = view.AnimatorTransform.GetComponent<Animator>();
                if (direct != null) return direct;
            }
            if (view != null && view.NetworkAnimator != null && view.NetworkAnimator.animator != null)
                return view.NetworkAnimator.animator;
        }
        catch (Exception) { }
        return pawn.GetComponentInChildren<Animator>();
    }

    public static Transform Get(Pawn pawn, HumanBodyBones bone)
    {
        if (pawn == null) return null;

        // A rig whose Animator was destroyed or never found is rebuilt, which also drops its
        // cached bones.
        if (!Rigs.TryGetValue(pawn, out var rig) || rig.Animator == null)
        {
            Prune();
            rig = new Rig { Animator = AnimatorOf(pawn) };
            Rigs[pawn] = rig;
        }

        // A cached transform that has since been destroyed compares equal to null, so it falls
        // through and the throttle below treats it like a miss.
        if (rig.Found.TryGetValue(bone, out var cached) && cached != null)
            return cached;

        // Do not search more than once every couple of seconds, the names below walk the whole
        // hierarchy and a looking-at-someone aim tick calls this constantly.
        if (Time.time < rig.CheckedAt && rig.Found.ContainsKey(bone))
            return null;

        Transform found = null;
        try
        {
            // Order matters: the view's own head bone wins for Head, GetBoneTransform only maps
            // bones on humanoid avatars, and the name search is the last resort; any exception
            // counts as a miss.
            if (bone == HumanBodyBones.Head && pawn.View != null && pawn.View.HeadBone != null)
                found = pawn.View.HeadBone;
            if (found == null && rig.Animator != null && rig.Animator.isHuman)
                found = rig.Animator.GetBoneTransform(bone);
            if (found == null)
                found = FindByName(rig.Animator != null ? rig.Animator.transform : pawn.transform, bone);
        }
        catch (Exception) { found = null; }

        // Misses are cached as null so the throttle can recognise them. Example: a miss at
        // Time.time 10 sets CheckedAt to 12, a call at 11 returns null without searching and one
        // at 12 searches again. A hit leaves CheckedAt unchanged.
        rig.Found[bone] = found;
        if (found == null) rig.CheckedAt = Time.time + 2f;
        return found;
    }

    public static Vector3 Position(Pawn pawn, HumanBodyBones bone)
    {
        var t = Get(pawn, bone);
        return t != null ? t.position : Guess(pawn, bone);
    }

    /// <summary>A believable spot when the bone cannot be found, scaled with the pawn.</summary>
    public static Vector3 Guess(Pawn pawn, HumanBodyBones bone)
    {
        if (pawn == null) return Vector3.zero;
        var tr = pawn.transform;
        // Height scale is clamped to 0.1–4 so a zero or huge scale still gives a usable point.
        // Example: at scale 2 the head guess sits 3.24 above the pivot.
        var s = Mathf.Clamp(tr.lossyScale.y, 0.1f, 4f);
        var right = tr.right * s;
        // Vertical offsets use world up, so a tilted pawn still gets points straight above its
        // pivot, while sideways and forward offsets follow its rotation; left-side bones subtract
        // right.
        var up = Vector3.up * s;
        var fwd = tr.forward * s;
        var o = tr.position;
        switch (bone)
        {
            case HumanBodyBones.Head: return o + up * 1.62f;
            case HumanBodyBones.Neck: return o + up * 1.48f;
            case HumanBodyBones.Chest: return o + up * 1.3f;
            case HumanBodyBones.UpperChest: return o + up * 1.36f;
            case HumanBodyBones.Spine: return o + up * 1.1f;
            case HumanBodyBones.Hips: return o + up * 0.95f;
            case HumanBodyBones.LeftUpperArm: return o + up * 1.4f - right * 0.2f;
            case HumanBodyBones.RightUpperArm: return o + up * 1.4f + right * 0.2f;
            case HumanBodyBones.LeftLowerArm: return o + up * 1.15f - right * 0.3f + fwd * 0.05f;
            case HumanBodyBones.RightLowerArm: return o + up * 1.15f + right * 0.3f + fwd * 0.05f;
            case HumanBodyBones.LeftHand: return o + up * 0.95f - right * 0.32f + fwd * 0.15f;
            case HumanBodyBones.RightHand: return o + up * 0.95f + right * 0.32f + fwd * 0.15f;
            case HumanBodyBones.LeftUpperLeg: return o + up * 0.9f - right * 0.11f;
            case HumanBodyBones.RightUpperLeg: return o + up * 0.9f + right * 0.11f;
            case HumanBodyBones.LeftLowerLeg: return o + up * 0.48f - right * 0.12f;
            case HumanBodyBones.RightLowerLeg: return o + up * 0.48f + right * 0.12f;
            case HumanBodyBones.LeftFoot: return o + up * 0.08f - right * 0.12f + fwd * 0.05f;
            case HumanBodyBones.RightFoot: return o + up * 0.08f + right * 0.12f + fwd * 0.05f;
        }
        // Bones without a case, fingers for instance, get spine height.
        return o + up * 1.1f;
    }

    /// <summary>Facing for a pawn, its aim or else its body's forward.</summary>
    public static Vector3 Facing(Pawn pawn)
    {
        if (pawn == null) return Vector3.forward;
        var d = pawn.AimDirection;
        // An aim shorter than 0.01 falls back to the body's forward, so the result is never
        // normalized from a near-zero vector.
        if (d.sqrMagnitude < 0.0001f) d = pawn.transform.forward;
        return d.normalized;
    }

    /// <summary>Where a beam begins, just in front of the head. In first person it is guessed
    /// from the camera instead.</summary>
    public static Vector3 Mouth(Pawn pawn)
    {
        if (pawn == null) return Vector3.zero;
        var fwd = Facing(pawn);
        var s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.1f, 4f);
        // The first-person point sits 0.35 ahead of and 0.22 below the look origin, both scaled;
        // otherwise the head bone or its guess is nudged slightly forward and down.
        if (InFirstPerson(pawn))
            return pawn.LookOrigin + fwd * 0.35f * s - Vector3.up * 0.22f * s;
        var head = Get(pawn, HumanBodyBones.Head);
        return (head != null ? head.position : Guess(pawn, HumanBodyBones.Head))
            + fwd.Flat() * 0.13f * s - Vector3.up * 0.06f * s;
    }

    public static Vector3 Hand(Pawn pawn, bool left = false)
    {
        if (pawn == null) return Vector3.zero;
        if (InFirstPerson(pawn))
        {
            var fwd = Facing(pawn);
            // Right comes from the aim, not the body, so when aiming straight up or down the cross
            // product is zero and the hand loses its sideways offset. Example: the left hand at
            // scale 1 sits 0.45 ahead, 0.28 left and 0.38 below the look origin.
            var right = Vector3.Cross(Vector3.up, fwd).normalized;
            var s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.1f, 4f);
            return pawn.LookOrigin + (fwd * 0.45f + right * (left ? -0.28f : 0.28f) - Vector3.up * 0.38f) * s;
        }
        return Position(pawn, left ? HumanBodyBones.LeftHand : HumanBodyBones.RightHand);
    }

    public static bool InFirstPerson(Pawn pawn)
    {
        try
        {
            // Only the local player's camera mode counts, so remote pawns always use bone
            // positions; an exception while reading the camera means not first person.
            return pawn != null && pawn.isLocalPlayer && pawn.PawnCamera != null
                && pawn.PawnCamera.CurrentViewMode == PawnCamera.ViewMode.FirstPerson;
        }
        catch (Exception) { return false; }
    }

    /// <summary>
    /// Candidates per bone in order of preference, compared against lowercased names stripped of
    /// spaces, underscores, dots, colons and hyphens, so mixamorig:LeftHand becomes
    /// mixamoriglefthand and matches lefthand. UpperChest has no entry, so its name search returns
    /// null.
    /// </summary>
    private static readonly Dictionary<HumanBodyBones, string[]> Names = new()
    {
        { HumanBodyBones.Head, new[] { "head" } },
        { HumanBodyBones.Neck, new[] { "neck" } },
        { HumanBodyBones.Chest, new[] { "chest", "spine2", "spine02", "spine1", "spine01" } },
        { HumanBodyBones.Spine, new[] { "spine" } },
        { HumanBodyBones.Hips, new[] { "hips", "pelvis", "hip" } },
        { HumanBodyBones.LeftUpperArm, new[] { "leftarm", "upperarml", "larmupper", "arml", "lupperarm", "leftupperarm" } },
        { HumanBodyBones.RightUpperArm, new[] { "rightarm", "upperarmr", "rarmupper", "armr", "rupperarm", "rightupperarm" } },
        { HumanBodyBones.LeftLowerArm, new[] { "leftforearm", "forearml", "lowerarml", "lforearm", "leftlowerarm" } },
        { HumanBodyBones.RightLowerArm, new[] { "rightforearm", "forearmr", "lowerarmr", "rforearm", "rightlowerarm" } },
        { HumanBodyBones.LeftHand, new[] { "lefthand", "handl", "lhand" } },
        { HumanBodyBones.RightHand, new[] { "righthand", "handr", "rhand" } },
        { HumanBodyBones.LeftUpperLeg, new[] { "leftupleg", "thighl", "upperlegl", "lthigh", "leftupperleg" } },
        { HumanBodyBones.RightUpperLeg, new[] { "rightupleg", "thighr", "upperlegr", "rthigh", "rightupperleg" } },
        { HumanBodyBones.LeftLowerLeg, new[] { "leftleg", "calfl", "shinl", "lowerlegl", "lcalf", "leftlowerleg" } },
        { HumanBodyBones.RightLowerLeg, new[] { "rightleg", "calfr", "shinr", "lowerlegr", "rcalf", "rightlowerleg" } },
        { HumanBodyBones.LeftFoot, new[] { "leftfoot", "footl", "lfoot" } },
        { HumanBodyBones.RightFoot, new[] { "rightfoot", "footr", "rfoot" } },
    };

    /// <summary>
    /// Five chains in order along the body: the trunk from Head down to Hips, each arm starting at
    /// Neck and each leg starting at Hips.
    /// </summary>
    public static readonly HumanBodyBones[][] Limbs =
    {
        new[] { HumanBodyBones.Head, HumanBodyBones.Neck, HumanBodyBones.Chest, HumanBodyBones.Spine, HumanBodyBones.Hips },
        new[] { HumanBodyBones.Neck, HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand },
        new[] { HumanBodyBones.Neck, HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand },
        new[] { HumanBodyBones.Hips, HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftFoot },
        new[] { HumanBodyBones.Hips, HumanBodyBones.RightUpperLeg, HumanBodyBones.RightLowerLeg, HumanBodyBones.RightFoot },
    };

    private static Transform FindByName(Transform root, HumanBodyBones bone)
    {
        if (root == null || !Names.TryGetValue(bone, out var wanted)) return null;
        Transform hit = null;
        int best = int.MaxValue;
        // Includes inactive children and the root itself.
        foreach (var t in root.GetComponentsInChildren<Transform>(true))
        {
            if (t == null || Fx.IsEffectOrCamera(t, root)) continue;
            var lower = t.name.ToLowerInvariant().Replace(" ", "").Replace("_", "").Replace(".", "").Replace(":", "").Replace("-", "");
            // Prefer the name matching the earliest entry of the wanted list.
            for (int i = 0; i < wanted.Length && i < best; i++)
            {
                if (!lower.EndsWith(wanted[i], StringComparison.Ordinal) && !lower.Contains(wanted[i])) continue;
                // Never take fingers, twists or end nubs.
                if (lower.Contains("finger") || lower.Contains("thumb") || lower.Contains("index")
                    || lower.Contains("twist") || lower.Contains("end")) continue;
                hit = t;
                best = i;
                break;
            }
        }
        return hit;
    }

    private static void Prune()
    {
        // Below 16 rigs nothing is removed. Destroyed pawns compare equal to null under Unity's
        // equality; they are collected first and removed afterwards because a Dictionary cannot
        // change while it is enumerated.
        if (Rigs.Count < 16) return;
        var dead = new List<Pawn>();
        foreach (var kv in Rigs)
            if (kv.Key == null) dead.Add(kv.Key);
        foreach (var d in dead) Rigs.Remove(d);
    }
}
