// Stand-in for the game (see README.md): the voice system (one translator per language with its
// incantations and the grammar the recogniser may hear), the text translator and the localised
// text labels.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using StandIn;
using TMPro;
using UnityEngine;

namespace YAPYAP
{
    /// <summary>
    /// Loads each language's incantations (spell key to words) and the grammar, and passes what
    /// the local player says to the wand in their hand.
    /// </summary>
    public class VoiceManager : MonoBehaviour
    {
        /// <summary>One language's incantations and the words the recogniser is limited to.</summary>
        private class VoskTranslator
        {
            public string _language;
            public Dictionary<string, string[]> _commands = new Dictionary<string, string[]>();
            public string[] _grammar = new string[0];

            public VoskTranslator(string language) { _language = language; }
        }

        public static VoiceManager Instance;

        /// <summary>The languages the game ships.</summary>
        public static readonly string[] Languages = { "English", "Deutsch" };

        private List<VoskTranslator> _voskTranslators = new List<VoskTranslator>();
        public int currentLanguage;
        public string lastHeard = "";
        public bool isLoaded;

        protected virtual void Awake()
        {
            if (Instance == null) Instance = this;
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>Fills every language's incantations from the spell data the game knows
        /// (a key's words are its name after the school: SPELL_TEL_TELE_BLAST says TELE BLAST).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadLocalisationData()
        {
            _voskTranslators = new List<VoskTranslator>();
            var keys = new List<string>();
            foreach (SpellData data in GameSpellKeys())
                if (data != null && !string.IsNullOrEmpty(data.voiceCommandKey) && data.voiceCommandKey.StartsWith("SPELL_", StringComparison.Ordinal)
                    && !keys.Contains(data.voiceCommandKey))
                    keys.Add(data.voiceCommandKey);
            foreach (string language in Languages)
            {
                var t = new VoskTranslator(language);
                var grammar = new List<string>();
                foreach (string key in keys)
                {
                    string[] words = WordsOfKey(key);
                    if (words.Length == 0) continue;
                    t._commands[key] = words;
                    foreach (string w in words) if (!grammar.Contains(w)) grammar.Add(w);
                }
                t._grammar = grammar.ToArray();
                _voskTranslators.Add(t);
            }
            isLoaded = true;
            Report.Say("voice", "loaded " + _voskTranslators.Count + " languages, " + keys.Count + " incantations each");
        }

        /// <summary>Loads the strings again (for a change of language or added incantations).</summary>
        public void ReloadLocalisation()
        {
            LoadLocalisationData();
        }

        private static IEnumerable<SpellData> GameSpellKeys()
        {
            YapNetworkManager mgr = YapNetworkManager.Instance;
            if (mgr == null) yield break;
            foreach (GameObject prefab in mgr.spawnPrefabs)
            {
                if (prefab == null) continue;
                foreach (Spell s in prefab.GetComponentsInChildren<Spell>(true))
                    if (s != null && s.spellData != null) yield return s.spellData;
            }
        }

        internal static string[] WordsOfKey(string key)
        {
            string[] parts = (key ?? "").ToUpperInvariant().Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            // SPELL, then the school, then the words.
            if (parts.Length >= 3 && parts[0] == "SPELL")
            {
                var words = new string[parts.Length - 2];
                Array.Copy(parts, 2, words, 0, words.Length);
                return words;
            }
            return parts;
        }

        private VoskTranslator Current =>
            _voskTranslators != null && _voskTranslators.Count > 0
                ? _voskTranslators[Mathf.Clamp(currentLanguage, 0, _voskTranslators.Count - 1)] : null;

        /// <summary>The words of a spell key in the current language, or null.</summary>
        public string[] CommandWords(string key)
        {
            VoskTranslator t = Current;
            if (t == null || string.IsNullOrEmpty(key)) return null;
            return t._commands.TryGetValue(key, out string[] words) ? words : null;
        }

        /// <summary>The words the recogniser can hear in the current language.</summary>
        public string[] Grammar => Current != null ? Current._grammar : new string[0];

        /// <summary>
        /// The recogniser heard the local player: only words of the grammar are kept, and they go
        /// to the voice wand in the speaker's hand. Returns whether a spell was cast.
        /// </summary>
        public bool Hear(Pawn speaker, string said)
        {
            var grammar = new HashSet<string>(Grammar, StringComparer.OrdinalIgnoreCase);
            var kept = new List<string>();
            foreach (string w in (said ?? "").ToUpperInvariant().Split(new[] { ' ', ',', '.', '!', '?', '-', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                if (grammar.Contains(w)) kept.Add(w);
            lastHeard = string.Join(" ", kept);
            string who = speaker != null ? speaker.PlayerName : "nobody";
            Report.Say("voice", who + " said \"" + said + "\" (heard: " + (kept.Count > 0 ? lastHeard : "nothing") + ")");
            if (kept.Count == 0 || speaker == null) return false;
            PawnInventory inv = speaker.Inventory;
            NetworkPuppetProp held = inv != null ? inv.HeldProp : null;
            VoiceSpell voice = held is NetworkPuppetWandProp wand ? wand.Spell as VoiceSpell : null;
            if (voice == null)
            {
                Report.Say("cast", who + " holds no voice wand; nothing is cast");
                return false;
            }
            if (voice.NetworkcasterIdentity != speaker.netIdentity) voice.Initialize(speaker.netIdentity);
            return voice.Hear(lastHeard);
        }
    }

    /// <summary>Turns text keys into the shown text.</summary>
    public static class Translator
    {
        /// <summary>The game's own strings, by key.</summary>
        public static readonly Dictionary<string, string> Strings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Translate(string key, UnityEngine.Object context)
        {
            if (string.IsNullOrEmpty(key)) return "";
            return Strings.TryGetValue(key, out string text) ? text : key;
        }

        public static string Translate(string key) => Translate(key, null);
    }

    /// <summary>A text label showing a translated key.</summary>
    public class LocalisedTMP : MonoBehaviour
    {
        public string _key;
        public bool _checkVoiceManager;

        protected virtual void Start() => Refresh();

        public void Refresh()
        {
            TMP_Text text = GetComponent<TMP_Text>();
            if (text == null || string.IsNullOrEmpty(_key)) return;
            string[] words = _checkVoiceManager && VoiceManager.Instance != null ? VoiceManager.Instance.CommandWords(_key) : null;
            text.text = words != null ? string.Join(" ", words) : Translator.Translate(_key, this);
        }
    }

    /// <summary>A label showing the last word of a spell's incantation.</summary>
    public class LocalisedTMP_LastCommand : MonoBehaviour
    {
        public string _key;
        public bool _checkVoiceManager;

        protected virtual void Start()
        {
            TMP_Text text = GetComponent<TMP_Text>();
            if (text == null || string.IsNullOrEmpty(_key)) return;
            string[] words = VoiceManager.Instance != null ? VoiceManager.Instance.CommandWords(_key) : null;
            text.text = words != null && words.Length > 0 ? words[words.Length - 1] : Translator.Translate(_key, this);
        }
    }
}
