using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The mod's wands are registered when the game's network manager initialises.
    [HarmonyPatch(typeof(YapNetworkManager), "Initialise")]
    internal static class NetworkManagerInitialisePatch
    {
        /// <summary>
        /// As a postfix, the game's own initialisation runs first.
        /// </summary>
        private static void Postfix(YapNetworkManager __instance)
        {
            Registry.Register(__instance);
        }
    }

    // Once the client messages are registered, make sure the mod's prefabs are registered for clients too.
    [HarmonyPatch(typeof(NetworkManager), "RegisterClientMessages")]
    internal static class RegisterClientMessagesPatch
    {
        private static void Postfix()
        {
            try { Registry.EnsureClientRegistered(); }
            catch (Exception e) { Plugin.Log.LogWarning("Client prefab registration failed: " + e.Message); }
        }
    }

    // Adds the mod's incantations to every voice language the game loads: the commands go into each
    // translator's command table and their words into its grammar.
    [HarmonyPatch(typeof(VoiceManager), "LoadLocalisationData")]
    internal static class VoiceLocalisationPatch
    {
        private static void Postfix(VoiceManager __instance)
        {
            try
            {
                // A missing private field throws into the catch below, so no language gets the
                // incantations.
                FieldInfo f = AccessTools.Field(typeof(VoiceManager), "_voskTranslators");
                var list = f.GetValue(__instance) as System.Collections.IList;
                if (list == null) return;
                Dictionary<string, string[]> cmds = Registry.AllVoiceCommands();
                // the words of the alternative incantations have to be in the grammar as well
                Dictionary<string, List<string[]>> alts = Registry.AllAlternativeCommands();
                int n = 0;
                foreach (object t in list)
                {
                    if (t == null) continue;
                    Type type = t.GetType();
                    FieldInfo fc = AccessTools.Field(type, "_commands");
                    FieldInfo fg = AccessTools.Field(type, "_grammar");
                    var map = fc.GetValue(t) as Dictionary<string, string[]>;
                    if (map == null) continue;
                    // A translator with no grammar starts from an empty one.
                    List<string> grammar = new List<string>((fg.GetValue(t) as string[]) ?? new string[0]);
                    // Mod commands overwrite any same-named entries. Each word enters the grammar
                    // once.
                    foreach (var kv in cmds) { map[kv.Key] = kv.Value; foreach (string w in kv.Value) if (!grammar.Contains(w)) grammar.Add(w); }
                    // Alternatives go into the grammar only. VoiceAlternativesPatch matches them
                    // itself.
                    foreach (var kv in alts) foreach (string[] parts in kv.Value) foreach (string w in parts) if (!grammar.Contains(w)) grammar.Add(w);
                    fg.SetValue(t, grammar.ToArray());
                    n++;
                }
                Plugin.Log.LogInfo("Added " + cmds.Count + " incantations to " + n + " voice languages.");
            }
            catch (Exception e) { Plugin.Log.LogError("Couldn't add the incantations: " + e); }
        }
    }

    // When the game finds no spell for what was heard, the spells' alternative incantations
    // (keyed by VoiceCommandKey) are tried as well.
    [HarmonyPatch(typeof(VoiceSpell), "TryGetVoiceSpell", new Type[] { typeof(string), typeof(int) },
        new[] { ArgumentType.Normal, ArgumentType.Out })]
    internal static class VoiceAlternativesPatch
    {
        private static void Postfix(VoiceSpell __instance, string input, ref int index, ref bool __result)
        {
            // Runs only when the game found nothing and there are alternatives to try.
            if (__result || string.IsNullOrEmpty(input) || Registry.AltCommands.Count == 0) return;
            try
            {
                // index into the sorted spell list, which is what the game itself returns
                List<Spell> spells = __instance.sortedSpells;
                if (spells == null) return;
                for (int i = 0; i < spells.Count; i++)
                {
                    Spell s = spells[i];
                    if (s == null || string.IsNullOrEmpty(s.VoiceCommandKey)) continue;
                    List<string[]> alts;
                    if (!Registry.AltCommands.TryGetValue(s.VoiceCommandKey, out alts)) continue;
                    foreach (string[] parts in alts)
                    {
                        if (!Matches(input, parts)) continue;
                        // The first spell in sorted order with a matching alternative wins.
                        index = i;
                        __result = true;
                        // the matched words are taken out of the cached words, one occurrence each
                        List<string> words = __instance.cachedWords;
                        if (words != null)
                            foreach (string w in parts)
                                for (int k = words.Count - 1; k >= 0; k--)
                                    if (string.Equals(words[k], w, StringComparison.OrdinalIgnoreCase))
                                    { words.RemoveAt(k); break; }
                        return;
                    }
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Alternative incantation check failed: " + e.Message); }
        }

        // Matching is case-insensitive and on substrings, so "fire" also matches inside "bonfire".
        // An empty word list never matches.
        private static bool Matches(string input, string[] words)
        {
            // in order, separated by anything
            int from = -1;
            foreach (string w in words)
            {
                int at = input.IndexOf(w, from + 1, StringComparison.OrdinalIgnoreCase);
                if (at == -1) return false;
                // The next search starts just past this word. Example: "big fire ball" finds
                // "fire" at 4, then looks for "ball" from 8 and finds it at 9.
                from = at + w.Length - 1;
            }
            return words.Length != 0;
        }
    }

    // The mod's own localisation keys are translated by the registry; everything else falls through
    // to the game's translator.
    [HarmonyPatch(typeof(Translator), "Translate", new Type[] { typeof(string), typeof(UnityEngine.Object) })]
    internal static class TranslatePatch
    {
        private static bool Prefix(string key, ref string __result)
        {
            string s;
            // Returning false skips the game's translator for the mod's keys.
            if (Registry.TryTranslate(key, out s)) { __result = s; return false; }
            return true;
        }
    }

    // Top up the trader's pool with the mod's wands before Restock picks, and make sure they are listed afterwards.
    [HarmonyPatch(typeof(Shop), "Restock")]
    internal static class ShopRestockPatch
    {
        private static void Prefix(Shop __instance)
        {
            // Runs before Restock so the added wands are in the pool it picks from.
            ShopHelper.AddToPool(__instance);
        }

        private static void Postfix(Shop __instance)
        {
            ShopHelper.EnsureListed(__instance);
        }
    }

    [HarmonyPatch(typeof(Shop), "OnStartServer")]
    internal static class ShopStartServerPatch
    {
        /// <summary>
        /// The listing is also checked when the server starts, not only after a restock.
        /// </summary>
        private static void Postfix(Shop __instance)
        {
            ShopHelper.EnsureListed(__instance);
        }
    }
}
