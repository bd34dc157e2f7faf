/*
 * Turns wand names typed in the settings into CustomWand entries from Registry.Wands. Key reduces
 * a name to lower-case letters and digits without a trailing "wand". Find matches that key against
 * each wand's reduced Id, or through the alias table against an exact Id. Parse splits a list and
 * runs each part through both.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace JujutsuWand
{
    /// <summary>Resolves wand names written in the settings to custom wands.</summary>
    internal static class WandNames
    {
        /// <summary>
        /// Alias keys must already be in Key form, because Find looks them up with a reduced key.
        /// </summary>
        static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>
        {
            { "ronweasleys", "RonWand" },
            { "ronweasley", "RonWand" },
            { "transmutationdeluxe", "TransmutationWand" },
        };

        /// <summary>Lower-case letters and digits only, without a trailing "wand".</summary>
        public static string Key(string s)
        {
            StringBuilder sb = new StringBuilder();
            string lower = (s ?? string.Empty).ToLowerInvariant();
            for (int i = 0; i < lower.Length; i++)
            {
                char ch = lower[i];
                if (char.IsLetterOrDigit(ch)) sb.Append(ch);
            }
            string key = sb.ToString();
            // The length check keeps "wand" itself whole: "Ron's Wand" becomes "ronswand" and then
            // "rons", but "Wand" stays "wand".
            if (key.Length <= 4 || !key.EndsWith("wand", StringComparison.Ordinal)) return key;
            return key.Substring(0, key.Length - 4);
        }

        public static CustomWand Find(string key)
        {
            string alias;
            Aliases.TryGetValue(key, out alias);
            foreach (CustomWand w in Registry.Wands)
            {
                if (Key(w.Id) == key || w.Id == alias) return w;
            }
            return null;
        }

        /// <summary>
        /// The wands a comma- or semicolon-separated list names, each only once. An unknown name is
        /// logged and kept as null.
        /// </summary>
        public static List<CustomWand> Parse(string text, string setting)
        {
            List<CustomWand> result = new List<CustomWand>();
            HashSet<string> seen = new HashSet<string>();
            foreach (string part in (text ?? string.Empty).Split(new[] { ',', ';' },
                StringSplitOptions.RemoveEmptyEntries))
            {
                string key = Key(part);
                // Duplicates are judged by key, so "Ron Wand" and "ronwand" count once; a part
                // such as "--" reduces to an empty key and is skipped.
                if (key.Length == 0 || !seen.Add(key)) continue;
                CustomWand w = Find(key);
                if (w == null)
                    Plugin.Log.LogWarning("There's no custom wand called '" + part.Trim() + "' ("
                        + setting + " setting).");
                // An unknown name still adds a null, so each distinct name keeps its place in the
                // result.
                result.Add(w);
            }
            return result;
        }
    }
}
