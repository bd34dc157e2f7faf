using System.Collections.Generic;
using System.Text;

namespace JujutsuWand;

/// <summary>Reads the short names used in the mod's settings and finds the matching custom wand.</summary>
internal static class WandNames
{
    /// <summary>Other names players are likely to try when naming a custom wand in a setting.</summary>
    private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>
    {
        { "ronweasleys", "RonWand" },
        { "ronweasley", "RonWand" },
        { "potter", "RonWand" },
        { "potterwand", "RonWand" },
        { "transmutationdeluxe", "TransmutationWand" }
    };

    /// <summary>"RonWand", "ron wand" and "Ron Wand!" all become "ron".</summary>
    public static string Key(string s)
    {
        StringBuilder sb = new StringBuilder();
        foreach (char c in (s ?? string.Empty).ToLowerInvariant())
            if (char.IsLetterOrDigit(c)) sb.Append(c);
        string k = sb.ToString();
        // The length test keeps "wand" itself as "wand" rather than making it empty.
        return k.Length > 4 && k.EndsWith("wand", System.StringComparison.Ordinal) ? k.Substring(0, k.Length - 4) : k;   // "ronwand" is the same wand as "ron"
    }

    public static CustomWand Find(string key)
    {
        // Expects a key already passed through Key. An alias value is matched against the Id
        // exactly, not through Key.
        Aliases.TryGetValue(key, out string alias);
        foreach (CustomWand w in Registry.Wands)
            if (Key(w.Id) == key || w.Id == alias) return w;
        return null;
    }

    /// <returns>The custom wands named in "text" (commas or semicolons), in the order they were given; "null" for the ones it doesn't know.</returns>
    public static List<CustomWand> Parse(string text, string setting)
    {
        List<CustomWand> found = new List<CustomWand>();
        HashSet<string> seen = new HashSet<string>();
        foreach (string raw in (text ?? string.Empty).Split(new[] { ',', ';' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            string key = Key(raw);
            // Empty keys (such as "!!") are skipped silently. Names that normalize to the same key
            // count once.
            if (key.Length == 0 || !seen.Add(key)) continue;
            CustomWand wand = Find(key);
            if (wand == null) Plugin.Log.LogWarning("There's no custom wand called '" + raw.Trim() + "' (" + setting + " setting).");
            // Unknown names stay in the list as null so positions match the setting; Layout relies
            // on these indexes.
            found.Add(wand);
        }
        return found;
    }
}
