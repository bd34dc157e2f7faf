using HarmonyLib;
using YAPYAP;

namespace JujutsuWand;

[HarmonyPatch(typeof(GameManager), nameof(GameManager.KillAllPlayers))]
internal static class PlayerShieldKillAllPatch
{
    /// <summary>
    /// Set before the kill runs so the shield patch lets every player die; the finalizer clears it.
    /// </summary>
    private static void Prefix() => PlayerShieldKillPatch.KillingEveryone = true;

    // A failure mid-kill must not leave the flag set and make every later shield be
    // ignored. Clear it on every path out of the method.
    private static System.Exception Finalizer(System.Exception __exception)
    {
        PlayerShieldKillPatch.KillingEveryone = false;
        return __exception;
    }
}
