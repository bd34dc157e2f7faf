/*
 * Holds the wand definitions and builds them once, the first time the game's network manager
 * initialises, under a hidden, inactive holder. Each manager start re-adds their prefabs and the
 * spare network prefabs to the manager's spawn list and asset-id map, and registers any still
 * missing on the client. Asset ids come from hashing a fixed prefix plus the prefab name, skipping
 * ids already in use. It also merges the wands' voice commands and display names for the voice and
 * translation patches. Its file also holds a pawn lookup by numeric id and a Harmony finalizer
 * that swallows exceptions from this assembly's spell effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using Mirror;
using Mirror.RemoteCalls;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Owns the wand list, the spare-prefab holder and the spawnable-prefab registration.
    internal static class Registry
    {
        /// <summary>
        /// Build order follows this list. In the voice maps, a later wand's key overwrites an
        /// earlier one, and TryTranslate returns the first wand whose name key matches.
        /// </summary>
        public static readonly List<CustomWand> Wands = new List<CustomWand>
        {
            new JujutsuWandDef(),
            new RonWandDef(),
            new PookacheeWandDef(),
            new CrackWandDef(),
            new NarutoWandDef(), new BleachWandDef(), new NenWandDef(), new SasukeWandDef(),
            new Pokeyman2WandDef(), new TransmuteWandDef(),
            new ShadowWandDef(), new SakuraWandDef(), new KakashiWandDef(),
            new SaiWandDef(), new YamatoWandDef(), new JiraiyaWandDef(),
            new OrochimaruWandDef(), new GaaraWandDef(), new DeidaraWandDef(),
            new MegumiWandDef(), new YutaWandDef(), new JogoWandDef(), new DagonWandDef(),
            new InoWandDef(), new KibaWandDef(),
            new HashiramaWandDef(), new TobiramaWandDef(), new HiruzenWandDef(), new MinatoWandDef(),
            new ItachiWandDef(), new KisameWandDef(), new SasoriWandDef(), new HidanWandDef(),
            new KakuzuWandDef(), new PainWandDef(), new KonanWandDef(), new ObitoWandDef(),
            new KillerBWandDef(),
            new GojoWandDef(), new ChosoWandDef(), new SukunaWandDef(), new GetoWandDef(),
            new MahitoWandDef(), new HanamiWandDef(), new NaoyaWandDef(),
            new ShikamaruWandDef(), new MadaraWandDef(), new KarinWandDef(), new ZetsuWandDef(),
            new NamelessWandDef(), new BellatrixWandDef(), new MalfoyWandDef(),
            new CharizardWandDef(), new GengarWandDef(), new LucarioWandDef(), new GyaradosWandDef(),
            new AlakazamWandDef(), new SnorlaxWandDef(), new MewtwoWandDef(), new GardevoirWandDef(),
            new JolteonWandDef(), new BlastoiseWandDef(), new VenusaurWandDef(), new DragoniteWandDef(),
            new GarchompWandDef(), new DittoWandDef(), new EeveeWandDef(), new MachampWandDef(),
            new AbsolWandDef(), new LugiaWandDef(),
            new ByakuyaWandDef(), new ToshiroWandDef(), new RukiaWandDef(), new KenpachiWandDef(),
            new AizenWandDef(), new YoruichiWandDef(), new UraharaWandDef(), new UryuWandDef(),
            new OrihimeWandDef(), new ChadWandDef(), new GrimmjowWandDef(), new UlquiorraWandDef(),
            new StarrkWandDef(), new GinWandDef(), new ShinjiWandDef(), new MayuriWandDef(),
            new AstaWandDef(), new YunoWandDef(), new NoelleWandDef(), new YamiWandDef(),
            new MereoleonaWandDef(), new VanessaWandDef(), new CharmyWandDef(), new LuckWandDef(),
            new FinralWandDef(), new GaucheWandDef(), new JuliusWandDef(), new MimosaWandDef(),
            new ZoraWandDef(), new SecreWandDef(),
            new HermioneWandDef(), new RonBrokenWandDef(), new DumbledoreWandDef(), new SnapeWandDef(),
            new TanjiroWandDef(), new ZenitsuWandDef(), new InosukeWandDef(), new NezukoWandDef(),
            new RengokuWandDef(), new ShinobuWandDef(), new GiyuWandDef(), new TengenWandDef(),
            new MuichiroWandDef(), new AkazaWandDef(),
            new LuffyWandDef(), new ZoroWandDef(), new SanjiWandDef(), new NamiWandDef(),
            new UsoppWandDef(), new ChopperWandDef(), new RobinWandDef(), new AceWandDef(),
            new LawWandDef(), new BrookWandDef(),
            new DekuWandDef(), new BakugoWandDef(), new TodorokiWandDef(), new UrarakaWandDef(),
            new TokoyamiWandDef(), new KirishimaWandDef(), new EraserheadWandDef(),
            new AllMightWandDef(), new HawksWandDef(), new ShigarakiWandDef(),
            new GokuWandDef(), new VegetaWandDef(), new PiccoloWandDef(), new GohanWandDef(),
            new FriezaWandDef(), new KrillinWandDef(),
            new GonWandDef(), new KurapikaWandDef(), new EdwardWandDef(), new RoyWandDef(),
            new DenjiWandDef(),
            new PowerWandDef(), new NatsuWandDef(), new GrayWandDef(), new MobWandDef(),
            new ErenWandDef(), new JinwooWandDef(), new SaitamaWandDef()
        };

        // Every spare prefab of this mod, used to rebuild the spawnable-prefab list when it resets.
        public static readonly List<GameObject> ExtraNetPrefabs = new List<GameObject>();
        /// <summary>
        /// Seeded with the ids the manager already holds, then grown by AllocateAssetId, so
        /// collisions are skipped.
        /// </summary>
        private static readonly HashSet<uint> UsedIds = new HashSet<uint>();

        private static Transform holder;
        /// <summary>
        /// Guards the one-time build; it is set before building so a failure is not retried on the
        /// next start.
        /// </summary>
        private static bool built;

        public static Transform Holder
        {
            get
            {
                // Recreated if Unity has destroyed it; DontDestroyOnLoad keeps it across scene
                // loads.
                if (holder == null)
                {
                    GameObject go = new GameObject("MOD_PrefabHolder") { hideFlags = HideFlags.HideAndDontSave };
                    go.SetActive(false); // inert: a stray instance can never enter the scene
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    holder = go.transform;
                }
                return holder;
            }
        }

        // Stable across games; every allocated id is recorded, so none can collide.
        public static uint AllocateAssetId(string name)
        {
            // 32-bit FNV-1a over the prefix and name, so the same name yields the same id in every
            // game before collision probing.
            unchecked
            {
                uint id = 2166136261u;
                foreach (char c in "caltavel.yapyap.jujutsuwand/" + name)
                {
                    id ^= c;
                    id *= 16777619u;
                }
                while (id == 0 || UsedIds.Contains(id)) id++;
                UsedIds.Add(id);
                return id;
            }
        }

        // Called each time the game's network manager starts. The wands are built once; their prefabs
        // are added back to the manager's list and maps on every call.
        public static void Register(YapNetworkManager mgr)
        {
            if (mgr == null) return;
            try
            {
                if (!built)
                {
                    built = true;

                    // Never reuse an id the manager's list already holds.
                    foreach (GameObject game in mgr.spawnPrefabs)
                        if (game != null && game.TryGetComponent(out NetworkIdentity gameId))
                            UsedIds.Add(gameId.assetId);

                    // The catalog is built first because the parts, look and creature discovery
                    // and every wand build read from it.
                    Catalog c = Catalog.Build(mgr, true);
                    GameParts.Collect(c);
                    GameLook.Discover(c);
                    GameCreatures.Discover(c);

                    foreach (CustomWand w in Wands)
                    {
                        // One wand failing is marked Failed and logged, and the rest still build.
                        try { w.Build(c, Holder); }
                        catch (Exception e)
                        {
                            w.Failed = true;
                            Plugin.Log.LogError($"Building {w.Id} failed: {e}");
                        }
                    }

                    PocketPotion.Build(c);
                    Grimoire.AddLate();
                }

                // Runs on every call because the manager's spawn list and map may have been reset
                // since the last start.
                foreach (CustomWand w in Wands)
                {
                    if (w.Template != null) Add(mgr, w.Template, w.Identity);
                }
                foreach (GameObject go in ExtraNetPrefabs)
                {
                    if (go != null) Add(mgr, go, go.GetComponent<NetworkIdentity>());
                }

                // When a client is already running, prefabs are registered at once rather than
                // waiting for the client-messages patch.
                if (NetworkClient.active) EnsureClientRegistered();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Failed to register the custom wands: " + e);
            }
        }

        private static void Add(YapNetworkManager mgr, GameObject go, NetworkIdentity identity)
        {
            if (identity == null) return;
            // The Contains check stops repeated starts from duplicating list entries; the map
            // write simply overwrites.
            if (!mgr.spawnPrefabs.Contains(go)) mgr.spawnPrefabs.Add(go);
            mgr._prefabByAssetId[identity.assetId] = identity;
        }

        // Registers every prefab of this mod the client doesn't map yet.
        public static void EnsureClientRegistered()
        {
            foreach (CustomWand w in Wands)
            {
                // Skips ids the client already maps, so calling this from both Register and the
                // patch is harmless.
                if (w.Template != null && !NetworkClient.prefabs.ContainsKey(w.AssetId))
                    NetworkClient.RegisterPrefab(w.Template);
            }
            foreach (GameObject go in ExtraNetPrefabs)
            {
                NetworkIdentity id = go != null ? go.GetComponent<NetworkIdentity>() : null;
                if (id != null && !NetworkClient.prefabs.ContainsKey(id.assetId))
                    NetworkClient.RegisterPrefab(go);
            }
        }

        // Spawnable spare of a game prefab; the holder keeps it inactive.
        public static GameObject CloneNetworkPrefab(GameObject source, string name)
        {
            // Instantiated under the inactive holder, so the copy is inactive in the hierarchy and
            // does not run Awake while it waits.
            GameObject go = UnityEngine.Object.Instantiate(source, Holder);
            go.name = name;
            NetworkIdentity id = go.GetComponent<NetworkIdentity>();
            // A fresh asset id plus sceneId 0 makes Mirror treat the copy as its own spawnable
            // prefab rather than a scene object or the source prefab.
            id._assetId = AllocateAssetId(name);
            id.sceneId = 0;
            ExtraNetPrefabs.Add(go);
            return go;
        }

        // Inert visual copy under the holder.
        public static GameObject CloneVisualPrefab(GameObject source, string name)
        {
            if (source == null) return null;
            GameObject go = UnityEngine.Object.Instantiate(source, Holder);
            go.name = name;
            return go;
        }

        // Every wand's voice commands in one map.
        public static Dictionary<string, string[]> AllVoiceCommands()
        {
            // Builds a new map each call; a key shared by two wands keeps the later wand's words.
            Dictionary<string, string[]> all = new Dictionary<string, string[]>();
            foreach (CustomWand w in Wands)
                foreach (var kv in w.VoiceCommands())
                    all[kv.Key] = kv.Value;
            return all;
        }

        // Extra accepted phrasings per command.
        public static readonly Dictionary<string, List<string[]>> AltCommands = new Dictionary<string, List<string[]>>();

        // A fresh map of every wand's alternative phrasings.
        public static Dictionary<string, List<string[]>> AllAlternativeCommands()
        {
            // Refills the shared AltCommands instance in place, so the voice patch's lookups see
            // the same data that is returned here.
            AltCommands.Clear();
            foreach (CustomWand w in Wands)
                foreach (var kv in w.AlternativeCommands())
                    AltCommands[kv.Key] = kv.Value;
            return AltCommands;
        }

        // The upper-case words of a phrase.
        private static string[] SplitWords(string phrase) =>
            (phrase ?? string.Empty).ToUpperInvariant().Split(new[] { ' ', '-', '\t' }, StringSplitOptions.RemoveEmptyEntries);

        // The words of the first non-empty pipe-separated variant.
        public static string[] Words(string phrase)
        {
            // For "fire ball|Fire-Storm" the result is FIRE, BALL; an empty or blank phrase gives
            // an empty array.
            foreach (string part in (phrase ?? string.Empty).Split('|'))
            {
                string[] w = SplitWords(part);
                if (w.Length > 0) return w;
            }
            return new string[0];
        }

        // The words of every non-empty pipe-separated variant after the first.
        public static List<string[]> Alternatives(string phrase)
        {
            // For "fire ball|Fire-Storm|" the result is one entry, FIRE, STORM: the first
            // non-empty variant and blank ones are skipped.
            List<string[]> alts = new List<string[]>();
            string[] segments = (phrase ?? string.Empty).Split('|');
            bool first = true;
            foreach (string part in segments)
            {
                string[] w = SplitWords(part);
                if (w.Length == 0) continue;
                if (first) { first = false; continue; }
                alts.Add(w);
            }
            return alts;
        }

        // Every variant of a phrase, joined " | ".
        public static string Describe(string phrase)
        {
            // The first variant is listed even when empty, so a blank phrase describes as an empty
            // string.
            List<string> variants = new List<string> { string.Join(" ", Words(phrase)) };
            foreach (string[] alt in Alternatives(phrase)) variants.Add(string.Join(" ", alt));
            return string.Join(" | ", variants);
        }

        // Extra names looked up before the wands' own.
        public static readonly Dictionary<string, string> ExtraNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static bool TryTranslate(string key, out string value)
        {
            value = null;
            if (string.IsNullOrEmpty(key)) return false;
            string fixedName;
            // ExtraNames is checked first and is case-insensitive, so it overrides any wand with
            // the same name key.
            if (ExtraNames.TryGetValue(key, out fixedName))
            {
                value = fixedName;
                return true;
            }
            foreach (CustomWand w in Wands)
            {
                if (string.Equals(key, w.NameKey, StringComparison.OrdinalIgnoreCase))
                {
                    value = w.DisplayName;
                    return true;
                }
            }
            return false;
        }

        // Copies the public and [SerializeField] fields the type itself declares, not those of a base class.
        internal static void CopyDeclaredSerializedFields(Type type, object src, object dst)
        {
            // DeclaredOnly restricts the copy to this type's own fields; callers walk base types
            // themselves if needed.
            foreach (FieldInfo f in type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                // Skips [NonSerialized], readonly and const fields, which Unity would not
                // serialize or which cannot be set.
                if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) continue;
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) continue;
                // A field that fails to copy is logged, and the remaining fields are still copied.
                try { f.SetValue(dst, f.GetValue(src)); }
                catch (Exception e) { Plugin.Log.LogWarning($"Couldn't copy {type.Name}.{f.Name}: {e.Message}"); }
            }
        }
    }

    internal static class Who
    {
        public static Pawn Named(float id, Pawn fallback = null)
        {
            // Ids of 0.5 or less mean no pawn. Otherwise the id is rounded to the nearest whole
            // number, e.g. 7.0 looks up pawn 7, and the fallback is used when none is found.
            if (id > 0.5f)
            {
                Pawn p = SakuraHeal.PawnById((uint)Mathf.RoundToInt(id));
                if (p != null) return p;
            }
            return fallback;
        }
    }

    // Swallows exceptions thrown by this mod's own spell effects and logs each distinct one once.
    [HarmonyPatch(typeof(Spell), "InvokeUserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion")]
    internal static class SpellEffectGuardPatch
    {
        /// <summary>
        /// Signatures already logged, capped at 200 so a stream of distinct failures cannot grow
        /// the set without bound.
        /// </summary>
        private static readonly HashSet<string> Logged = new HashSet<string>();

        // Finalizer sees the exception even though the dispatcher catches and logs it itself.
        private static Exception Finalizer(Exception __exception, NetworkBehaviour obj)
        {
            if (__exception == null) return null;
            // Exceptions from other assemblies' spells, or with no target object, are returned
            // unchanged and keep their normal handling.
            if (obj == null || obj.GetType().Assembly != typeof(SpellEffectGuardPatch).Assembly) return __exception;
            try
            {
                string sig = obj.GetType().Name + ": " + __exception.GetType().Name + " " + __exception.Message;
                // Logs only the first occurrence of each type, exception and message combination.
                if (Logged.Count < 200 && Logged.Add(sig))
                    Plugin.Log.LogError($"A spell effect failed and was skipped ({sig})\n{__exception}");
            }
            catch (Exception) { }
            // Returning null tells Harmony the exception is handled, so it is not rethrown.
            return null;
        }
    }
}
