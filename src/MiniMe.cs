/*
 * Builds two kinds of lightweight copy of a character. BuildAnimated finds the pawn's Animator and
 * picks a run clip by scoring clip names, then BuildAnimatedCopy instantiates the smallest subtree
 * holding that animator and its visible skinned renderers. That copy gets the source's property
 * blocks, only its first LOD shown and its components stripped, and it returns a sibling-index
 * path so the caller can find the copied Animator. BuildBaked instead makes static mesh parts
 * placed relative to the source root, and adds any meshes it bakes to the caller's list. PathTo
 * and Find work as a pair: a path recorded on the source is resolved on the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    // Builds lightweight visual copies of a pawn. One kind is an animated copy of its skinned
    // body, with the game's scripts, joints and effects stripped off. The other is a rigid copy
    // of its meshes baked in their current pose.
    internal static class MiniMe
    {
        /// <summary>
        /// Both out values are set to null first, so they stay defined on every early return; the
        /// method returns null when no Animator or no scoring run clip is found.
        /// </summary>
        public static GameObject BuildAnimated(Pawn pawn, out string animatorPath, out AnimationClip run)
        {
            animatorPath = null;
            run = null;
            var view = pawn.View;
            Animator anim = null;
            if (view != null)
            {
                // The AnimatorTransform's Animator is tried first, then the one on
                // NetworkAnimator.
                if (view.AnimatorTransform != null) anim = view.AnimatorTransform.GetComponent<Animator>();
                if (anim == null && view.NetworkAnimator != null) anim = view.NetworkAnimator.animator;
            }
            if (anim == null) return null;

            // The whole point of the animated copy is that it shows the player's own
            // animations, so a run clip is required.
            run = PickRunClip(anim);
            if (run == null) return null;

            Transform top;
            // The top transform returned by the copy is not used here.
            return BuildAnimatedCopy(pawn.transform, anim, out animatorPath, out top);
        }

        // Copies the smallest subtree of the owner that holds the animator and its visible
        // skinned renderers, strips it down to visuals, and clears the copied Animator's
        // controller so the caller can drive it.
        public static GameObject BuildAnimatedCopy(Transform owner, Animator anim, out string animatorPath,
            out Transform top)
        {
            animatorPath = null;
            top = null;

            var visible = new List<SkinnedMeshRenderer>();
            foreach (var smr in owner.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                // Only enabled renderers with a mesh, on active objects, take part; inactive
                // children are looked up only to be filtered out.
                if (smr == null || smr.sharedMesh == null || !smr.enabled || !smr.gameObject.activeInHierarchy) continue;
                // Falls back to the first bone when no root bone is set; a renderer with neither
                // is skipped on the next line.
                var root = smr.rootBone != null ? smr.rootBone : smr.bones != null && smr.bones.Length > 0 ? smr.bones[0] : null;
                if (root == null || !root.IsChildOf(anim.transform)) continue; // not driven by this animator
                // Renderers for which Fx.IsEffectOrCamera returns true relative to the owner are
                // skipped as well.
                if (Fx.IsEffectOrCamera(smr.transform, owner)) continue;
                visible.Add(smr);
            }
            if (visible.Count == 0) return null;

            top = anim.transform;
            // Folds CommonAncestor over all kept renderers. For example, with the animator at
            // Body/Rig and a mesh at Body/Mesh, top becomes Body.
            foreach (var smr in visible) top = CommonAncestor(top, smr.transform);
            // IsChildOf is also true for the owner itself, so top may be the owner but never
            // anything above it.
            if (top == null || !top.IsChildOf(owner)) return null;

            // The path is measured on the source and later resolved on the copy, which relies on
            // the copy keeping the same child order.
            animatorPath = PathTo(top, anim.transform);
            var inst = UnityEngine.Object.Instantiate(top.gameObject, Registry.Holder);
            inst.name = "MOD_MiniTemplate";
            // The local transform is reset so the copy sits at the holder's origin with unit
            // scale.
            inst.transform.localPosition = Vector3.zero;
            inst.transform.localRotation = Quaternion.identity;
            inst.transform.localScale = Vector3.one;

            // Runs before Strip, while the copy's renderer list still matches the source's one for
            // one.
            CopyLooks(top, inst.transform);
            HideExtraLods(inst);
            Strip(inst);
            // Moves every copied object to layer 0.
            foreach (var t in inst.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = 0;
            foreach (var r in inst.GetComponentsInChildren<Renderer>(true))
            {
                r.shadowCastingMode = ShadowCastingMode.Off;
                var smr = r as SkinnedMeshRenderer;
                if (smr != null) smr.updateWhenOffscreen = true;
            }

            var copyAnim = Find(inst.transform, animatorPath)?.GetComponent<Animator>();
            if (copyAnim == null) { UnityEngine.Object.Destroy(inst); return null; }
            // With the controller cleared the caller must drive the animation; without root motion
            // the clip cannot move the copy, events are not fired, and AlwaysAnimate keeps it
            // posing even off screen.
            copyAnim.runtimeAnimatorController = null;
            copyAnim.applyRootMotion = false;
            copyAnim.fireEvents = false;
            copyAnim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            return inst;
        }

        // Fallback: rigid copy of the skin meshes baked at their current pose.
        public static GameObject BuildBaked(Pawn pawn, List<Mesh> bakedMeshes)
        {
            return BuildBaked(pawn.transform, bakedMeshes);
        }

        /// <summary>
        /// Reads only active renderers, and at most 32 of them become parts.
        /// </summary>
        public static GameObject BuildBaked(Transform pr, List<Mesh> bakedMeshes)
        {
            var go = new GameObject("MOD_MiniBaked");
            go.transform.SetParent(Registry.Holder, false);
            var made = 0;
            foreach (var r in pr.GetComponentsInChildren<Renderer>(false))
            {
                if (made >= 32) break; // keeps the object short and the draw cheap
                if (r == null || !r.enabled || Fx.IsEffectOrCamera(r.transform, pr)) continue;

                Mesh mesh;
                bool owned = false;
                var smr = r as SkinnedMeshRenderer;
                if (smr != null)
                {
                    if (smr.sharedMesh == null) continue;
                    // Each baked mesh is a new, hidden, unsaved object added to bakedMeshes,
                    // leaving the caller to dispose of it; if baking throws, the mesh is destroyed
                    // and the renderer skipped.
                    mesh = new Mesh { hideFlags = HideFlags.HideAndDontSave };
                    try { smr.BakeMesh(mesh, true); } // true = the renderer's scale is baked in
                    catch (Exception) { UnityEngine.Object.Destroy(mesh); continue; }
                    bakedMeshes.Add(mesh);
                    // The bake already includes the renderer's scale, so owned parts use scale
                    // one, while shared meshes take the renderer's lossyScale.
                    owned = true;
                }
                else if (r is MeshRenderer)
                {
                    var mf = r.GetComponent<MeshFilter>();
                    if (mf == null || mf.sharedMesh == null) continue;
                    mesh = mf.sharedMesh;
                }
                else continue;

                var part = new GameObject("part");
                part.transform.SetParent(go.transform, false);
                // Position and rotation are expressed in pr's space, so the parts keep their pose
                // relative to the character root.
                part.transform.localPosition = pr.InverseTransformPoint(r.transform.position);
                part.transform.localRotation = Quaternion.Inverse(pr.rotation) * r.transform.rotation;
                var s = owned ? Vector3.one : r.transform.lossyScale;
                var ps = pr.lossyScale;
                // Each axis is divided by pr's scale, clamped to at least 1e-4 to avoid dividing
                // by zero. For example, a renderer scale of 2 under a pr scale of 2 gives 1, and
                // an owned part under pr scale 2 gives 0.5.
                part.transform.localScale = new Vector3(s.x / Mathf.Max(1e-4f, ps.x),
                    s.y / Mathf.Max(1e-4f, ps.y), s.z / Mathf.Max(1e-4f, ps.z));
                part.AddComponent<MeshFilter>().sharedMesh = mesh;
                var mr = part.AddComponent<MeshRenderer>();
                // Materials are shared rather than copied, and the per-renderer property block is
                // carried over when one exists.
                mr.sharedMaterials = r.sharedMaterials;
                mr.shadowCastingMode = ShadowCastingMode.Off;
                if (r.HasPropertyBlock())
                {
                    var block = new MaterialPropertyBlock();
                    r.GetPropertyBlock(block);
                    mr.SetPropertyBlock(block);
                }
                made++;
            }
            // An empty container is destroyed instead of being returned.
            if (made == 0) { UnityEngine.Object.Destroy(go); return null; }
            return go;
        }

        // Picks the clip whose name looks like forward locomotion: prefers sprint/run/jog/walk
        // and marks down clips for other directions, transitions or special states.
        private static bool loggedClips;

        private static AnimationClip PickRunClip(Animator anim)
        {
            var rac = anim.runtimeAnimatorController;
            if (rac == null) return null;
            var clips = rac.animationClips;
            if (!loggedClips)
            {
                loggedClips = true;
                Plugin.Log.LogInfo("Player animations: " + string.Join(", ",
                    clips.Where(c => c != null).Select(c => c.name).Distinct()));
            }
            AnimationClip best = null;
            var bestScore = 0;
            foreach (var c in clips)
            {
                if (c == null) continue;
                var n = c.name.ToLowerInvariant();
                // Scores by keyword. For example, "Run_Fwd" scores 40 + 5 (fwd), + 3 if looping =
                // 48; "run_start" scores 40 - 25 = 15; "sprint_l" scores 50 - 25 = 25. Names with
                // no keyword are skipped.
                var score = n.Contains("sprint") ? 50 : n.Contains("run") ? 40 : n.Contains("jog") ? 30 : n.Contains("walk") ? 10 : 0;
                if (score == 0) continue;
                foreach (var bad in new[] { "start", "stop", "end", "turn", "back", "left", "right", "crouch",
                             "jump", "land", "fall", "strafe", "idle", "carry", "hold", "cast" })
                    if (n.Contains(bad)) score -= 25;
                if (n.EndsWith("_b") || n.EndsWith("_l") || n.EndsWith("_r") || n.EndsWith("bwd")) score -= 25;
                if (n.Contains("forward") || n.Contains("fwd") || n.EndsWith("_f")) score += 5;
                if (c.isLooping) score += 3;
                // Only scores above zero can win, and on a tie the first clip stays.
                if (score > bestScore) { bestScore = score; best = c; }
            }
            if (best != null) Plugin.Log.LogInfo($"Spiritual Message copies run with the '{best.name}' animation.");
            return best;
        }

        // Idle = the clip whose name suggests standing around, avoiding one-shot actions.
        public static AnimationClip PickIdleClip(Animator anim)
        {
            var rac = anim != null ? anim.runtimeAnimatorController : null;
            if (rac == null) return null;
            AnimationClip best = null;
            var bestScore = 0;
            foreach (var c in rac.animationClips)
            {
                if (c == null) continue;
                var n = c.name.ToLowerInvariant();
                // Unmatched names still get 1, so any clip that is not penalised can serve as the
                // idle. For example, "Idle_Loop" scores 40 + 5 = 45, while "attack_idle" scores 40
                // - 30 = 10.
                var score = n.Contains("idle") ? 40 : n.Contains("taunt") || n.Contains("roar") ? 30 : n.Contains("walk") ? 20 : n.Contains("run") ? 10 : 1;
                // One-shot moves make a poor idle pose.
                foreach (var bad in new[] { "death", "die", "dead", "hit", "stun", "spawn", "attack", "fall", "land", "jump" })
                    if (n.Contains(bad)) score -= 30;
                if (c.isLooping) score += 5;
                if (score > bestScore) { bestScore = score; best = c; }
            }
            return best;
        }

        // The deepest transform above a (or a itself) that also contains b.
        internal static Transform CommonAncestor(Transform a, Transform b)
        {
            // Returns null when a and b share no ancestor, such as when they sit in separate
            // hierarchies.
            for (var t = a; t != null; t = t.parent)
            {
                if (b == t || b.IsChildOf(t)) return t;
            }
            return null;
        }

        internal static string PathTo(Transform top, Transform t)
        {
            var parts = new List<string>();
            // Records sibling indices from t upward and then reverses them, giving a top-down path
            // such as "0/2"; the path is empty when t is top.
            for (var c = t; c != null && c != top; c = c.parent) parts.Add(c.GetSiblingIndex().ToString());
            parts.Reverse();
            return string.Join("/", parts);
        }

        public static Transform Find(Transform top, string path)
        {
            // An empty path resolves to top itself; any segment that is not a number or is out of
            // range makes the result null.
            if (string.IsNullOrEmpty(path)) return top;
            var t = top;
            foreach (var p in path.Split('/'))
            {
                if (!int.TryParse(p, out var i) || i < 0 || i >= t.childCount) return null;
                t = t.GetChild(i);
            }
            return t;
        }

        private static void CopyLooks(Transform from, Transform to)
        {
            var a = from.GetComponentsInChildren<Renderer>(true);
            var b = to.GetComponentsInChildren<Renderer>(true);
            // Renderers are paired by hierarchy order, and the whole copy is skipped if the counts
            // differ.
            if (a.Length != b.Length) return;
            for (var i = 0; i < a.Length; i++)
            {
                var r = a[i];
                var c = b[i];
                if (r == null || c == null || r.GetType() != c.GetType()) continue;
                if (!r.HasPropertyBlock()) continue;
                var block = new MaterialPropertyBlock();
                r.GetPropertyBlock(block);
                c.SetPropertyBlock(block);
                var n = r.sharedMaterials.Length;
                // Per-material blocks are copied only when non-empty, on top of the whole-renderer
                // block set above.
                for (var m = 0; m < n; m++)
                {
                    var mb = new MaterialPropertyBlock();
                    r.GetPropertyBlock(mb, m);
                    if (!mb.isEmpty) c.SetPropertyBlock(mb, m);
                }
            }
        }

        internal static void HideExtraLods(GameObject root)
        {
            foreach (var lg in root.GetComponentsInChildren<LODGroup>(true))
            {
                var lods = lg.GetLODs();
                // Starts at index 1, so only the LOD 0 renderers stay visible.
                for (var i = 1; i < lods.Length; i++)
                    foreach (var r in lods[i].renderers)
                        if (r != null) r.enabled = false;
            }
        }

        internal static void Strip(GameObject root)
        {
            // In order, the groups remove scripts, then joints, then particle systems, then every
            // other component outside the kept list, such as colliders. The hierarchy is re-read
            // for each group, and the second full pass retries anything the first pass left in
            // place.
            for (var pass = 0; pass < 2; pass++)
            {
                for (var group = 0; group < 4; group++)
                {
                    foreach (var tr in root.GetComponentsInChildren<Transform>(true))
                    {
                        var comps = tr.GetComponents<Component>();
                        for (var i = comps.Length - 1; i >= 0; i--)
                        {
                            var c = comps[i];
                            if (c == null || c is Transform || c is Animator || c is SkinnedMeshRenderer
                                || c is MeshRenderer || c is MeshFilter) continue;
                            var isScript = c is MonoBehaviour;
                            var isAnim = c is Joint;
                            var isFx = c is ParticleSystem;
                            if (!((group == 0 && isScript) || (group == 1 && isAnim) || (group == 2 && isFx) || group == 3))
                                continue;
                            // Failures are swallowed, so one component that cannot be removed does
                            // not stop the rest.
                            try { UnityEngine.Object.DestroyImmediate(c); } catch (Exception) { }
                        }
                    }
                }
            }
        }
    }
}
