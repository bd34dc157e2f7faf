using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand;

// ============================================================================
// Inventory HUD: add the extra boxes at the right end of the slot bar.
// ============================================================================

/// <summary>
/// Sizes the HUD's slot list before the game builds its slots.
/// </summary>
[HarmonyPatch(typeof(UIInventory), nameof(UIInventory.InitializeSlots))]
internal static class UIInventorySlotsPatch
{
    private static void Prefix(UIInventory __instance)
    {
        // The prefix returns nothing, so after a failure the game still builds its slots from the
        // array as it stands.
        try { InventoryHud.EnsureSize(__instance); }
        catch (System.Exception e) { Plugin.Log.LogError($"Couldn't add inventory HUD slots: {e}"); }
    }
}

/// <summary>
/// When the inventory changes, rebuild the HUD slots if their count no longer matches.
/// </summary>
[HarmonyPatch(typeof(UIInventory), nameof(UIInventory.OnInventoryUpdated))]
internal static class UIInventoryResizePatch
{
    private static void Prefix(UIInventory __instance)
    {
        try
        {
            // Before the inventory or the slot array exists there is nothing to compare.
            if (__instance._playerInventory == null || __instance.inventorySlots == null) return;
            // Only a change in size rebuilds, so ordinary item updates keep the existing boxes.
            if (__instance.inventorySlots.Length == InventoryHud.Want(__instance)) return;
            // This runs the prefix above, which resizes the slot array before the game rebuilds.
            __instance.InitializeSlots();
        }
        catch (System.Exception e) { Plugin.Log.LogError($"Couldn't resize the inventory HUD: {e}"); }
    }
}

// ============================================================================
// Key input.
//
// The game only binds keys for the first three slots. The number keys 4..0 are
// read directly and fed into the player's input provider as slot presses.
// ============================================================================

[HarmonyPatch(typeof(PlayerInputProvider), nameof(PlayerInputProvider.Start))]
internal static class ExtraSlotKeysPatch
{
    private static void Postfix(PlayerInputProvider __instance)
    {
        // Adds at most one key reader per object.
        if (__instance.GetComponent<ExtraSlotKeys>() == null)
            __instance.gameObject.AddComponent<ExtraSlotKeys>();
    }
}

internal class ExtraSlotKeys : MonoBehaviour
{
    private PlayerInputProvider provider;

    // Looked up once, so reading the keys isn't a lookup every frame.
    private InputAction          slot1;

    private static bool loggedBindings;

    private void Awake() => provider = GetComponent<PlayerInputProvider>();

    private void Update()
    {
        if (provider == null || !provider.enabled) return;

        var kb = Keyboard.current;
        if (kb == null) return;

        // The lookup is retried every frame until InputManager exists.
        if (slot1 == null && InputManager.Instance != null)
        {
            slot1 = InputManager.Instance.GetActionByInputTarget(InputTarget.Slot1);
            LogBindingsOnce();
        }

        // While the game's own slot action is off, the extra keys are off too.
        if (slot1 == null || !slot1.enabled) return;

        // Only as many keys as there are slots.
        for (int slot = Mathf.Max(InventorySize.Slots, InventorySize.Local), i = InventorySize.Vanilla; i < slot; i++)
        {
            // Slots past 9 have no key, so KeyFor returns null and they are skipped.
            var key = KeyFor(kb, i);
            if (key == null || !key.wasPressedThisFrame) continue;

            // Stores the slot as pending input and raises the slot event, as a press of slot i.
            provider._slotInput    = i;
            provider._hasNewSlotInput = true;
            provider.RaiseOnSlot(i);
        }
    }

    // Number keys 4..0 for slots 3..9.
    private static KeyControl KeyFor(Keyboard kb, int slot) => slot switch
    {
        3 => kb.digit4Key,
        4 => kb.digit5Key,
        5 => kb.digit6Key,
        6 => kb.digit7Key,
        7 => kb.digit8Key,
        8 => kb.digit9Key,
        9 => kb.digit0Key,
        _ => null
    };

