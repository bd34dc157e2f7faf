// Part of the stand-ins (see README.md): does the mod loader's part of starting a plug-in.
using System;
using System.IO;
using BepInEx;
using UnityEngine;

namespace StandIn
{
    public static class Loader
    {
        /// <summary>
        /// Loads the plug-in as the mod loader does: sets the loader's config folder, makes a
        /// GameObject and adds the plug-in to it (its constructor opens &lt;configDir&gt;/&lt;GUID&gt;.cfg
        /// and its Awake runs), then writes the settings file if the plug-in bound entries it lacked.
        /// </summary>
        public static BaseUnityPlugin Load(Type pluginType, string configDir)
        {
            if (pluginType == null) throw new ArgumentNullException(nameof(pluginType));
            if (!typeof(BaseUnityPlugin).IsAssignableFrom(pluginType))
                throw new ArgumentException(pluginType.FullName + " isn't a BaseUnityPlugin.", nameof(pluginType));
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(pluginType, typeof(BepInPlugin));
            if (metadata == null)
                throw new ArgumentException(pluginType.FullName + " has no [BepInPlugin] attribute.", nameof(pluginType));

            string dir = Path.GetFullPath(configDir);
            Directory.CreateDirectory(dir);
            Paths.ConfigPath = dir;

            var host = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(host);
            var plugin = (BaseUnityPlugin)host.AddComponent(pluginType);
            BepInEx.Configuration.ConfigFile.SaveAllUnsaved();
            return plugin;
        }
    }
}
