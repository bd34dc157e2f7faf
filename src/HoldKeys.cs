namespace JujutsuWand
{
    /// <summary>Unique keys for NpcHold.Add/Release: the prefix, '#', and a running number.</summary>
    internal static class HoldKeys
    {
        private static int next;

        public static string New(string prefix) => prefix + "#" + ++next;
    }
}