    // Logged once: the slot 1 binding, and any other action bound to keys 4 or 5.
    private void LogBindingsOnce()
    {
        // The flag is static, so this logs once per run, not once per player.
        if (loggedBindings || slot1 == null) return;
        loggedBindings = true;

        try
        {
            var taken = new List<string>();
            foreach (var action in slot1.actionMap.asset)
            foreach (var binding in action.bindings)
            {
                // A null path is treated as empty.
                string p = binding.effectivePath ?? "";
                if (!p.EndsWith("/4") && !p.EndsWith("/5")) continue;
                taken.Add($"{action.name} ({p})");
            }

            Plugin.Log.LogInfo("Slot 1 key: " + string.Join(", ", slot1.bindings.Select(b => b.effectivePath)) +
                (taken.Count > 0
                    ? ". Other actions on keys 4/5: " + string.Join(", ", taken)
                    : ". Keys 4/5 are free."));
        }
        catch (System.Exception e) { Plugin.Log.LogWarning($"Couldn't read key bindings: {e.Message}"); }
    }
}

// ============================================================================
// The HUD bar
//
// The boxes on screen are still the three the layout was built with, so extra
// boxes are copied onto the end of the bar, the slot frames and backdrop are
// extended to match, and the panel is moved over (and shrunk if needed) so the
// whole bar stays on screen.
// ============================================================================

internal static class InventoryHud
{
    /// <summary>
    /// Keyed by window, so Undo restores each HUD from its own record.
    /// </summary>
    private static readonly Dictionary<UIInventory, Added> State = new Dictionary<UIInventory, Added>();

    // What was added to one window, so it can be taken off again.
    private class Added
    {
        public UIInventorySlot[] Original;
        public Vector2 PanelPos;
        public RectTransform Panel;
        public Vector3 PanelScale = Vector3.one;
        public readonly List<GameObject> Objects = new List<GameObject>();
        public readonly List<Component>  Clips   = new List<Component>();
    }

    /// <summary>
    /// The record Extend is filling; ExtendFrames and Backdrop add their copies to it.
    /// </summary>
    private static Added current;

    /// <summary>
    /// How many boxes this window wants: the size of its player's inventory, or the
    /// configured size when there is none yet.
    /// </summary>
    public static int Want(UIInventory ui)
    {
        var inv = ui != null ? ui._playerInventory : null;
        return inv != null ? InventorySize.For(inv) : InventorySize.Slots;
    }

    public static void EnsureSize(UIInventory ui)
    {
        int want      = Want(ui);
        // Set before the early return, so the key reader knows the HUD size even when nothing
        // changes.
        InventorySize.Local = want;

        if (ui.inventorySlots != null && ui.inventorySlots.Length == want) return;

        // Undo first: copies from an earlier size are removed and the original array restored, so
        // new boxes are always copied from the game's own last box.
        Undo(ui);
        Extend(ui, want);
    }

    /// <summary>
    /// Put the layout back the way the game built it, using what was recorded when
    /// the boxes were added.
    /// </summary>
    private static void Undo(UIInventory ui)
    {
        if (!State.TryGetValue(ui, out var added) || added == null) return;
        State.Remove(ui);

        foreach (var clip in added.Clips)
            if (clip != null) Object.DestroyImmediate(clip);

        foreach (var go in added.Objects)
        {
            if (go == null) continue;
            go.SetActive(false);
            // DestroyImmediate, so the copies are gone before Extend runs straight after in the
            // same frame.
            Object.DestroyImmediate(go);
        }

        if (added.Panel != null)
        {
            added.Panel.localScale       = added.PanelScale;
            added.Panel.anchoredPosition = added.PanelPos;
        }

        if (added.Original != null) ui.inventorySlots = added.Original;
    }

