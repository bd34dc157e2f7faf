/*
 * Sets the mod up at load. It binds the settings, registers commands, and then patches each class
 * that has a HarmonyPatch attribute on its own. A failing hook is logged and counted without
 * stopping the rest. It then logs every wand's phrases and reloads a voice system that is already
 * running.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    [BepInPlugin(Guid, PluginName, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "caltavel.yapyap.jujutsuwand";
        public const string PluginName = "Custom Wands";
        public const string Version = "0.14.0";

        internal static ManualLogSource Log;

        void Awake()
        {
            Log = Logger;
            Cfg.Bind(Config);
            Registry.AllAlternativeCommands();

            int patched = 0, failed = 0;
            var harmony = new Harmony(Guid);
            foreach (Type type in typeof(Plugin).Assembly.GetTypes())
            {
                // Only attributes on the class itself are checked, because inherited ones are
                // excluded.
                if (type.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0) continue;
                // Each class is patched alone, so one bad hook only drops that class.
                try { harmony.CreateClassProcessor(type).Patch(); patched++; }
                catch (Exception e) { failed++; Log.LogError("Hook " + type.Name + " failed: " + e.Message); }
            }
            WandTree.Ensure();
            Log.LogInfo(PluginName + " " + Version + " loaded (" + patched + " hooks ok, " + failed
                + " failed). Inventory slots: " + InventorySize.Slots + ".");

            foreach (CustomWand wand in Registry.Wands)
            {
                var all = new List<string>();
                foreach (var kv in wand.Phrases()) all.Add(Registry.Describe(kv.Value));
                Log.LogInfo("  " + wand.DisplayName + ": " + string.Join(" / ", all));
            }

            // A voice system already running loaded its strings without the
            // custom incantations, so it is reloaded now.
            VoiceManager voice = FindAnyObjectByType<VoiceManager>();
            // When no voice system exists yet, it loads the strings itself later.
            if (voice != null)
            {
                Log.LogInfo("Voice system was already running; reloading it to add the custom incantations.");
                voice.ReloadLocalisation();
            }
        }
    }
}
