using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The custom wands reach the client too: their prefabs are registered once
    // the network manager has initialised.
    [HarmonyPatch(typeof(YapNetworkManager), "Initialise")]
    internal static class NetworkManagerInitialisePatch
    {
        private static void Postfix(YapNetworkManager __instance) => Registry.Register(__instance);
    }

    // And once the client's own message handlers are in place, make sure the
    // prefabs are registered on the client.
    [HarmonyPatch(typeof(Mirror.NetworkManager), "RegisterClientMessages")]
    internal static class RegisterClientMessagesPatch
    {
        private static void Postfix()
        {
            try { Registry.EnsureClientRegistered(); }
            catch (Exception e) { Plugin.Log.LogWarning("Client prefab registration failed: " + e.Message); }
        }
    }

    // The voice wands' utterances go into every language's incantation list,
    // after the game's own are loaded; their words, and those of the alternative
    // phrases, are added to each language's grammar.
    [HarmonyPatch(typeof(VoiceManager), "LoadLocalisationData")]
    internal static class VoiceLocalisationPatch
    {
        private static void Postfix(VoiceManager __instance)
        {
            try
            {
                // The translator type isn't public, so its fields are reached by reflection and by
                // name.
                IList translators = AccessTools.Field(typeof(VoiceManager), "_voskTranslators")
                    .GetValue(__instance) as IList;
                if (translators == null) return;
                Dictionary<string, string[]> lib = Registry.AllVoiceCommands();
                Dictionary<string, List<string[]>> alt = Registry.AllAlternativeCommands();
                int touched = 0;
                foreach (object translator in translators)
                {
                    if (translator == null) continue;
                    Type t = translator.GetType();
                    FieldInfo commandsField = AccessTools.Field(t, "_commands");
                    FieldInfo grammarField = AccessTools.Field(t, "_grammar");
                    if (!(commandsField.GetValue(translator) is Dictionary<string, string[]> commands)) continue;
                    // A missing grammar counts as empty.
                    List<string> grammar = new List<string>((grammarField.GetValue(translator) as string[]) ?? new string[0]);
                    foreach (KeyValuePair<string, string[]> cmd in lib)
                    {
                        // Assigning by key overwrites an existing entry rather than throwing on a
                        // duplicate.
                        commands[cmd.Key] = cmd.Value;
                        // Grammar stays free of duplicate words; the check is case-sensitive.
                        foreach (string w in cmd.Value) if (!grammar.Contains(w)) grammar.Add(w);
                    }
                    // The alternative phrases' words too, so the recognizer can hear them.
                    foreach (KeyValuePair<string, List<string[]>> a in alt)
                        foreach (string[] phrase in a.Value)
                            foreach (string w in phrase) if (!grammar.Contains(w)) grammar.Add(w);
                    // The grammar array is replaced, not edited, so the translator sees a new
                    // array with the added words.
                    grammarField.SetValue(translator, grammar.ToArray());
                    touched++;
                }
                Plugin.Log.LogInfo(string.Format("Added {0} incantations to {1} voice languages.", lib.Count, touched));
            }
            catch (Exception e) { Plugin.Log.LogError("Couldn't add the incantations: " + e); }
        }
    }

    // Lets a spell also be voiced by its alternative phrases. Checked only when
    // the game's own lookup found nothing, so an alternative never shadows one
    // of the game's commands; a match's words are taken out of the cached words.
    [HarmonyPatch(typeof(VoiceSpell), "TryGetVoiceSpell",
        new Type[] { typeof(string), typeof(int) },
        new ArgumentType[] { ArgumentType.Normal, ArgumentType.Out })]
    internal static class VoiceAlternativesPatch
    {
        private static void Postfix(VoiceSpell __instance, string input, ref int index, ref bool __result)
        {
            // Runs only when the game's lookup failed, so the game's commands keep priority.
            if (__result || string.IsNullOrEmpty(input) || Registry.AltCommands.Count == 0) return;
            try
            {
                List<Spell> spells = __instance.sortedSpells;
                if (spells == null) return;
                for (int i = 0; i < spells.Count; i++)
                {
                    Spell s = spells[i];
                    if (s == null || string.IsNullOrEmpty(s.VoiceCommandKey)) continue;
                    if (!Registry.AltCommands.TryGetValue(s.VoiceCommandKey, out List<string[]> phrases)) continue;
                    foreach (string[] words in phrases)
                    {
                        if (!Matches(input, words)) continue;
                        // The first spell in sortedSpells with a matching phrase wins.
                        index = i;   // the spell's position in sortedSpells
                        __result = true;
                        List<string> cached = __instance.cachedWords;
                        if (cached != null)
                            foreach (string w in words)
                                for (int c = cached.Count - 1; c >= 0; c--)
                                    if (string.Equals(cached[c], w, StringComparison.OrdinalIgnoreCase))
                                    { cached.RemoveAt(c); break; }
                        return;
                    }
                }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Alternative incantation check failed: " + e.Message); }
        }

        // Words in order, not necessarily adjacent: "close barrier".
        private static bool Matches(string input, string[] words)
        {
            int at = -1;
            foreach (string w in words)
            {
                // Matching is by substring, so a word also matches inside a longer word.
                int p = input.IndexOf(w, at + 1, StringComparison.OrdinalIgnoreCase);
                if (p < 0) return false;
                // at ends on the word's last character; the next word may start right after it,
                // e.g. "close" at 0 makes the next search start at 5.
                at = p + w.Length - 1;
            }
            // An empty phrase never matches.
            return words.Length > 0;
        }
    }

    // Display text for the keys the mod itself provides.
    [HarmonyPatch(typeof(Translator), "Translate", typeof(string), typeof(UnityEngine.Object))]
    internal static class TranslatePatch
    {
        private static bool Prefix(string key, ref string __result)
        {
            // Returning false skips the game's translation for the mod's own keys; all other keys
            // pass through.
            if (Registry.TryTranslate(key, out string text)) { __result = text; return false; }
            return true;
        }
    }

    // Wands join the shops' offers: they are added to the pool before a restock.
    [HarmonyPatch(typeof(Shop), "Restock")]
    internal static class ShopRestockPatch
    {
        /// <summary>
        /// Added before restocking so the restock can pick wands from the pool.
        /// </summary>
        private static void Prefix(Shop __instance) => ShopHelper.AddToPool(__instance);
        // After the restock, make sure the wands are listed.
        private static void Postfix(Shop __instance) => ShopHelper.EnsureListed(__instance);
    }

    // When a shop starts on the server, make sure the wands are listed.
    [HarmonyPatch(typeof(Shop), "OnStartServer")]
    internal static class ShopStartServerPatch
    {
        private static void Postfix(Shop __instance)
        {
            ShopHelper.EnsureListed(__instance);
        }
    }
}
