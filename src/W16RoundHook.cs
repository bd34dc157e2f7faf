namespace JujutsuWand
{
    internal static class W16RoundHook
    {
        private static bool hooked;

        public static void Ensure()
        {
            // Subscribes only once, so repeated setups add no duplicate handlers.
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += W16.ClearRound;
            RoundEvents.Ended += W16.ClearRound;
        }
    }
}
