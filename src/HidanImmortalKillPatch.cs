/*
 * Holds one static boolean flag, InGrab, shared across the whole process.
 */
namespace JujutsuWand {
    internal static class HidanImmortalKillPatch {
        internal static bool InGrab;
    }
}
