using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand;

// ============================================================================
// Inventory size
//
// The game's slot count is a constant (3) baked into PawnInventory's methods.
// This patch rewrites those methods so every slot count and last-slot index
// comes from InventorySize instead, giving the inventory Config.InventorySlots
// slots.
// ============================================================================

public static class InventorySize
{
    /// <summary>
    /// Every size used here stays between Vanilla and Most.
    /// </summary>
    public const int Vanilla = 3;
    public const int Most    = 20;

    /// <summary>
    /// -1 means not read yet. The clamped config value is cached on first use, so later config
    /// changes don't alter it.
    /// </summary>
    private static int slots = -1;
    /// <summary>How many slots the config asks for -- what a fresh inventory gets.</summary>
    public static int Slots => slots < 0 ? slots = Mathf.Clamp(Cfg.InventorySlots.Value, Vanilla, Most) : slots;

    // The larger of the configured size and the number of slots the inventory already
    // holds, so a smaller config can never orphan a stored item.
    public static int For(PawnInventory inv)  => Mathf.Clamp(Mathf.Max(Slots, inv != null && inv.Items != null ? inv.Items.Count : 0), Vanilla, Most);
    /// <summary>
    /// Takes the place of the game's constant 2. With 5 configured slots and an empty inventory
    /// this gives 4.
    /// </summary>
    public static int LastFor(PawnInventory inv) => For(inv) - 1;

    /// <summary>The slot count the local inventory HUD was last sized for.</summary>
    public static int Local;
}

/// <summary>
/// No target here: the methods to patch come from TargetMethods.
/// </summary>
[HarmonyPatch]
internal static class PawnInventorySizePatch
{
    // How many slot-count (3) and last-slot (2) constants each patched method is
    // expected to hold. A method that doesn't match is left unchanged, so a game
    // update can't get half-patched into a broken state.
    private static readonly Dictionary<string, int[]> Expected = new Dictionary<string, int[]>
    {
        { "OnStartServer",                                new[] { 1, 0 } },
        { "OnStartClient",                                new[] { 1, 0 } },
        { "ServerSerializeToKvp",                         new[] { 2, 1 } },
        { "ServerTryRestoreFromKvp",                      new[] { 2, 1 } },
        { "IsFull",                                       new[] { 1, 0 } },
        { "ServerTryAddItem",                             new[] { 1, 0 } },
        { "ServerAddItemToSlot",                          new[] { 1, 0 } },
        { "ServerRemoveFromSlot",                         new[] { 1, 0 } },
        { "SelectSlotWithMainHand",                       new[] { 1, 0 } },
        { "UserCode_CmdMoveItemInInventory__UInt32__Int32", new[] { 2, 0 } },
        { "UserCode_CmdSwapSlotWithRightHand__Int32",     new[] { 1, 0 } },
        { "UserCode_CmdCycleSlot__Boolean",               new[] { 1, 1 } },
    };

    private static bool Prepare() => true;

    private static IEnumerable<System.Reflection.MethodBase> TargetMethods()
    {
        foreach (var name in Expected.Keys)
        {
            // A method that isn't found is only logged; the others are still patched.
            var method = AccessTools.Method(typeof(PawnInventory), name);
            if (method != null) yield return method;
            else Plugin.Log.LogWarning($"Inventory size: method not found: {name}");
        }
    }

    private static IEnumerable<CodeInstruction> Transpiler(
        IEnumerable<CodeInstruction> instructions, System.Reflection.MethodBase __originalMethod)
    {
        // Kept as given, so it can be returned if the counts don't match.
        var list = instructions.ToList();

        // Work with copies, so the original instructions can be handed back unchanged.
        var code   = list.Select(i => new CodeInstruction(i)).ToList();
        var result = new List<CodeInstruction>(code.Count + 16);

        var forSize    = AccessTools.Method(typeof(InventorySize), nameof(InventorySize.For));
        var forLast    = AccessTools.Method(typeof(InventorySize), nameof(InventorySize.LastFor));
        var countSizes = 0;
        var countLasts = 0;

        for (var i = 0; i < code.Count; i++)
        {
            var ins = code[i];

            System.Reflection.MethodInfo replacement = null;

            // "3": anywhere a slot COUNT appears.
            if (ins.opcode == OpCodes.Ldc_I4_3)
            {
                // Every 3 in the method is replaced and counted, whatever it means; the expected
                // counts in Expected are the check on that.
                replacement = forSize;
                countSizes++;
            }
            // "2": the last slot, but only where the next instruction shows it is used
            // as one (a clamp or the main-hand slot setter).
            else if (ins.opcode == OpCodes.Ldc_I4_2 && i + 1 < code.Count && IsLastSlotUse(code[i + 1]))
            {
                replacement = forLast;
                countLasts++;
            }

            if (replacement == null)
            {
                result.Add(ins);
                continue;
            }

            // The constant is replaced by loading the inventory and calling the size method;
            // the first new instruction takes over the constant's labels and blocks.
            var extra = new CodeInstruction(OpCodes.Ldarg_0) { labels = ins.labels, blocks = ins.blocks };
            result.Add(extra);
            // Ldarg_0 loads the PawnInventory, so each target must be one of its instance methods.
            // The call takes that and pushes an int, leaving the stack as the constant left it.
            result.Add(new CodeInstruction(OpCodes.Call, replacement));
        }

        // If the game's code no longer looks like what was checked, change nothing.
        var name = __originalMethod.Name;
        // want[0] is the expected number of 3s and want[1] the expected number of qualifying 2s.
        // Any other count returns the untouched list.
        if (!Expected.TryGetValue(name, out var want) || countSizes != want[0] || countLasts != want[1])
        {
            Plugin.Log.LogWarning($"Inventory size: {name} looks different than expected " +
                                  $"({countSizes}/{countLasts}); leaving it unchanged.");
            return list;
        }
        return result;
    }

    // True if this "2" feeds a Mathf.Clamp or the main-hand slot setter, i.e. it is the last slot.
    private static bool IsLastSlotUse(CodeInstruction next)
    {
        // Only a call directly after the 2 counts; a 2 that is stored or compared first is left
        // alone.
        if (next.opcode != OpCodes.Call && next.opcode != OpCodes.Callvirt) return false;
        if (!(next.operand is System.Reflection.MethodInfo m)) return false;
        var name   = m.Name;
        var onType = m.DeclaringType == typeof(Mathf);
        // Clamp must be declared on Mathf (any overload); the setter is matched by name alone.
        return (name == "Clamp" && onType) || name == "set_NetworkCurrentMainHandSlot";
    }
}
