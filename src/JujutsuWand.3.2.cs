using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    /// <summary>
    /// The shield kill patch reads this flag to tell a kill-all apart from a single kill, so it
    /// must be set before the game's own method runs.
    /// </summary>
    [HarmonyPatch(typeof(GameManager), "KillAllPlayers")]
    internal static class PlayerShieldKillAllPatch
    {
        private static void Prefix() => PlayerShieldKillPatch.KillingEveryone = true;

        /// <summary>
        /// A finalizer runs even when the game's method throws, so the flag is always cleared; the
        /// exception is returned unchanged so it still propagates.
        /// </summary>
        private static Exception Finalizer(Exception __exception)
        {
            PlayerShieldKillPatch.KillingEveryone = false;
            return __exception;
        }
    }

    /// <summary>
    /// How many slots each player's hand inventory has — the hand-slot cap every loop uses.
    /// The game ships with 3. This number is the one used by every spot that wants the new capacity,
    /// so the HUD, the keys and the inventory all agree.
    /// </summary>
    internal static class InventorySize
    {
        /// <summary>
        /// The slot count the game's code is written for; the transpiler looks for this value and
        /// the extra key loop starts from it.
        /// </summary>
        public const int Vanilla = 3;

        /// <summary>
        /// The configured value is clamped to 3–8: eight is the last slot that has a number key,
        /// and fewer than three would shrink the game's own inventory.
        /// </summary>
        public static int Slots => Mathf.Clamp(Cfg.InventorySlots.Value, 3, 8);
    }

    /// <summary>
    /// Teaches <see cref="YAPYAP.PawnInventory"/> about the extra hand slots.
    ///
    /// The inventory's methods use the slot count 3 as a constant. This is a transpiler for the
    /// methods that use it: it rewrites 3 to <see cref="InventorySize.Slots"/>, and the last slot
    /// index 2 where it is passed on as a slot, and nothing else.
    ///
    /// The methods are looked up by name from <see cref="Expected"/>.
    /// </summary>
    [HarmonyPatch]
    internal static class PawnInventorySizePatch
    {
        // The replacements made in each method. A changed count means the method isn't the code that
        // was confirmed, so its 3s are left alone rather than guessed at.
        private static readonly Dictionary<string, int[]> Expected = new Dictionary<string, int[]>
        {
            { "OnStartServer",                          new[] { 1, 0 } },
            { "OnStartClient",                          new[] { 1, 0 } },
            { "ServerSerializeToKvp",                   new[] { 2, 1 } },
            { "ServerTryRestoreFromKvp",                new[] { 2, 1 } },
            { "IsFull",                                 new[] { 1, 0 } },
            { "ServerTryAddItem",                       new[] { 1, 0 } },
            { "ServerAddItemToSlot",                    new[] { 1, 0 } },
            { "ServerRemoveFromSlot",                   new[] { 1, 0 } },
            { "SelectSlotWithMainHand",                 new[] { 1, 0 } },
            { "UserCode_CmdMoveItemInInventory__UInt32__Int32", new[] { 2, 0 } },
            { "UserCode_CmdSwapSlotWithRightHand__Int32", new[] { 1, 0 } },
            { "UserCode_CmdCycleSlot__Boolean",         new[] { 1, 1 } },
        };

        /// <summary>
        /// At the game's own size there is nothing to rewrite, so the patch is skipped entirely.
        /// </summary>
        private static bool Prepare() => InventorySize.Slots != InventorySize.Vanilla;

        private static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (var name in Expected.Keys)
            {
                var m = AccessTools.Method(typeof(PawnInventory), name);
                // A missing method is logged and skipped, so the other methods are still patched.
                if (m != null) yield return m;
                else Plugin.Log.LogWarning("Inventory size: method not found: " + name);
            }
        }

        private static IEnumerable<CodeInstruction> Transpiler(
            IEnumerable<CodeInstruction> instructions, MethodBase __originalMethod)
        {
            // The original list is kept so a method whose counts don't match can be returned
            // exactly as it was.
            var untouched = instructions.ToList();
            var codes = untouched
                .Select(i => new CodeInstruction(i)) // copies, so a fallback is the unmodified method
                .ToList();

            int slots = InventorySize.Slots;
            // Vanilla is 3: rewrite the ints 3, and the last hand slot written as 2.
            int rewrote3 = 0, rewroteHandCap = 0;

            for (int i = 0; i < codes.Count; i++)
            {
                CodeInstruction c = codes[i];

                // Only the short form ldc.i4.3 is matched; a 3 loaded any other way is not seen,
                // and the count check will then reject the method.
                if (c.opcode == OpCodes.Ldc_I4_3)
                {
                    // Every 3 in the listed methods is the slot count.
                    c.opcode = OpCodes.Ldc_I4;
                    // For example, with 6 slots, ldc.i4.3 becomes ldc.i4 6.
                    c.operand = slots;
                    rewrote3++;
                }
                else if (c.opcode == OpCodes.Ldc_I4_2
                         && i + 1 < codes.Count && IsLastSlotUse(codes[i + 1]))
                {
                    // The last hand slot written as the constant 2. Only when it is used as the
                    // last slot, so the number 2 anywhere else is never touched.
                    c.opcode = OpCodes.Ldc_I4;
                    // With 6 slots, the last index becomes 5.
                    c.operand = slots - 1;
                    rewroteHandCap++;
                }
            }

            string name = __originalMethod.Name;
            // A method is patched only when both counts match its entry exactly; any mismatch
            // leaves the whole method unchanged, never partly rewritten.
            if (!Expected.TryGetValue(name, out int[] expect)
                || rewrote3 != expect[0] || rewroteHandCap != expect[1])
            {
                Plugin.Log.LogWarning(string.Format(
                    "Inventory size: {0} looks different than expected ({1}/{2}); leaving it unchanged.",
                    name, rewrote3, rewroteHandCap));
                return untouched;
            }

            return codes;
        }

        private static bool IsLastSlotUse(CodeInstruction next)
        {
            // Only direct calls qualify; a 2 stored into a local or a field first is never
            // rewritten.
            if (next.opcode != OpCodes.Call && next.opcode != OpCodes.Callvirt) return false;
            var m = next.operand as MethodInfo;
            if (m == null) return false;
            // The upper bound of a Mathf.Clamp on the slot, or the server's setter for the main hand slot.
            return (m.DeclaringType == typeof(Mathf) && m.Name == "Clamp")
                || m.Name == "set_NetworkCurrentMainHandSlot";
        }
    }

    /// <summary>
    /// Builds the extra slot panels under the inventory HUD.
    ///
    /// <see cref="UIInventory"/> holds its slots in a serialized
    /// array, and its own numbers are typed into the slot prefabs rather than produced in code.
    /// So the extra panels are copies of the visible ones, added just before the game first uses
    /// the list, and given their own numbers.
    ///
    /// How they're laid down follows how the panel is laid out: when a layout group positions the
    /// originals they're added as copies and the group takes the strip from there, otherwise they
    /// continue the existing positions by the same spacing. The backdrop that frames the panels is
    /// stretched to cover them, with copies next to its ends.
    /// </summary>
    [HarmonyPatch(typeof(UIInventory), "InitializeSlots")]
    internal static class UIInventorySlotsPatch
    {
        private static void Prefix(UIInventory __instance)
        {
            // An exception here is logged and swallowed, so the game's own slots still initialize.
            try { InventoryHud.Extend(__instance); }
            catch (Exception e) { Plugin.Log.LogError("Couldn't add inventory HUD slots: " + e); }
        }
    }

    /// <summary>
    /// Gives the player's input provider keys for the hand slots past the third.
    /// </summary>
    [HarmonyPatch(typeof(PlayerInputProvider), "Start")]
    internal static class ExtraSlotKeysPatch
    {
        private static void Postfix(PlayerInputProvider __instance)
        {
            // The component is added only when the config asks for more slots, and only once per
            // provider.
            if (InventorySize.Slots <= InventorySize.Vanilla) return;
            if (__instance.GetComponent<ExtraSlotKeys>() == null)
                __instance.gameObject.AddComponent<ExtraSlotKeys>();
        }
    }

    /// <summary>
    /// Follows the real slot action, and leaves every other key alone.
    ///
    /// No second action is created: while anything disables the game's slot 1 action, the keys 4–8
    /// do nothing either. Pressing the key replays what the game's own slot input does — set the
    /// input, raise <c>OnSlot</c>.
    /// </summary>
    internal class ExtraSlotKeys : MonoBehaviour
    {
        private PlayerInputProvider provider;
        private InputAction slot1; // read for its enabled state, which is cheap every frame

        private void Awake() => provider = GetComponent<PlayerInputProvider>();

        private void Update()
        {
            // While the game has the provider disabled, the extra keys stay quiet as well.
            if (provider == null || !provider.enabled) return;
            Keyboard kb = Keyboard.current;
            if (kb == null) return;

            // The action is looked up lazily because InputManager may not exist yet on the first
            // frames.
            if (slot1 == null && InputManager.Instance != null)
            {
                slot1 = InputManager.Instance.GetActionByInputTarget(InputTarget.UpdateSlot1);
                LogBindingsOnce();
            }

            // The extra keys work only while the game's own slot keys do.
            if (slot1 == null || !slot1.enabled) return;

            // Slots are zero-based: slot 3 is the fourth slot and key 4.
            for (int slot = InventorySize.Vanilla; slot < InventorySize.Slots; slot++)
            {
                KeyControl key = KeyFor(kb, slot);
                if (key == null || !key.wasPressedThisFrame) continue;

                // The same fields and event the game sets for its own slot keys; leaving any of
                // them out could make the press be missed or handled only partly.
                provider._slotInput = slot;
                provider._hasNewSlotInput = true;
                provider.RaiseOnSlot(slot);
            }
        }

        private static KeyControl KeyFor(Keyboard kb, int slot)
        {
            switch (slot)
            {
                case 3: return kb.digit4Key;
                case 4: return kb.digit5Key;
                case 5: return kb.digit6Key;
                case 6: return kb.digit7Key;
                case 7: return kb.digit8Key;
                // There are no keys past 8, which is why the slot count is capped at 8.
                default: return null;
            }
        }

        // Logs once the slot 1 binding and any other action bound to keys 4 and 5.
        private static bool loggedBindings;

        private void LogBindingsOnce()
        {
            if (loggedBindings || slot1 == null) return;
            loggedBindings = true;
            try
            {
                var clashes = new List<string>();
                // This walks every action in the asset, not only the slot map, so any clash on
                // keys 4 or 5 shows up in the log.
                foreach (var action in slot1.actionMap.asset)
                    foreach (var b in action.bindings)
                    {
                        // effectivePath takes overrides into account; null is treated as an empty
                        // path.
                        string path = b.effectivePath ?? "";
                        if (path.EndsWith("/4") || path.EndsWith("/5"))
                            clashes.Add(action.name + " (" + path + ")");
                    }
                Plugin.Log.LogInfo("Slot 1 key: " + string.Join(", ", slot1.bindings.Select(b => b.effectivePath))
                    + (clashes.Count > 0 ? ". Other actions on keys 4/5: " + string.Join(", ", clashes) : ". Keys 4/5 are free."));
            }
            catch (Exception e) { Plugin.Log.LogWarning("Couldn't read key bindings: " + e.Message); }
        }
    }

    internal static class InventoryHud
    {
        /// <summary>
        /// Adds copies of the last slot panel until the HUD has one per hand slot.
        /// </summary>
        public static void Extend(UIInventory ui)
        {
            var slots = ui.inventorySlots;
            int want = InventorySize.Slots;
            // Nothing is added when the HUD already has enough panels or has none to copy from.
            if (slots == null || slots.Length == 0 || slots.Length >= want) return;

            int had = slots.Length;
            int extra = want - had;

            var first = (RectTransform)slots[0].transform;
            var last = (RectTransform)slots[had - 1].transform;
            var row = last.parent;

            // The average spacing between the first and last panels; for example, panels at x = 0
            // and x = 200 with had = 3 give a step of 100.
            Vector2 step = had >= 2
                ? (last.anchoredPosition - first.anchoredPosition) / (had - 1)
                : new Vector2(last.rect.width * 1.2f, 0f); // a single slot leaves no spacing to measure

            // When a layout group positions the panels, the copies get added as copies and the
            // group spaces them; otherwise they're placed where they'd be after the rest of the row.
            bool laidOut = LaidOut(row);

            var list = new List<UIInventorySlot>(slots);
            for (int n = had; n < want; n++)
            {
                int k = n - had + 1;
                // Each copy is parented to the row and copies the last panel, so it matches the
                // last panel's look and components.
                var copy = Object.Instantiate(last.gameObject, row);
                copy.name = "UIInventorySlot (" + n + ")";
                copy.SetActive(true);

                var rt = (RectTransform)copy.transform;
                // Under a layout group, a position set here would be overridden, so only the
                // sibling order is set.
                if (!laidOut) rt.anchoredPosition = last.anchoredPosition + step * k;
                // The sibling order keeps the copies right after the last original, in slot order.
                rt.SetSiblingIndex(last.GetSiblingIndex() + k);

                Relabel(copy.transform, last, n + 1);

                list.Add(copy.GetComponent<UIInventorySlot>());
            }
            // The array is replaced before InitializeSlots runs, so the game sets up the copies
            // along with the originals.
            ui.inventorySlots = list.ToArray();

            // This starts as the panel step in world space; ExtendFrames replaces it with the
            // frames' step when it finds them.
            Vector3 rowStep = row.TransformVector(step);
            string frames;
            try { frames = ExtendFrames(ui.transform, had, extra, ref rowStep); }
            catch (Exception e) { frames = "; the frames couldn't be added (" + e.Message + ")"; }

            // The row grew to the right; the panel holding it is moved left by the width it gained.
            string moved = "";
            var panel = PanelOf(last, ui.transform);
            if (panel != null && panel.parent != null)
            {
                // For example, 3 extra slots at a step of 100 move the panel left by 300 in its
                // parent's units.
                float widthen = panel.parent.InverseTransformVector(rowStep * extra).x;
                panel.anchoredPosition -= new Vector2(widthen, 0f);
                moved = string.Format("; panel '{0}' moved left by {1:0.#}", panel.name, widthen);
            }

            Plugin.Log.LogInfo(string.Format(
                "Inventory HUD: {0} -> {1} slots, {2:0.#} apart{3}{4}{5}.",
                had, want, step.x, laidOut ? " (placed by the game's layout)" : "", frames, moved));
        }

        /// <summary>
        /// The copies are straight copies of the last slot, key number and all. Each gets its own
        /// number, but only when the original's label is a number.
        /// </summary>
        private static void Relabel(Transform copy, Transform source, int number)
        {
            var copyKey = copy.Find("Key")?.GetComponent<TMP_Text>();
            var srcKey = source.Find("Key")?.GetComponent<TMP_Text>();
            if (copyKey == null || srcKey == null) return;

            // Any label that isn't a plain number is left as copied.
            if (int.TryParse((srcKey.text ?? "").Trim(), out _))
                copyKey.text = number.ToString();
        }

        /// <summary>
        /// Adds a frame per new slot in the frame container, continuing the frames' spacing, and
        /// stretches the backdrop behind them to cover them.
        /// </summary>
        private static string ExtendFrames(Transform root, int had, int extra, ref Vector3 rowStep)
        {
            var rt = FindDeep(root, "InventoryContainer") as RectTransform;
            if (rt == null) return "; no slot frames found";

            // The frames are the container's active children that draw something.
            var boxes = new List<RectTransform>();
            foreach (Transform ch in rt)
                if (ch.gameObject.activeSelf && ch.GetComponent<Graphic>() != null && ch is RectTransform r)
                    boxes.Add(r);
            // With fewer than two frames there is no spacing to measure, and a count that differs
            // from the panels means the frames don't pair up with them.
            if (boxes.Count != had || had < 2)
                return string.Format("; {0} slot frames where {1} were expected, so the frames were left alone",
                    boxes.Count, had);

            // The frames are sorted by x because their sibling order may not follow their position
            // on screen.
            boxes.Sort((a, b) => a.anchoredPosition.x.CompareTo(b.anchoredPosition.x));
            var last = boxes[had - 1];
            Vector2 step = (last.anchoredPosition - boxes[0].anchoredPosition) / (had - 1);
            bool laidOut = LaidOut(rt);

            for (int k = 1; k <= extra; k++)
            {
                var copy = Object.Instantiate(last.gameObject, rt);
                copy.name = last.name + " (" + (had + k) + ")";
                var c = (RectTransform)copy.transform;
                if (!laidOut) c.anchoredPosition = last.anchoredPosition + step * k;
                c.SetSiblingIndex(last.GetSiblingIndex() + k);
            }

            // The frames' own step is handed back through ref, so the panel shift and the backdrop
            // use the frames' spacing.
            rowStep = rt.TransformVector(step);
            return string.Format("; {0} frame(s) added{1}", extra, laidOut ? " (placed by the game's layout)" : "")
                 + Backdrop(root, boxes, rowStep, extra);
        }

        private static string Backdrop(Transform root, List<RectTransform> frames, Vector3 stepWorld, int extra)
        {
            var backdrop = FindDeep(root, "InventoryFrame") as RectTransform;
            if (backdrop == null || backdrop.GetComponent<Graphic>() == null || backdrop.parent == null)
                return "; no backdrop found";

            int total = frames.Count;
            // Despite the names, this takes the midpoint between the centres of the last two
            // frames, and the cut is placed there.
            Vector3 last = Center(frames[total - 2]), penult = Center(frames[total - 1]);
            Vector3 mid = (last + penult) * 0.5f;
            float centre = backdrop.InverseTransformPoint(mid).x;
            // One whole row step in the backdrop's local units; each copy covers one step past
            // that cut.
            float halfSpan = backdrop.InverseTransformVector(stepWorld).x;

            // Stretch by whole row steps. When the row steps a different way along the backdrop —
            // vertically, or against its x direction — there's no shift that keeps the copies in line.
            float across = backdrop.parent.InverseTransformVector(stepWorld).x;
            // A step smaller than one unit, or a row that doesn't run left to right in the parent,
            // would leave the copies out of line.
            if (halfSpan < 1f || across < 0.01f)
                return "; backdrop left alone (the row doesn't run left to right)";

            // Copies shifted along the row, each cut so it only draws past the part already covered;
            // the last one keeps its right end.
            for (int k = 1; k <= extra; k++)
            {
                var copy = Object.Instantiate(backdrop.gameObject, backdrop.parent);
                copy.name = backdrop.name + " (" + k + ")";
                var c = (RectTransform)copy.transform;
                // Each copy is shifted k row steps to the right in the parent's space.
                c.anchoredPosition = backdrop.anchoredPosition + new Vector2(across * k, 0f);
                c.SetSiblingIndex(backdrop.GetSiblingIndex() + k);
                // Every copy draws only past the midpoint of the slot before it; the last copy
                // keeps its right end so the stretched strip ends with the frame's own edge.
                copy.AddComponent<HudClip>().Set(centre - halfSpan, k == extra ? float.PositiveInfinity : centre);
            }
            // The original keeps its left end and is cut at the midpoint, so it doesn't overlap
            // its first copy.
            backdrop.gameObject.AddComponent<HudClip>().Set(float.NegativeInfinity, centre);

            return string.Format("; backdrop stretched by {0} x {1:0.#} (cut at {2:0.#})",
                extra, halfSpan, centre);
        }

        private static Vector3 Center(RectTransform rt) => rt.TransformPoint(rt.rect.center);

        private static bool LaidOut(Transform t)
        {
            var lg = t != null ? t.GetComponent<LayoutGroup>() : null;
            return lg != null && lg.enabled;
        }

        // The ancestor of t that sits directly under root: the panel that holds the whole row.
        private static RectTransform PanelOf(Transform t, Transform root)
        {
            while (t != null && t.parent != root) t = t.parent;
            return t as RectTransform;
        }

        private static Transform FindDeep(Transform root, string name)
        {
            var q = new Queue<Transform>();
            q.Enqueue(root);
            while (q.Count > 0)
            {
                var t = q.Dequeue();
                if (t.name == name) return t;
                foreach (Transform ch in t) q.Enqueue(ch);
            }
            return null;
        }
    }

    /// <summary>
    /// Cuts a graphic's mesh to a horizontal range in its local space, so the stretched backdrop's
    /// pieces don't draw over each other.
    /// </summary>
    internal class HudClip : BaseMeshEffect
    {
        private float xMin = float.NegativeInfinity;
        private float xMax = float.PositiveInfinity;

        /// <summary>
        /// These lists are static and reused to avoid allocation on each rebuild; mesh rebuilds run
        /// on the main thread, so they are not used in parallel.
        /// </summary>
        private static readonly List<UIVertex> Stream = new List<UIVertex>();
        private static readonly List<UIVertex> Output = new List<UIVertex>();
        private static readonly List<UIVertex> PolyA = new List<UIVertex>(8);
        private static readonly List<UIVertex> PolyB = new List<UIVertex>(8);

        public void Set(float min, float max)
        {
            xMin = min;
            xMax = max;
            if (graphic != null) graphic.SetVerticesDirty();
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive() || vh == null) return;

            Stream.Clear();
            vh.GetUIVertexStream(Stream);
            Output.Clear();

            // The stream is a flat triangle list, so any trailing vertices that don't make up a
            // full triangle are dropped.
            for (int t = 0; t + 2 < Stream.Count; t += 3)
            {
                PolyA.Clear();
                PolyA.Add(Stream[t]); PolyA.Add(Stream[t + 1]); PolyA.Add(Stream[t + 2]);
                Clip(PolyA, PolyB, xMin, true);
                // The polygon is clipped against the left edge and then the right, so PolyA holds
                // the result after both.
                Clip(PolyB, PolyA, xMax, false);

                // A clipped triangle is a convex polygon; fan it back into triangles.
                for (int i = 1; i + 1 < PolyA.Count; i++)
                {
                    Output.Add(PolyA[0]);
                    Output.Add(PolyA[i]);
                    Output.Add(PolyA[i + 1]);
                }
            }

            vh.Clear();
            vh.AddUIVertexTriangleStream(Output);
        }

        private static void Clip(List<UIVertex> input, List<UIVertex> output, float edge, bool keepRight)
        {
            output.Clear();
            // An infinite edge means that side has no cut, so the polygon passes through
            // unchanged.
            if (float.IsInfinity(edge)) { output.AddRange(input); return; }

            int n = input.Count;
            for (int i = 0; i < n; i++)
            {
                var a = input[i];
                var b = input[(i + 1) % n];
                bool inA = keepRight ? a.position.x >= edge : a.position.x <= edge;
                bool inB = keepRight ? b.position.x >= edge : b.position.x <= edge;

                if (inA) output.Add(a);
                if (inA != inB)
                {
                    // inA != inB means the edge crosses the cut, so the two x values differ and
                    // the division is never by zero.
                    float t = (edge - a.position.x) / (b.position.x - a.position.x);
                    output.Add(Lerp(a, b, t));
                }
            }
        }

        private static UIVertex Lerp(UIVertex a, UIVertex b, float t)
        {
            // Starting from a copy keeps any field not interpolated below from a.
            var v = a;
            v.position = Vector3.LerpUnclamped(a.position, b.position, t);
            v.normal = Vector3.LerpUnclamped(a.normal, b.normal, t);
            v.tangent = Vector4.LerpUnclamped(a.tangent, b.tangent, t);
            v.color = Color32.LerpUnclamped(a.color, b.color, t);
            v.uv0 = Vector4.LerpUnclamped(a.uv0, b.uv0, t);
            v.uv1 = Vector4.LerpUnclamped(a.uv1, b.uv1, t);
            v.uv2 = Vector4.LerpUnclamped(a.uv2, b.uv2, t);
            v.uv3 = Vector4.LerpUnclamped(a.uv3, b.uv3, t);
            return v;
        }
    }
}
