using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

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
            var cfg = new List<string>(settings);
            cfg.AddRange(new[] { "[MapLoot]", "Wands = " + shortName, "Chance = 1" });
            var input = new List<string> { "/interact " + displayName, "/key 1" };
            input.AddRange(lines);
            return HostProcess.Run(HostProcess.ConfigDir(cfg.ToArray()), input.ToArray());
        }

        /// <summary>The same as <see cref="Cast(string, string, string[], string[])"/> with no settings.</summary>
        public static string Cast(string shortName, string displayName, params string[] steps) =>
            Cast(shortName, displayName, new string[0], steps);

        /// <summary>
        /// Takes and holds the wand, then sends each step, "INPUT[;more input]|Spell name|line seen|...",
        /// with 3 s after it. In what the host printed from a step's input up to the next step's, the
        /// spell named must be cast by the player (or, when the next part is "refused", refused) and each
        /// line given must show. A step with no '|' is only sent. Returns the whole output.
        /// </summary>
        public static string Cast(string shortName, string displayName, string[] settings, params string[] steps)
        {
            var input = new List<string>();
            foreach (string s in steps) { input.AddRange(s.Split('|')[0].Split(';')); input.Add("/wait 3"); }
            string output = Use(shortName, displayName, input.ToArray(), settings);
            string[] blocks = output.Replace("\r", "").Split("\n> ");
            int at = System.Array.FindIndex(blocks, b => b.StartsWith("/key 1\n")) + 1;
            Assert.True(at > 0, output);
            foreach (string step in steps)
            {
                string[] p = step.Split('|');
                int lines = p[0].Split(';').Length + 1;
                Assert.True(at + lines <= blocks.Length, "the host stopped before " + p[0] + ":\n" + output);
                string region = string.Join("\n> ", blocks, at, lines);
                at += lines;
                if (p.Length < 2) continue;
                bool refused = p.Length > 2 && p[2] == "refused";
                Assert.True(Regex.IsMatch(region, @"\[cast\] " + Regex.Escape(p[1]) + @" \[\w+\] "
                    + (refused ? "refused" : @"cast by Player \(\d+/")), p[1] + (refused ? " not refused" : " not cast") + " after " + p[0] + ":\n" + region);
                for (int i = refused ? 3 : 2; i < p.Length; i++)
                    Assert.True(region.Contains(p[i]), "no '" + p[i] + "' after " + p[0] + ":\n" + region);
            }
            return output;
        }
    }
}
