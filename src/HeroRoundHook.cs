/*
 * Hooks HeroKit.ClearRound to round start and end once; later calls do nothing.
 */
namespace JujutsuWand
{
    internal static class HeroRoundHook
    {
        private static bool hooked;

        public static void Ensure()
        {
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += HeroKit.ClearRound;
            RoundEvents.Ended += HeroKit.ClearRound;
        }
    }
}
