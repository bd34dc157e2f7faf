/*
 * Swaps a custom wand's look, prompt and spawned item into branches of the beginner wand tree.
 * Show attaches a WandTreeBranch to a spawn item only when a wand is given, and Apply rebuilds the
 * display only on the first successful call or when the wand changes. Each rebuild hides the
 * branch's own renderer, copies the template's meshes into an aligned display, and rewrites the
 * private renderer list of the hover outline through reflection. A Harmony postfix on
 * Interactable.Awake triggers WandTree.Ensure for wand branches. On the server, another patch
 * swaps the item's networkPrefab to the wand's identity for one SvOnInteract call, and a finalizer
 * restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Shows a custom wand on a branch of the Tree of Beginner Wands. The branch's original model is hidden
/// and replaced by a copy of the wand's own meshes, and the wand's name is added to the prompt. The
/// original model stays as the fallback if the wand has nothing showable.
/// </summary>
internal sealed class WandTreeBranch : MonoBehaviour
{
    /// <summary>
    /// Found once and then reused; it stays enabled only while no display exists.
    /// </summary>
    Renderer original;
    GameObject display;
    CustomWand shown;
    /// <summary>
    /// Together with shown, decides whether Apply rebuilds; it stays false until an original
    /// renderer has been found.
    /// </summary>
    bool built;
    /// <summary>
    /// Set when display renderers have been added to the outline; cleared once smoothing has been
    /// tried on an active display.
    /// </summary>
    bool smoothPending;
    Renderer[] displayRenderers = new Renderer[0];
    /// <summary>
    /// The text last appended to the prompt, kept so SetPrompt can strip it before adding a new
    /// one.
    /// </summary>
    string suffix = string.Empty;

    /// <summary>
    /// Reflection handles to Outline members that aren't public; every use checks them for null.
    /// </summary>
    static readonly FieldInfo OutlineRenderers = AccessTools.Field(typeof(Outline), "renderers");
    static readonly MethodInfo OutlineSmoothNormals = AccessTools.Method(typeof(Outline), "LoadSmoothNormals");

    /// <summary>
    /// Null or inactive items are ignored. An existing branch is applied even with a null wand, so
    /// it can restore the original model and prompt.
    /// </summary>
    public static void Show(InteractableSpawnItem s, CustomWand wand)
    {
        if (s == null || !s.gameObject.activeInHierarchy) return;
        var branch = s.GetComponent<WandTreeBranch>();
        if (branch == null)
        {
            // No wand for this branch and nothing shown yet (the original model still visible).
            if (wand == null) return;
            branch = s.gameObject.AddComponent<WandTreeBranch>();
        }
        branch.Apply(s, wand);
    }

    void Apply(InteractableSpawnItem s, CustomWand wand)
    {
        // Runs on the first call or when the wand changes, including a change to null; otherwise
        // only the pending smoothing and the prompt are refreshed.
        if (!built || shown != wand)
        {
            if (original == null) original = FindOriginal(s);
            // Returning here leaves built false, so the next Show tries again; the prompt is not
            // touched in this case.
            if (original == null) return;
            RemoveDisplay(s);
            if (wand != null) BuildDisplay(s, wand);
            // Keep the original model when the wand has nothing showable.
            original.enabled = display == null;
            shown = wand;
            built = true;
            if (wand != null)
                Plugin.Log.LogInfo("Beginner tree: " + s.name + " grows " + wand.DisplayName +
                    (display == null ? " (shown as the Wand of Winds: its model couldn't be copied)" : "") + ".");
        }
        // Smoothing the hover outline waits until the display is active; retry it here.
        if (smoothPending) SmoothOutline(s);
        SetPrompt(s, wand);
    }

    static Renderer FindOriginal(InteractableSpawnItem s)
    {
        // Searches the active holder if there is one, otherwise the item itself, inactive children
        // included, and returns the first renderer that has a mesh.
        foreach (var mr in (s.activeHolderObj != null ? s.activeHolderObj : s.gameObject)
            .GetComponentsInChildren<MeshRenderer>(true))
        {
            // Skips the copies made by BuildDisplay, which sit under the WandTreeDisplay marker.
            if (mr.GetComponentInParent<WandTreeDisplay>(true) != null) continue;
            var mf = mr.GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null) return mr;
        }
        return null;
    }

    void SetPrompt(InteractableSpawnItem s, CustomWand wand)
    {
        var current = s.interactStr ?? string.Empty;
        // The old suffix is stripped only if the prompt still ends with it. For example, "Pick
        // (Absol)" becomes "Pick (Ace)" after a wand change, or "Pick" when the wand is null.
        var bare = suffix.Length > 0 && current.EndsWith(suffix, StringComparison.Ordinal)
            ? current.Substring(0, current.Length - suffix.Length)
            : current;
        suffix = wand != null ? " (" + wand.DisplayName + ")" : string.Empty;
        var prompt = bare + suffix;
        // Writes only on a real change.
        if (!string.Equals(s.interactStr, prompt, StringComparison.Ordinal))
            s.interactStr = prompt;
    }

    void BuildDisplay(InteractableSpawnItem s, CustomWand wand)
    {
        var parent = original.transform.parent != null ? original.transform.parent : s.transform;
        var root = wand.Template.transform;
        // slot is the original renderer's pose expressed in the space of the parent that will hold
        // the display.
        var slot = parent.worldToLocalMatrix * original.transform.localToWorldMatrix;

        // Renderers that only belong to the lower LOD levels are left out.
        HashSet<Renderer> lowerLods = null;
        var lodGroup = wand.Template.GetComponentInChildren<LODGroup>(true);
        if (lodGroup != null)
        {
            var lods = lodGroup.GetLODs();
            if (lods.Length != 0)
            {
                // A renderer listed in LOD 0 is kept even if it also appears in lower levels; only
                // renderers that appear solely in levels 1 and up are excluded.
                var best = new HashSet<Renderer>(lods[0].renderers ?? new Renderer[0]);
                lowerLods = new HashSet<Renderer>();
                for (int i = 1; i < lods.Length; i++)
                {
                    foreach (var r in lods[i].renderers ?? new Renderer[0])
                    {
                        if (r != null && !best.Contains(r)) lowerLods.Add(r);
                    }
                }
            }
        }

        var sources = new List<MeshRenderer>();
        MeshRenderer biggest = null;
        float biggestSize = -1f;
        foreach (var mr in wand.Template.GetComponentsInChildren<MeshRenderer>(true))
        {
            // Copies only enabled renderers whose chain up to the template root is all active.
            if (!mr.enabled || !ActiveUnder(mr.transform, root)) continue;
            if (lowerLods != null && lowerLods.Contains(mr)) continue;
            var mf = mr.GetComponent<MeshFilter>();
            if (mf == null || mf.sharedMesh == null) continue;
            sources.Add(mr);
            // Size is the squared bounds size times the squared lossy scale. For example, bounds
            // (1,2,2) at scale (1,1,1) gives 9 × 3 = 27.
            float size = mf.sharedMesh.bounds.size.sqrMagnitude * mr.transform.lossyScale.sqrMagnitude;
            if (size > biggestSize)
            {
                biggestSize = size;
                biggest = mr;
            }
        }
        // With nothing to copy, display stays null and Apply re-enables the original.
        if (sources.Count == 0) return;

        // Where the original mesh sits inside the prefab the branch spawns, to line the wand up the same way.
        var originalFilter = original.GetComponent<MeshFilter>();
        var originalMesh = originalFilter != null ? originalFilter.sharedMesh : null;
        Transform prefabPart = null;
        if (originalMesh != null && s.networkPrefab != null)
        {
            // The first prefab MeshFilter that shares the original's mesh is taken as the part the
            // original stands for.
            foreach (var mf in s.networkPrefab.GetComponentsInChildren<MeshFilter>(true))
            {
                if (mf.sharedMesh == originalMesh)
                {
                    prefabPart = mf.transform;
                    break;
                }
            }
        }

        Matrix4x4 local;
        // Multiplying slot by the inverse of that part's pose relative to its root places the
        // display root so the matching pose lands on the original. Without a prefab match, the
        // biggest template mesh is aligned with the original instead.
        if (prefabPart != null)
            local = slot * (s.networkPrefab.transform.worldToLocalMatrix * prefabPart.localToWorldMatrix).inverse;
        else
            local = slot * (root.worldToLocalMatrix * biggest.transform.localToWorldMatrix).inverse;

        display = new GameObject("MOD_TreeWand_" + wand.Id);
        display.layer = original.gameObject.layer;
        // The marker lets FindOriginal tell these copies apart from the branch's own meshes.
        display.AddComponent<WandTreeDisplay>();
        display.transform.SetParent(parent, false);
        SetLocal(display.transform, local);

        var renderers = new List<Renderer>();
        foreach (var src in sources)
        {
            var part = new GameObject(src.name) { layer = original.gameObject.layer };
            part.transform.SetParent(display.transform, false);
            // Each copy keeps its pose relative to the template root, under the display.
            SetLocal(part.transform, root.worldToLocalMatrix * src.transform.localToWorldMatrix);
            part.AddComponent<MeshFilter>().sharedMesh = src.GetComponent<MeshFilter>().sharedMesh;
            var copy = part.AddComponent<MeshRenderer>();
            copy.sharedMaterials = src.sharedMaterials;
            copy.shadowCastingMode = src.shadowCastingMode;
            copy.receiveShadows = src.receiveShadows;
            renderers.Add(copy);
        }
        displayRenderers = renderers.ToArray();
        // Adds the new renderers to the hover outline; nothing is passed as removed here.
        UpdateOutline(s, null);
    }

    void RemoveDisplay(InteractableSpawnItem s)
    {
        if (display == null && displayRenderers.Length == 0) return;
        var removed = displayRenderers;
        displayRenderers = new Renderer[0];
        // The outline is updated before Destroy, so the old renderers are removed by identity.
        UpdateOutline(s, removed);
        if (display != null) Destroy(display);
        display = null;
    }

    void UpdateOutline(InteractableSpawnItem s, Renderer[] removed)
    {
        // Rebuilds the outline's renderer array by dropping nulls and removed renderers, then
        // appending display renderers without duplicates.
        try
        {
            var outline = s.Outline;
            if (outline == null || OutlineRenderers == null) return;
            var current = OutlineRenderers.GetValue(outline) as Renderer[];
            if (current == null) return;
            bool wasEnabled = outline.enabled;
            // The outline is turned off during the swap and turned back on only if it was on
            // before.
            if (wasEnabled) outline.enabled = false;
            var list = new List<Renderer>();
            foreach (var r in current)
            {
                if (r == null) continue;
                if (removed == null || Array.IndexOf(removed, r) < 0) list.Add(r);
            }
            foreach (var r in displayRenderers)
            {
                if (r != null && !list.Contains(r)) list.Add(r);
            }
            OutlineRenderers.SetValue(outline, list.ToArray());
            if (wasEnabled) outline.enabled = true;
            smoothPending = displayRenderers.Length != 0;
            SmoothOutline(s);
        }
        catch (Exception e)
        {
            // A failure here leaves the outline as it was, and the message is logged only once.
            WandTree.LogOnce("hover outline not updated: " + e.Message);
        }
    }

    void SmoothOutline(InteractableSpawnItem s)
    {
        // Waits while the display is missing or inactive and keeps the flag, so a later Apply can
        // retry.
        if (!smoothPending || display == null || !display.activeInHierarchy) return;
        smoothPending = false;
        try
        {
            var outline = s.Outline;
            // Smoothing is skipped unless every mesh under the item is readable.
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
        // Without the includeInactive argument, only meshes on active objects are checked.
        foreach (var mf in s.GetComponentsInChildren<MeshFilter>())
        {
            if (mf.sharedMesh != null && !mf.sharedMesh.isReadable) return false;
        }
        return true;
    }

    static bool ActiveUnder(Transform t, Transform root)
    {
        // Walks up from t: an inactive object on the way gives false, and reaching root gives
        // true. If root is never met, true is returned after the top of the hierarchy.
        for (var cur = t; cur != null; cur = cur.parent)
        {
            if (!cur.gameObject.activeSelf) return false;
            if (cur == root) return true;
        }
        return true;
    }

    static void SetLocal(Transform t, Matrix4x4 m)
    {
        // Column 3 is the position, and columns 2 and 1 give forward and up. A near-zero axis
        // leaves the rotation unchanged, and a negative determinant mirrors the scale on x.
        t.localPosition = m.GetColumn(3);
        Vector3 forward = m.GetColumn(2);
        Vector3 up = m.GetColumn(1);
        if (forward.sqrMagnitude > 1e-12f && up.sqrMagnitude > 1e-12f)
            t.localRotation = Quaternion.LookRotation(forward, up);
        var scale = new Vector3(((Vector3)m.GetColumn(0)).magnitude, up.magnitude, forward.magnitude);
        if (m.determinant < 0f) scale.x = -scale.x;
        t.localScale = scale;
    }

    void OnDestroy()
    {
        // The copied display is destroyed together with the branch component.
        if (display != null) Destroy(display);
    }
}

/// <summary>
/// An empty marker placed on each display root.
/// </summary>
internal sealed class WandTreeDisplay : MonoBehaviour
{
}

[HarmonyPatch(typeof(Interactable), "Awake")]
internal static class WandTreeAwakePatch
{
    /// <summary>
    /// Runs after the Awake of every Interactable; only wand branches among spawn items go on to
    /// WandTree.Ensure.
    /// </summary>
    static void Postfix(Interactable __instance)
    {
        var item = __instance as InteractableSpawnItem;
        if (item != null && WandTree.IsWandBranch(item))
            WandTree.Ensure();
    }
}

[HarmonyPatch(typeof(InteractableSpawnItem), "SvOnInteract")]
internal static class WandTreeBreakOffPatch
{
    /// <summary>
    /// Acts only on the server, for an active spawner with a non-null identity. The original prefab
    /// is saved in __state while the wand's identity is spawned instead.
    /// </summary>
    static void Prefix(InteractableSpawnItem __instance, NetworkIdentity identity, out NetworkIdentity __state)
    {
        __state = null;
        try
        {
            if (!NetworkServer.active || identity == null || !__instance.spawnerActive || !WandTree.IsWandBranch(__instance))
                return;
            var wand = WandTree.WandFor(__instance);
            // Without a wand or wand identity, the branch spawns its own prefab as usual.
            if (wand == null || wand.Identity == null) return;
            __state = __instance.networkPrefab;
            __instance.networkPrefab = wand.Identity;
            Plugin.Log.LogInfo("Beginner tree: " + __instance.name + " broken off, growing " + wand.DisplayName + ".");
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning("Beginner tree: " + e.Message);
        }
    }

    /// <summary>
    /// Runs whether SvOnInteract returns or throws, so the swap lasts for this one call; any
    /// exception is passed on unchanged.
    /// </summary>
    static Exception Finalizer(Exception __exception, InteractableSpawnItem __instance, NetworkIdentity __state)
    {
        if (__state != null) __instance.networkPrefab = __state;
        return __exception;
    }
}
