using System.Runtime.CompilerServices;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class W05RoundHook
    {
        private static bool hooked;

        public static void Ensure()
        {
            // However many wands call this, ClearRound is subscribed only once.
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += W05.ClearRound;
            RoundEvents.Ended += W05.ClearRound;
        }
    }
}
