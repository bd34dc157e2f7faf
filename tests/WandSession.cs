namespace JujutsuWand.Tests
{
    /// <summary>A player takes one custom wand as a player would, from the dungeon's loot spot, and uses it.</summary>
    internal static class WandSession
    {
        /// <summary>
        /// Starts the host with the map loot set to this wand (short name, as in the MapLoot.Wands
        /// setting) and certain, picks the wand up by its display name, holds it (key 1), then sends
        /// the lines (phrases and other inputs). Extra settings lines go into the .cfg first.
        /// </summary>
        public static string Use(string shortName, string displayName, string[] lines, params string[] settings)
        {
            var cfg = new System.Collections.Generic.List<string>(settings);
            cfg.AddRange(new[] { "[MapLoot]", "Wands = " + shortName, "Chance = 1" });
            var input = new System.Collections.Generic.List<string> { "/interact " + displayName, "/key 1" };
            input.AddRange(lines);
            return HostProcess.Run(HostProcess.ConfigDir(cfg.ToArray()), input.ToArray());
        }
    }
}
