/*
 * Keeps the mod's wand definitions and the network prefabs they produce, and gets them into the
 * game's networking. Register builds every wand once from the network manager's prefabs. On each
 * call it adds wand templates and cloned extra prefabs to the manager's spawn list and asset-id
 * map, and registers them with the client when one is running. Clones get name-based asset ids
 * that avoid the game's ids, which are recorded first. The rest parses "|"-separated voice
 * phrases, gathers commands and names across wands, and copies serialized fields by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>All custom wands, their network prefabs and their voice commands.</summary>
    internal static class Registry
    {
        /// <summary>
        /// List order matters: wands build in this order. When two wands share a command key, the
        /// later one wins in the command maps; when they share a name key, the earlier one wins in
        /// TryTranslate.
        /// </summary>
        public static readonly List<CustomWand> Wands = new List<CustomWand>
        {
            new JujutsuWandDef(),
            new RonWandDef(),
            new PookacheeWandDef(),
            new CrackWandDef(),
            new NarutoWandDef(),
            new BleachWandDef(),
            new NenWandDef(),
            new SasukeWandDef(),
            new Pokeyman2WandDef(),
            new TransmuteWandDef(),
            new ShadowWandDef(),
            new SakuraWandDef(),
            new KakashiWandDef(),
            new SaiWandDef(),
            new YamatoWandDef(),
            new JiraiyaWandDef(),
            new OrochimaruWandDef(),
            new GaaraWandDef(),
            new DeidaraWandDef(),
            new MegumiWandDef(),
            new YutaWandDef(),
            new JogoWandDef(),
            new DagonWandDef(),
            new InoWandDef(),
            new KibaWandDef(),
            new HashiramaWandDef(),
            new TobiramaWandDef(),
            new HiruzenWandDef(),
            new MinatoWandDef(),
            new ItachiWandDef(),
            new KisameWandDef(),
            new SasoriWandDef(),
            new HidanWandDef(),
            new KakuzuWandDef(),
            new PainWandDef(),
            new KonanWandDef(),
            new ObitoWandDef(),
            new KillerBWandDef()
        };
        /// <summary>
        /// Filled by CloneNetworkPrefab; Register and EnsureClientRegistered push each entry to the
        /// manager and the client.
        /// </summary>
        public static readonly List<GameObject> ExtraNetPrefabs = new List<GameObject>();
        /// <summary>
        /// Holds the game asset ids seen in Register plus every id handed out, so AllocateAssetId
        /// never returns one twice.
        /// </summary>
        private static readonly HashSet<uint> UsedIds = new HashSet<uint>();
        private static Transform holder;
        /// <summary>
        /// Set before building starts, so a throw partway through is not retried on the next
        /// Register call.
        /// </summary>
        private static bool built;
        /// <summary>
        /// One shared instance that each AllAlternativeCommands call clears and refills, so earlier
        /// references to it see the new contents.
        /// </summary>
        public static readonly Dictionary<string, List<string[]>> AltCommands = new Dictionary<string, List<string[]>>();

        /// <summary>Inactive, persistent parent for the prefab templates.</summary>
        public static Transform Holder
        {
            get
            {
                if (holder == null)
                {
                    // Templates instantiated under this inactive parent stay inactive in the
                    // hierarchy, so their scripts don't wake; DontDestroyOnLoad keeps them across
                    // scene loads.
                    GameObject go = new GameObject("MOD_PrefabHolder") { hideFlags = HideFlags.HideAndDontSave };
                    go.SetActive(false);
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    holder = go.transform;
                }
                return holder;
            }
        }

        /// <summary>Stable asset id from the name (FNV-1a), bumped past zero and ids already in use.</summary>
        public static uint AllocateAssetId(string name)
        {
            uint hash = 2166136261u;
            // The fixed prefix plus the name gives every machine the same id for the same name, so
            // host and clients agree on what to spawn.
            string seed = "caltavel.yapyap.jujutsuwand/" + name;
            for (int i = 0; i < seed.Length; i++)
            {
                hash ^= seed[i];
                hash *= 16777619u;
            }
            // On a clash the id is bumped by one until it is free, so the result for a name can
            // shift with what was allocated before it.
            while (hash == 0u || UsedIds.Contains(hash))
            {
                hash++;
            }
            UsedIds.Add(hash);
            return hash;
        }

        public static void Register(YapNetworkManager mgr)
        {
            if (mgr == null)
            {
                return;
            }
            try
            {
                if (!built)
                {
                    built = true;
                    foreach (GameObject prefab in mgr.spawnPrefabs)
                    {
                        NetworkIdentity id;
                        if (prefab != null && prefab.TryGetComponent(out id))
                        {
                            // The game's ids are recorded before any wand builds, so ids allocated
                            // afterwards can't take one of them.
                            UsedIds.Add(id.assetId);
                        }
                    }
                    Catalog catalog = Catalog.Build(mgr, true);
                    GameParts.Collect(catalog);
                    GameLook.Discover(catalog);
                    GameCreatures.Discover(catalog);
                    foreach (CustomWand wand in Wands)
                    {
                        try
                        {
                            // Each wand builds in its own try, so one failure marks that wand
                            // Failed and logs it while the rest still build.
                            wand.Build(catalog, Holder);
                        }
                        catch (Exception e)
                        {
                            wand.Failed = true;
                            Plugin.Log.LogError(string.Format("Building {0} failed: {1}", wand.Id, e));
                        }
                    }
                    Grimoire.AddLate();
                }
                // This part runs on every call; Add skips prefabs already listed and overwrites
                // the map entry, so repeating it adds nothing twice.
                foreach (CustomWand wand in Wands)
                {
                    if (wand.Template != null)
                    {
                        Add(mgr, wand.Template, wand.Identity);
                    }
                }
                foreach (GameObject extra in ExtraNetPrefabs)
                {
                    if (extra != null)
                    {
                        Add(mgr, extra, extra.GetComponent<NetworkIdentity>());
                    }
                }
                if (NetworkClient.active)
                {
                    EnsureClientRegistered();
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Failed to register the custom wands: " + e);
            }
        }

        private static void Add(YapNetworkManager mgr, GameObject go, NetworkIdentity identity)
        {
            if (identity == null)
            {
                return;
            }
            if (!mgr.spawnPrefabs.Contains(go))
            {
                mgr.spawnPrefabs.Add(go);
            }
            // Assigned by index, so an existing entry for the id is replaced rather than throwing.
            mgr._prefabByAssetId[identity.assetId] = identity;
        }

        public static void EnsureClientRegistered()
        {
            foreach (CustomWand wand in Wands)
            {
                // Ids already in NetworkClient.prefabs are skipped, so this may be called
                // repeatedly.
                if (wand.Template != null && !NetworkClient.prefabs.ContainsKey(wand.AssetId))
                {
                    NetworkClient.RegisterPrefab(wand.Template);
                }
            }
            foreach (GameObject extra in ExtraNetPrefabs)
            {
                NetworkIdentity identity = extra != null ? extra.GetComponent<NetworkIdentity>() : null;
                if (identity != null && !NetworkClient.prefabs.ContainsKey(identity.assetId))
                {
                    NetworkClient.RegisterPrefab(extra);
                }
            }
        }

        public static GameObject CloneNetworkPrefab(GameObject source, string name)
        {
            GameObject clone = UnityEngine.Object.Instantiate(source, Holder);
            clone.name = name;
            NetworkIdentity identity = clone.GetComponent<NetworkIdentity>();
            // The source must carry a NetworkIdentity. The clone gets its own id from its name and
            // sceneId 0, so it is treated as a prefab rather than a scene object. Listing it in
            // ExtraNetPrefabs is what makes the next Register call publish it.
            identity._assetId = AllocateAssetId(name);
            identity.sceneId = 0ul;
            ExtraNetPrefabs.Add(clone);
            return clone;
        }

        /// <summary>
        /// Works like CloneNetworkPrefab without the networking: no asset id and no ExtraNetPrefabs
        /// entry; a null source gives null.
        /// </summary>
        public static GameObject CloneVisualPrefab(GameObject source, string name)
        {
            if (source == null)
            {
                return null;
            }
            GameObject clone = UnityEngine.Object.Instantiate(source, Holder);
            clone.name = name;
            return clone;
        }

        public static Dictionary<string, string[]> AllVoiceCommands()
        {
            Dictionary<string, string[]> all = new Dictionary<string, string[]>();
            foreach (CustomWand wand in Wands)
            {
                foreach (KeyValuePair<string, string[]> command in wand.VoiceCommands())
                {
                    all[command.Key] = command.Value;
                }
            }
            return all;
        }

        public static Dictionary<string, List<string[]>> AllAlternativeCommands()
        {
            AltCommands.Clear();
            foreach (CustomWand wand in Wands)
            {
                foreach (KeyValuePair<string, List<string[]>> command in wand.AlternativeCommands())
                {
                    AltCommands[command.Key] = command.Value;
                }
            }
            return AltCommands;
        }

        private static string[] SplitWords(string phrase)
        {
            // Upper-cases invariantly and splits on spaces, hyphens and tabs, dropping empty
            // pieces: "fire-ball  now" becomes FIRE, BALL, NOW, and null gives an empty array.
            return (phrase ?? string.Empty).ToUpperInvariant()
                .Split(new[] { ' ', '-', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The words of the first non-empty phrase in a "A|B|C" list.</summary>
        public static string[] Words(string phrase)
        {
            // Empty parts are kept so that blank phrases can be skipped: for "| |Domain
            // Expansion|Open" the first two parts give no words and the result is DOMAIN,
            // EXPANSION.
            foreach (string part in (phrase ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.None))
            {
                string[] words = SplitWords(part);
                if (words.Length != 0)
                {
                    return words;
                }
            }
            return new string[0];
        }

        /// <summary>The words of every non-empty phrase after the first one.</summary>
        public static List<string[]> Alternatives(string phrase)
        {
            List<string[]> alternatives = new List<string[]>();
            string[] parts = (phrase ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.None);
            // Tracks whether the main phrase has been passed yet, counting only parts that have
            // words; for "| |Domain Expansion|Open" only OPEN is returned.
            bool first = true;
            foreach (string part in parts)
            {
                string[] words = SplitWords(part);
                if (words.Length == 0)
                {
                    continue;
                }
                if (first)
                {
                    first = false;
                }
                else
                {
                    alternatives.Add(words);
                }
            }
            return alternatives;
        }

        public static string Describe(string phrase)
        {
            // Joins the main phrase and each alternative: "domain-expansion|open" gives "DOMAIN
            // EXPANSION | OPEN", and a phrase with no words gives an empty string.
            List<string> lines = new List<string> { string.Join(" ", Words(phrase)) };
            foreach (string[] words in Alternatives(phrase))
            {
                lines.Add(string.Join(" ", words));
            }
            return string.Join(" | ", lines);
        }

        public static bool TryTranslate(string key, out string value)
        {
            value = null;
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            foreach (CustomWand wand in Wands)
            {
                if (string.Equals(key, wand.NameKey, StringComparison.OrdinalIgnoreCase))
                {
                    value = wand.DisplayName;
                    return true;
                }
            }
            return false;
        }

        internal static void CopyDeclaredSerializedFields(Type type, object src, object dst)
        {
            // DeclaredOnly leaves out inherited fields, so a caller wanting a whole class
            // hierarchy calls this once per type.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                BindingFlags.DeclaredOnly;
            foreach (FieldInfo field in type.GetFields(flags))
            {
                // Follows Unity's serialization rule: skip [NonSerialized], readonly and const
                // fields, and keep only public fields or those marked [SerializeField].
                if (field.IsNotSerialized || field.IsInitOnly || field.IsLiteral)
                {
                    continue;
                }
                if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
                {
                    continue;
                }
                try
                {
                    // Values are copied as they are, so reference-type fields end up pointing at
                    // the same objects as the source; a field that fails is logged and skipped.
                    field.SetValue(dst, field.GetValue(src));
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning("Couldn't copy " + type.Name + "." + field.Name + ": " + e.Message);
                }
            }
        }
    }
}