    public static void Extend(UIInventory ui, int want)
    {
        var slots = ui.inventorySlots;
        // With nothing to copy from, or already enough boxes, nothing is recorded.
        if (slots == null || slots.Length == 0 || slots.Length >= want) return;

        current = new Added { Original = slots };
        State[ui] = current;

        int had   = slots.Length;
        int extra = want - had;

        // step is the average spacing, e.g. three boxes at x=0 and x=200 give 100. A single box
        // falls back to 1.2 box widths.
        var    rt   = (RectTransform)slots[0].transform;
        var    last = (RectTransform)slots[had - 1].transform;
        var    bar  = last.parent;
        Vector2 step = had >= 2
            ? (last.anchoredPosition - rt.anchoredPosition) / (had - 1)
            : new Vector2(last.rect.width * 1.2f, 0f);

        // If a layout group places the boxes, the copies are left to it.
        bool laidOut = LaidOut(bar);

        var list = new List<UIInventorySlot>(slots);

        for (int i = had; i < want; i++)
        {
            // Counts copies from 1, so copy k sits k steps past the last original box.
            int  number = i - had + 1;
            var  copy = Object.Instantiate(last.gameObject, bar, false);
            current.Objects.Add(copy);
            copy.name = "UIInventorySlot (" + i + ")";
            copy.SetActive(true);

            var crt = (RectTransform)copy.transform;
            if (!laidOut) crt.anchoredPosition = last.anchoredPosition + step * number;
            // Keeps the copies in order directly after the last box in the hierarchy.
            crt.SetSiblingIndex(last.GetSiblingIndex() + number);

            // The copy carries the template's key label; give it its own number.
            Relabel(copy.transform, last, i + 1);

            list.Add(copy.GetComponent<UIInventorySlot>());
        }

        // From here the game sees and fills the longer array.
        ui.inventorySlots = list.ToArray();

        // The distance between two boxes, in world space.
        Vector3 stepWorld = bar.TransformVector((Vector3)step);

        string frames;
        // ExtendFrames can replace stepWorld with the frames' spacing; the panel shift below then
        // uses that.
        try { frames = ExtendFrames(ui.transform, had, extra, ref stepWorld); }
        catch (System.Exception e) { frames = "; the frames couldn't be added (" + e.Message + ")"; }

        // Added boxes go on the right, so the panel is moved left by the same amount.
        string moved = "";
        var panel = PanelOf(last, ui.transform);
        if (panel != null && panel.parent != null)
        {
            current.Panel      = panel;
            current.PanelPos   = panel.anchoredPosition;
            current.PanelScale = panel.localScale;
            // In the parent's units, e.g. two added boxes 100 apart move the panel 200 left.
            float shift = panel.parent.InverseTransformVector(stepWorld * extra).x;
            panel.anchoredPosition -= new Vector2(shift, 0f);
            moved = $"; panel '{panel.name}' moved left by {shift:0.#}";
        }
        // Runs whether or not the panel moved; with no panel it does nothing.
        moved += FitToScreen(panel, ui.transform);

        Plugin.Log.LogInfo($"Inventory HUD: {had} -> {want} slots, {step.x:0.#} apart" +
                           $"{(laidOut ? " (placed by the game's layout)" : "")}{frames}{moved}.");
    }

    /// <summary>
    /// If the panel now runs past the left edge of the screen (less a 2% margin), shrink it
    /// so it fits, keeping its right edge where it was.
    /// </summary>
    private static string FitToScreen(RectTransform panel, Transform uiRoot)
    {
        if (panel == null) return "";

        var canvas = panel.GetComponentInParent<Canvas>();
        var screen = canvas != null ? canvas.rootCanvas.transform as RectTransform : null;
        if (screen == null) return "";

        var corners   = new Vector3[4];
        var scCorners = new Vector3[4];
        panel.GetWorldCorners(corners);
        screen.GetWorldCorners(scCorners);

        // World corners run bottom-left, top-left, top-right, bottom-right, so [0] gives the left
        // x and [2] the right. A 1000-wide screen gives a margin of 20.
        float margin = (scCorners[2].x - scCorners[0].x) * 0.02f;
        float room   = corners[2].x - (scCorners[0].x + margin);
        float width  = corners[2].x - corners[0].x;
        // A zero-width panel or one that already fits is left as it is.
        if (width <= 0.01f || room >= width) return "";

        // e.g. room 600 for width 800 gives 0.75. The scale never goes below 0.3, however little
        // room there is.
        float scale = Mathf.Clamp(room / width, 0.3f, 1f);
        Vector3 rightEdge = corners[2];
        panel.localScale = Vector3.Scale(panel.localScale, new Vector3(scale, scale, 1f));

        panel.GetWorldCorners(corners);
        // Scaling is about the pivot, so the panel is moved back until its right edge is where it
        // was; z is untouched.
        Vector3 back = rightEdge - corners[2];
        back.z = 0f;
        panel.position += back;
        return $"; shrunk to {scale:0.00} to fit the screen";
    }

    /// <summary>
    /// Gives the copy's "Key" label its own number, but only if the source's label is a number.
    /// </summary>
    private static void Relabel(Transform copy, Transform source, int number)
    {
        var key    = copy.Find("Key")?.GetComponent<TMPro.TMP_Text>();
        var shown  = source.Find("Key")?.GetComponent<TMPro.TMP_Text>();
        if (key == null || shown == null) return;

        // A label that isn't a number stays as copied.
        if (int.TryParse((shown.text ?? "").Trim(), out _)) key.text = number.ToString();
    }

    /// <summary>
    /// Copies the last slot frame once per added box and returns the frame step in world
    /// space through <paramref name="rowStep"/>; then stretches the backdrop behind them.
    /// </summary>
    private static string ExtendFrames(Transform root, int had, int extra, ref Vector3 rowStep)
    {
        var container = FindDeep(root, "InventoryContainer") as RectTransform;
        if (container == null) return "; no slot frames found";

        var frames = new List<RectTransform>();
        foreach (Transform child in container)
        {
            // Only active objects with a Graphic count as frames.
            if (!child.gameObject.activeSelf || child.GetComponent<Graphic>() == null) continue;
            if (child is RectTransform frame) frames.Add(frame);
        }

        // The frames are only extended when there is one per original box and at least two to
        // measure spacing from.
        if (frames.Count != had || had < 2)
            return $"; {frames.Count} slot frames where {had} were expected, so the frames were left alone";

        // Sorted by x, so the last entry is the rightmost frame.
        frames.Sort((a, b) => a.anchoredPosition.x.CompareTo(b.anchoredPosition.x));

        var     last    = frames[had - 1];
        Vector2 step    = (last.anchoredPosition - frames[0].anchoredPosition) / (had - 1);
        bool    laidOut = LaidOut(container);

        for (int i = 1; i <= extra; i++)
        {
            var copy = Object.Instantiate(last.gameObject, container, false);
            current.Objects.Add(copy);
            copy.name = last.name + " (" + (had + i) + ")";

            var crt = (RectTransform)copy.transform;
            if (!laidOut) crt.anchoredPosition = last.anchoredPosition + step * i;
            crt.SetSiblingIndex(last.GetSiblingIndex() + i);
        }

        // Handed back to Extend, so the panel moves by the frames' spacing.
        rowStep = container.TransformVector((Vector3)step);
        return $"; {extra} frame(s) added{(laidOut ? " (placed by the game's layout)" : "")}" +
               Backdrop(root, frames, rowStep, extra);
    }

    /// <summary>
    /// Stretches the backdrop: the original is cut between the last two frames, and one copy
    /// per added box shows one step's slice of it, the last copy keeping the right end.
    /// </summary>
    private static string Backdrop(Transform root, List<RectTransform> frames, Vector3 stepWorld, int extra)
    {
        var backdrop = FindDeep(root, "InventoryFrame") as RectTransform;
        if (backdrop == null || backdrop.GetComponent<Graphic>() == null || backdrop.parent == null)
            return "; no backdrop found";

        int     count = frames.Count;
        // The cut is midway between the centres of the last two frames, in world space.
        Vector3 cut   = (Center(frames[count - 2]) + Center(frames[count - 1])) * 0.5f;
        float   cutX  = backdrop.InverseTransformPoint(cut).x;
        // width is one step in the backdrop's own units; shift is the same step in its parent's
        // units, for anchoredPosition.
        float   width = backdrop.InverseTransformVector(stepWorld).x;
        float   shift = backdrop.parent.InverseTransformVector(stepWorld).x;
        if (width < 1f || shift < 0.01f) return "; backdrop left alone (the row doesn't run left to right)";

        for (int i = 1; i <= extra; i++)
        {
            var copy = Object.Instantiate(backdrop.gameObject, backdrop.parent, false);
            current.Objects.Add(copy);
            copy.name = backdrop.name + " (" + i + ")";

            var crt = (RectTransform)copy.transform;
            // Copy i sits i steps right and draws only the one-step slice left of the cut, so that
            // slice lands i steps past the original cut and repeats the piece between the last two
            // frames.
            crt.anchoredPosition = backdrop.anchoredPosition + new Vector2(shift * i, 0f);
            crt.SetSiblingIndex(backdrop.GetSiblingIndex() + i);
            // The last copy also keeps everything right of the cut, so the backdrop's right end
            // follows the new last box.
            copy.AddComponent<HudClip>().Set(cutX - width, i == extra ? float.PositiveInfinity : cutX);
        }

        var clip = backdrop.gameObject.AddComponent<HudClip>();
        // The original keeps only what lies left of the cut.
        clip.Set(float.NegativeInfinity, cutX);
        // Only the original's clip is recorded; the copies carry theirs and are destroyed through
        // Objects.
        current.Clips.Add(clip);

        return $"; backdrop stretched by {extra} x {width:0.#} (cut at {cutX:0.#})";
    }

    private static Vector3 Center(RectTransform rt) => rt.TransformPoint((Vector3)rt.rect.center);

    private static bool LaidOut(Transform t)
    {
        var group = t != null ? t.GetComponent<LayoutGroup>() : null;
        return group != null && group.enabled;
    }

    // The ancestor of t that sits directly under root.
    private static RectTransform PanelOf(Transform t, Transform root)
    {
        while (t != null && t.parent != root) t = t.parent;
        // Null when t isn't under root.
        return t as RectTransform;
    }

    // Breadth-first search for a transform by name.
    private static Transform FindDeep(Transform root, string name)
    {
        // Breadth-first, so the shallowest match wins.
        var queue = new Queue<Transform>();
        queue.Enqueue(root);
        while (queue.Count > 0)
        {
            var t = queue.Dequeue();
            if (t.name == name) return t;
            foreach (Transform child in t) queue.Enqueue(child);
        }
        return null;
    }
}

/// <summary>
/// Cuts a graphic's mesh to a range of local x, so only the part between
/// xMin and xMax is drawn. An infinite edge doesn't cut.
/// </summary>
internal class HudClip : BaseMeshEffect
{
    private float xMin = float.NegativeInfinity;
    private float xMax = float.PositiveInfinity;

    /// <summary>
    /// Scratch lists shared by every instance to avoid allocating on each rebuild; each use clears
    /// them first.
    /// </summary>
    private static readonly List<UIVertex> Stream = new List<UIVertex>();
    private static readonly List<UIVertex> Output = new List<UIVertex>();
    private static readonly List<UIVertex> PolyA  = new List<UIVertex>(8);
    private static readonly List<UIVertex> PolyB  = new List<UIVertex>(8);

    public void Set(float min, float max)
    {
        xMin = min;
        xMax = max;
        // Rebuilds the mesh so the new range takes effect.
        if (graphic != null) graphic.SetVerticesDirty();
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive() || vh == null) return;

        Stream.Clear();
        vh.GetUIVertexStream(Stream);
        Output.Clear();

        // The stream holds triangles as vertex triples.
        for (int i = 0; i + 2 < Stream.Count; i += 3)
        {
            PolyA.Clear();
            PolyA.Add(Stream[i]);
            PolyA.Add(Stream[i + 1]);
            PolyA.Add(Stream[i + 2]);

            // Left edge into PolyB, then right edge back into PolyA; a triangle cut by two
            // vertical lines has at most five vertices.
            Clip(PolyA, PolyB, xMin, true);
            Clip(PolyB, PolyA, xMax, false);

            // Fan the clipped polygon back into triangles.
            for (int j = 1; j + 1 < PolyA.Count; j++)
            {
                Output.Add(PolyA[0]);
                Output.Add(PolyA[j]);
                Output.Add(PolyA[j + 1]);
            }
        }

        // Fewer than three vertices left means the triangle was outside and adds nothing. Output
        // replaces the whole mesh.
        vh.Clear();
        vh.AddUIVertexTriangleStream(Output);
    }

    // Clips a polygon against one vertical edge, keeping the right or the left side.
    private static void Clip(List<UIVertex> input, List<UIVertex> output, float edge, bool keepRight)
    {
        output.Clear();
        // An infinite edge cuts nothing.
        if (float.IsInfinity(edge))
        {
            output.AddRange(input);
            return;
        }

        for (int n = input.Count, i = 0; i < n; i++)
        {
            var from = input[i];
            var to   = input[(i + 1) % n];
            bool fromIn = keepRight ? from.position.x >= edge : from.position.x <= edge;
            bool toIn   = keepRight ? to.position.x   >= edge : to.position.x   <= edge;

            if (fromIn) output.Add(from);
            if (fromIn != toIn)
            {
                // from and to lie on opposite sides here, so their x differ and the division is
                // never by zero.
                float t = (edge - from.position.x) / (to.position.x - from.position.x);
                output.Add(Lerp(from, to, t));
            }
        }
    }

    private static UIVertex Lerp(UIVertex a, UIVertex b, float t)
    {
        // Starts from a, so any field not interpolated below keeps a's value.
        var v = a;
        v.position = Vector3.LerpUnclamped(a.position, b.position, t);
        v.normal   = Vector3.LerpUnclamped(a.normal, b.normal, t);
        v.tangent  = Vector4.LerpUnclamped(a.tangent, b.tangent, t);
        v.color    = Color32.LerpUnclamped(a.color, b.color, t);
        v.uv0      = Vector4.LerpUnclamped(a.uv0, b.uv0, t);
        v.uv1      = Vector4.LerpUnclamped(a.uv1, b.uv1, t);
        v.uv2      = Vector4.LerpUnclamped(a.uv2, b.uv2, t);
        v.uv3      = Vector4.LerpUnclamped(a.uv3, b.uv3, t);
        return v;
    }
}
