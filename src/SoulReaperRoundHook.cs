/*
 * Hooks SoulReaperShared.ClearRound to round start and end once; the hooked flag stops repeated
 * Ensure calls from adding duplicate handlers.
 */
using System.Runtime.CompilerServices;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class SoulReaperRoundHook
    {
        private static bool hooked;

        public static void Ensure()
        {
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += SoulReaperShared.ClearRound;
            RoundEvents.Ended += SoulReaperShared.ClearRound;
        }
    }
}
