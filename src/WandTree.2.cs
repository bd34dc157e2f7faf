using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The tutorial's "BeginnerTree": a row of branches you grab a wand off. By default every branch
    /// hands out the wind wand. With Cfg.TreeEnabled set, Cfg.TreeWindBranches of them keep the wind
    /// wand and the rest show wands from the Cfg.TreeWands list (WandTreeBranch turns a branch into
    /// one of them). The pick is drawn from the round number, so it is the same on every peer.
    ///
    /// A branch is an InteractableSpawnItem whose network prefab carries a NetworkPuppetWandProp.
    /// </summary>
    internal static class WandTree
    {
        static readonly List<InteractableSpawnItem> branches = new List<InteractableSpawnItem>();
        static readonly List<CustomWand> listed = new List<CustomWand>();
        static readonly HashSet<string> logged = new HashSet<string>();
        static float nextScan;
        static string listText;
        static WandTreeRunner runner;

        public static bool IsWandBranch(InteractableSpawnItem s)
        {
            return s != null && s.networkPrefab != null
                && s.networkPrefab.GetComponent<NetworkPuppetWandProp>() != null;
        }

        /// <summary>
        /// A wand branch that belongs to a loaded scene and carries a scene id, so prefab copies and
        /// spawned objects are left out.
        /// </summary>
        static bool IsTreeBranch(InteractableSpawnItem s)
        {
            // Prefab assets have no valid scene. Objects spawned at runtime have a sceneId of 0.
            if (!IsWandBranch(s) || !s.gameObject.scene.IsValid()) return false;
            NetworkIdentity id = s.GetComponent<NetworkIdentity>();
            return id != null && id.sceneId != 0;
        }

        /// <summary>
        /// The tree's branches, sorted by name so every peer sees them in the same order. Inactive
        /// branches are included. The list is rebuilt, at most every two seconds, once a branch in it
        /// is gone.
        /// </summary>
        public static List<InteractableSpawnItem> Branches()
        {
            for (int i = 0; i < branches.Count; i++)
            {
                // Any destroyed branch, or one that is no longer a wand branch, causes a full
                // rescan, because the order must match on every peer.
                if (branches[i] == null || !IsWandBranch(branches[i]))
                {
                    branches.Clear();
                    break;
                }
            }
            // The two-second throttle also applies when no branches exist, so a scene without a
            // tree does not search every frame.
            if (branches.Count == 0 && Time.unscaledTime >= nextScan)
            {
                nextScan = Time.unscaledTime + 2f;
                foreach (InteractableSpawnItem s in UnityEngine.Object.FindObjectsByType<InteractableSpawnItem>(
                    FindObjectsInactive.Include, FindObjectsSortMode.None))
                    if (IsTreeBranch(s)) branches.Add(s);
                // Ordinal sorting by name gives the same index for each branch on every peer. This
                // assumes the branch names are unique.
                branches.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
            }
            return branches;
        }

        /// <summary>The wands the Cfg.TreeWands setting names, parsed once per change of its text.</summary>
        static List<CustomWand> Listed()
        {
            string t = Cfg.TreeWands.Value ?? string.Empty;
            // The list is cached on the text itself, so editing the setting at runtime takes
            // effect on the next call.
            if (t == listText) return listed;
            listText = t;
            listed.Clear();
            listed.AddRange(WandNames.Parse(t, "BeginnerTree Wands"));
            return listed;
        }

        /// <summary>Total rounds played, so every peer deals the same hand.</summary>
        static int Round()
        {
            GameManager gm = GameManager.Instance;
            return gm != null ? gm.TotalRoundsPlayed : 0;
        }

        public static void Ensure()
        {
            if (runner != null) return;
            runner = new GameObject("MOD_WandTree").AddComponent<WandTreeRunner>();
            UnityEngine.Object.DontDestroyOnLoad(runner.gameObject);
        }

        /// <summary>
        /// What each branch grows this round, in the same order as the branch list. Null means the
        /// wind wand. The first Cfg.TreeWindBranches branches keep the wind wand. The rest get listed
        /// wands, picked at random by the round number when there are more than branches.
        /// </summary>
        public static CustomWand[] Layout(int count, int round)
        {
            CustomWand[] layout = new CustomWand[count];
            // With the tree off, every entry stays null, so every branch shows the wind wand.
            if (count == 0 || !Cfg.TreeEnabled.Value) return layout;
            List<CustomWand> pool = Listed();
            // The wind branches fill the first slots. When the setting exceeds the branch count,
            // no custom slots are left.
            int wind = Mathf.Clamp(Cfg.TreeWindBranches.Value, 0, count);
            int customs = count - wind;
            List<int> chosen = new List<int>();
            for (int i = 0; i < pool.Count; i++) chosen.Add(i);
            // With no more wands than custom slots, every listed wand is used in list order and
            // later slots stay wind.
            if (chosen.Count > customs)
            {
                // System.Random with a fixed seed gives the same sequence on each peer running the
                // same runtime. The seed only depends on the round.
                System.Random rng = new System.Random(round * 7919 + 104729);
                // Shuffle seeded by the round, then keep the first `customs`: no repeats within a
                // round, and the same pick on every peer.
                for (int i = chosen.Count - 1; i > 0; i--)
                {
                    int j = rng.Next(i + 1);
                    int t = chosen[i];
                    chosen[i] = chosen[j];
                    chosen[j] = t;
                }
                chosen.RemoveRange(customs, chosen.Count - customs);
            }
            for (int i = 0; i < chosen.Count; i++)
            {
                CustomWand w = pool[chosen[i]];
                // A wand that is unknown, failed or not loaded leaves its slot null, which shows
                // the wind wand. It does not fall back to another pick.
                if (w != null && !w.Failed && w.Template != null && w.Identity != null)
                    layout[wind + i] = w;
            }
            return layout;
        }

        /// <summary>The wand this branch grows this round, null for the wind wand or an unknown branch.</summary>
        public static CustomWand WandFor(InteractableSpawnItem s)
        {
            List<InteractableSpawnItem> all = Branches();
            int i = all.IndexOf(s);
            // The layout is rebuilt on every call. It is cheap, and it stays in step with round
            // and setting changes.
            return i < 0 ? null : Layout(all.Count, Round())[i];
        }

        /// <summary>Brings every branch's display in line with this round's layout.</summary>
        public static void Refresh()
        {
            if (!NetworkClient.active) return;
            List<InteractableSpawnItem> all = Branches();
            if (all.Count == 0) return;
            CustomWand[] layout = Layout(all.Count, Round());
            for (int i = 0; i < all.Count; i++)
            {
                try { WandTreeBranch.Show(all[i], layout[i]); }
                catch (Exception e)
                {
                    LogOnce("couldn't update " + (all[i] != null ? all[i].name : "a branch") + ": "
                        + e.Message);
                }
            }
        }

        public static void LogOnce(string message)
        {
            // At most 50 distinct messages are logged, so the log cannot grow without limit.
            if (logged.Count >= 50 || !logged.Add(message)) return;
            Plugin.Log.LogWarning("Beginner tree: " + message);
        }
    }

    /// <summary>Refreshes the tree's branches every half second.</summary>
    internal sealed class WandTreeRunner : MonoBehaviour
    {
        float next;

        void Update()
        {
            if (Time.unscaledTime < next) return;
            next = Time.unscaledTime + 0.5f;
            try { WandTree.Refresh(); }
            catch (Exception e) { WandTree.LogOnce("couldn't update the tree: " + e.Message); }
        }
    }

    /// <summary>
    /// One branch showing another wand. The wind wand's renderer is hidden, and a copy of the
    /// chosen CustomWand's model is placed next to it. The copy is also added to the branch's hover
    /// outline, and the wand's name is added to the interaction prompt.
    /// </summary>
    internal sealed class WandTreeBranch : MonoBehaviour
    {
        static readonly FieldInfo OutlineRenderers = AccessTools.Field(typeof(Outline), "renderers");
        static readonly MethodInfo OutlineSmoothNormals =
            AccessTools.Method(typeof(Outline), "LoadSmoothNormals");

        Renderer original;
        GameObject display;
        Renderer[] displayRenderers = new Renderer[0];
        CustomWand shown;
        string suffix = string.Empty;
        bool built;
        bool smoothPending;

        /// <summary>Makes sure the branch shows `wand`'s display, rebuilding when the round changed it.</summary>
        public static void Show(InteractableSpawnItem s, CustomWand wand)
        {
            if (s == null || !s.gameObject.activeInHierarchy) return;
            WandTreeBranch b = s.GetComponent<WandTreeBranch>();
            if (b == null)
            {
                // A component is only added when a wand is to be shown. Wind branches that were
                // never changed stay untouched.
                if (wand == null) return;
                b = s.gameObject.AddComponent<WandTreeBranch>();
            }
            b.Apply(s, wand);
        }

        void Apply(InteractableSpawnItem s, CustomWand wand)
        {
            // ReferenceEquals means a change of wand, including a change to or from null, rebuilds
            // the display.
            if (!built || !ReferenceEquals(shown, wand))
            {
                if (original == null) original = FindOriginal(s);
                if (original == null) return;
                RemoveDisplay(s);
                if (wand != null) BuildDisplay(s, wand);
                // When the copy could not be built, the original renderer stays visible, so the
                // branch never looks empty.
                original.enabled = display == null;
                shown = wand;
                built = true;
                if (wand != null)
                    Plugin.Log.LogInfo("Beginner tree: " + s.name + " grows " + wand.DisplayName
                        + (display == null ? " (shown as the Wand of Winds: its model couldn't "
                            + "be copied)" : "") + ".");
            }
            // Smoothing waits for the display to be active. A branch built while inactive is
            // smoothed on a later refresh.
            if (smoothPending) SmoothOutline(s);
            SetPrompt(s, wand);
        }

        static Renderer FindOriginal(InteractableSpawnItem s)
        {
            GameObject anchor = s.activeHolderObj != null ? s.activeHolderObj : s.gameObject;
            foreach (MeshRenderer r in anchor.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (r.GetComponentInParent<WandTreeDisplay>(true) != null) continue;
                MeshFilter f = r.GetComponent<MeshFilter>();
                if (f != null && f.sharedMesh != null) return r;
            }
            return null;
        }

        void SetPrompt(InteractableSpawnItem s, CustomWand wand)
        {
            // Strip the suffix added last time before adding the current one, so they never stack.
            string p = s.interactStr ?? string.Empty;
            // If the game has reset the prompt, the old suffix is missing and the whole text is
            // kept as the base.
            string baseText = suffix.Length > 0 && p.EndsWith(suffix, StringComparison.Ordinal)
                ? p.Substring(0, p.Length - suffix.Length) : p;
            suffix = wand != null ? " (" + wand.DisplayName + ")" : string.Empty;
            string want = baseText + suffix;
            if (!string.Equals(s.interactStr, want, StringComparison.Ordinal)) s.interactStr = want;
        }

        /// <summary>
        /// Copies the wand's visible mesh renderers into a new object under the branch renderer's
        /// parent. Renderers that appear only in lower LOD levels are skipped. The copy is aligned so
        /// that the wand's largest mesh takes the place of the branch's own wand mesh. When the
        /// branch's prefab holds that mesh, its position in the prefab is used instead.
        /// </summary>
        void BuildDisplay(InteractableSpawnItem s, CustomWand wand)
        {
            Transform parentForWorld = original.transform.parent != null
                ? original.transform.parent : s.transform;
            Transform root = wand.Template.transform;
            Matrix4x4 rootToParent = parentForWorld.worldToLocalMatrix * original.transform.localToWorldMatrix;

            var hidden = new HashSet<Renderer>();
            LODGroup lodParam = wand.Template.GetComponentInChildren<LODGroup>(true);
            if (lodParam != null)
            {
                LOD[] lods = lodParam.GetLODs();
                if (lods.Length > 0)
                {
                    // Renderers in LOD0 are kept even when lower levels also list them. Only
                    // renderers that appear solely in lower levels are skipped.
                    var keep = new HashSet<Renderer>(lods[0].renderers ?? new Renderer[0]);
                    hidden = new HashSet<Renderer>();
                    for (int lod = 1; lod < lods.Length; lod++)
                    {
                        foreach (Renderer r in lods[lod].renderers ?? new Renderer[0])
                            if (r != null && !keep.Contains(r)) hidden.Add(r);
                    }
                }
            }

            var renders = new List<MeshRenderer>();
            MeshRenderer visual = null;
            float volume = -1f;
            foreach (MeshRenderer r in wand.Template.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (!r.enabled || !ActiveUnder(r.transform, root)) continue;
                if (hidden.Contains(r)) continue;
                MeshFilter f = r.GetComponent<MeshFilter>();
                if (f == null || f.sharedMesh == null) continue;
                renders.Add(r);
                // This is a size measure, not a true volume. It is the squared bounds diagonal
                // times the squared scale, and it is only used to pick the largest mesh.
                float v = f.sharedMesh.bounds.size.sqrMagnitude * r.transform.lossyScale.sqrMagnitude;
                if (v > volume)
                {
                    volume = v;
                    visual = r;
                }
            }
            if (renders.Count == 0) return;

            // Where the branch's wand mesh sits inside the branch's prefab, when the prefab uses the
            // same mesh; otherwise the wand's largest mesh is lined up with the branch renderer.
            MeshFilter filter = original.GetComponent<MeshFilter>();
            Mesh branchMesh = filter != null ? filter.sharedMesh : null;
            Transform branchSource = null;
            if (branchMesh != null && s.networkPrefab != null)
                foreach (MeshFilter f in s.networkPrefab.GetComponentsInChildren<MeshFilter>(true))
                    if (ReferenceEquals(f.sharedMesh, branchMesh)) { branchSource = f.transform; break; }
            // This places the wand root so that the chosen reference mesh lands where the branch
            // renderer is. The inverse undoes that mesh's offset from its own root.
            Matrix4x4 frame = branchSource != null
                ? rootToParent * (s.networkPrefab.transform.worldToLocalMatrix
                    * branchSource.localToWorldMatrix).inverse
                : rootToParent * (root.worldToLocalMatrix
                    * visual.transform.localToWorldMatrix).inverse;

            display = new GameObject("MOD_TreeWand_" + wand.Id);
            display.layer = original.gameObject.layer;
            // Marks the copy so FindOriginal never picks one of its renderers.
            display.AddComponent<WandTreeDisplay>();
            display.transform.SetParent(parentForWorld, false);
            SetLocal(display.transform, frame);

            var mine = new List<Renderer>();
            foreach (MeshRenderer r in renders)
            {
                GameObject child = new GameObject(r.name);
                child.layer = original.gameObject.layer;
                child.transform.SetParent(display.transform, false);
                // Each child keeps its pose relative to the template root, so the copy keeps the
                // wand's layout.
                SetLocal(child.transform, root.worldToLocalMatrix * r.transform.localToWorldMatrix);
                var mf = child.AddComponent<MeshFilter>();
                mf.sharedMesh = r.GetComponent<MeshFilter>().sharedMesh;
                var cmr = child.AddComponent<MeshRenderer>();
                cmr.sharedMaterials = r.sharedMaterials;
                cmr.shadowCastingMode = r.shadowCastingMode;
                cmr.receiveShadows = r.receiveShadows;
                mine.Add(cmr);
            }
            displayRenderers = mine.ToArray();

            UpdateOutline(s, null);
        }

        void RemoveDisplay(InteractableSpawnItem s)
        {
            // Nothing is built, so the outline is left alone.
            if (display == null && displayRenderers.Length == 0) return;
            Renderer[] gone = displayRenderers;
            displayRenderers = new Renderer[0];
            // Take the renderers out of the outline before they are destroyed.
            UpdateOutline(s, gone);
            if (display != null) Destroy(display);
            display = null;
        }

        /// <summary>
        /// Rewrites the outline's private renderer list. The removed renderers are dropped and the
        /// display's renderers are added. The outline is disabled while the list is swapped.
        /// </summary>
        void UpdateOutline(InteractableSpawnItem s, Renderer[] removed)
        {
            try
            {
                Outline outline = s.Outline;
                if (outline == null || OutlineRenderers == null) return;
                Renderer[] current = OutlineRenderers.GetValue(outline) as Renderer[];
                if (current == null) return;

                bool wasEnabled = outline.enabled;
                // The outline is disabled and enabled again around the swap, so the renderer list
                // is taken up again.
                if (wasEnabled) outline.enabled = false;

                var set = new List<Renderer>();
                foreach (Renderer r in current)
                {
                    if (r == null) continue;
                    if (removed != null && Array.IndexOf(removed, r) >= 0) continue;
                    set.Add(r);
                }
                foreach (Renderer r in displayRenderers)
                    if (r != null && !set.Contains(r)) set.Add(r);

                OutlineRenderers.SetValue(outline, set.ToArray());
                if (wasEnabled) outline.enabled = true;

                // Smoothing is only needed when new renderers were added. A removal alone skips
                // it.
                smoothPending = displayRenderers.Length != 0;
                SmoothOutline(s);
            }
            catch (Exception e)
            {
                WandTree.LogOnce("hover outline not updated: " + e.Message);
            }
        }

        /// <summary>
        /// Runs the outline's LoadSmoothNormals once the display is active in the scene, and only
        /// when every mesh under the branch is readable.
        /// </summary>
        void SmoothOutline(InteractableSpawnItem s)
        {
            if (!smoothPending || display == null || !display.activeInHierarchy) return;
            smoothPending = false;
            try
            {
                Outline outline = s.Outline;
                if (outline != null && OutlineSmoothNormals != null && AllReadable(s))
                    OutlineSmoothNormals.Invoke(outline, null);
            }
            catch (Exception e)
            {
                WandTree.LogOnce("hover outline not smoothed: " + e.Message);
            }
        }

        static bool AllReadable(InteractableSpawnItem s)
        {
            foreach (MeshFilter f in s.GetComponentsInChildren<MeshFilter>())
                if (f.sharedMesh != null && !f.sharedMesh.isReadable) return false;
            return true;
        }

        static bool ActiveUnder(Transform t, Transform root)
        {
            for (Transform c = t; c != null; c = c.parent)
            {
                if (!c.gameObject.activeSelf) return false;
                if (ReferenceEquals(c, root)) return true;
            }
            // When root is not an ancestor, the whole chain up to the scene root was active.
            return true;
        }

        static void SetLocal(Transform t, Matrix4x4 m)
        {
            t.localPosition = m.GetColumn(3);
            Vector3 z = m.GetColumn(2), y = m.GetColumn(1);
            // LookRotation needs non-zero axes. A degenerate matrix keeps the previous rotation.
            if (z.sqrMagnitude > 1e-12f && y.sqrMagnitude > 1e-12f)
                t.localRotation = Quaternion.LookRotation(z, y);
            Vector3 scale = new Vector3(m.GetColumn(0).magnitude, y.magnitude, z.magnitude);
            // A negative determinant means a mirror. It is applied as a negative x scale.
            if (m.determinant < 0f) scale.x = -scale.x;
            t.localScale = scale;
        }

        void OnDestroy()
        {
            if (display != null) Destroy(display);
        }
    }

    /// <summary>Marks the wand copy a branch shows, so its renderers are never taken for the branch's own.</summary>
    internal sealed class WandTreeDisplay : MonoBehaviour { }
}
