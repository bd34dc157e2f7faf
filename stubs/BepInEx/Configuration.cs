// Stand-in for the BepInEx mod loader (see README.md): a plug-in's settings file. The file has
// [Section] headers, "# " comment lines (description, default) and "Key = Value" lines; values
// it holds are read back, entries it lacks are written with their defaults.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            if (string.IsNullOrWhiteSpace(section)) throw new ArgumentException("A setting needs a section.", nameof(section));
            if (string.IsNullOrWhiteSpace(key)) throw new ArgumentException("A setting needs a key.", nameof(key));
            if (section.IndexOfAny(new[] { '[', ']', '\n', '\r' }) >= 0)
                throw new ArgumentException("A section can't hold [, ] or line breaks: " + section, nameof(section));
            if (key.IndexOfAny(new[] { '=', '\n', '\r' }) >= 0)
                throw new ArgumentException("A key can't hold = or line breaks: " + key, nameof(key));
            // Surrounding spaces are trimmed here, so " a " and "a" name one setting; BepInEx
            // itself throws an ArgumentException for whitespace at the start or end of a section
            // or key instead.
            Section = section.Trim();
            Key = key.Trim();
        }

        public bool Equals(ConfigDefinition other) =>
            other != null && string.Equals(Section, other.Section, StringComparison.Ordinal)
                          && string.Equals(Key, other.Key, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => HashCode.Combine(Section, Key);
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
            Tags = tags ?? new object[0];
        }

        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    public abstract class AcceptableValueBase
    {
        public Type ValueType { get; }
        protected AcceptableValueBase(Type valueType) { ValueType = valueType; }
        public abstract object Clamp(object value);
        public abstract bool IsValid(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        public AcceptableValueRange(T minValue, T maxValue) : base(typeof(T))
        {
            if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("The maximum is below the minimum.");
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override bool IsValid(object value) => MinValue.CompareTo(value) <= 0 && MaxValue.CompareTo(value) >= 0;

        public override string ToDescriptionString() =>
            "# Acceptable value range: From " + ConfigValue.Write(MinValue, typeof(T)) + " to " + ConfigValue.Write(MaxValue, typeof(T));
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public virtual T[] AcceptableValues { get; }

        public AcceptableValueList(params T[] acceptableValues) : base(typeof(T))
        {
            if (acceptableValues == null || acceptableValues.Length == 0) throw new ArgumentException("The list of values is empty.");
            AcceptableValues = acceptableValues;
        }

        public override object Clamp(object value) => IsValid(value) ? value : AcceptableValues[0];

        public override bool IsValid(object value) => value is T v && AcceptableValues.Any(x => x.Equals(v));

        public override string ToDescriptionString() =>
            "# Acceptable values: " + string.Join(", ", AcceptableValues.Select(x => ConfigValue.Write(x, typeof(T))));
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType,
            object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            Description = description ?? ConfigDescription.Empty;
            DefaultValue = ClampValue(defaultValue);
        }

        public string GetSerializedValue() => ConfigValue.Write(BoxedValue, SettingType);

        /// <summary>
        /// Unlike BepInEx, whose SetSerializedValue catches a parse failure and logs a warning,
        /// this stub lets the exception from ConfigValue.Read escape; Bind catches it and prints
        /// its own warning, and Reload drops it silently.
        /// </summary>
        public void SetSerializedValue(string value)
        {
            BoxedValue = ConfigValue.Read(value, SettingType);
        }

        protected object ClampValue(object value) =>
            Description?.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;

        protected void OnSettingChanged(object sender)
        {
            ConfigFile.OnSettingChanged(this);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        /// <summary>Raised when Value changes.</summary>
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description)
        {
            value = (T)DefaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                T clamped = (T)ClampValue(value);
                if (EqualityComparer<T>.Default.Equals(this.value, clamped)) return;
                this.value = clamped;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                OnSettingChanged(this);
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    /// <summary>Turns setting values into the text of the file and back (invariant culture).</summary>
    internal static class ConfigValue
    {
        public static bool Supports(Type type) =>
            type == typeof(string) || type == typeof(bool) || type.IsEnum || type.IsPrimitive || type == typeof(decimal);

        public static string Write(object value, Type type)
        {
            if (value == null) return "";
            if (type == typeof(string)) return Escape((string)value);
            if (type == typeof(bool)) return (bool)value ? "true" : "false";
            if (type.IsEnum) return value.ToString();
            if (value is IFormattable f) return f.ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }

        public static object Read(string text, Type type)
        {
            text = text ?? "";
            if (type == typeof(string)) return Unescape(text);
            if (type == typeof(bool)) return bool.Parse(text.Trim());
            if (type.IsEnum) return Enum.Parse(type, text.Trim(), true);
            return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
        }

        static string Escape(string s)
        {
            var sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        static string Unescape(string s)
        {
            if (s.IndexOf('\\') < 0) return s;
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c != '\\' || i + 1 >= s.Length) { sb.Append(c); continue; }
                char n = s[++i];
                switch (n)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    default: sb.Append(n); break;
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// One plug-in's settings file. Bind reads a value the file holds, or else takes the default;
    /// entries that the file lacked are written out at the next save. Lines keep the order they
    /// had in the file; new entries go at the end of their section, new sections at the end.
    /// </summary>
    public class ConfigFile
    {
        private sealed class Line
        {
            public ConfigDefinition Definition;
            public string Text;            // the value as the file holds it, for entries not bound yet
            public ConfigEntryBase Entry;
        }

        private readonly List<string> sectionOrder = new List<string>();
        private readonly Dictionary<string, List<Line>> sections = new Dictionary<string, List<Line>>(StringComparer.Ordinal);
        private readonly Dictionary<ConfigDefinition, Line> lines = new Dictionary<ConfigDefinition, Line>();
        private readonly BepInPlugin owner;
        private bool unsaved;
        private bool reading;   // values coming from the file don't write it back

        private static readonly List<ConfigFile> Open = new List<ConfigFile>();

        public string ConfigFilePath { get; }

        /// <summary>When true, setting an entry's Value writes the file.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            if (configPath == null) throw new ArgumentNullException(nameof(configPath));
            ConfigFilePath = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
            lock (Open)
            {
                // BepInEx itself has no such exit hook: its Bind saves the file at once when
                // SaveOnConfigSet is true, whereas this stub only marks a new entry unsaved and
                // writes it at the next Save or at process exit.
                if (Open.Count == 0) AppDomain.CurrentDomain.ProcessExit += (s, e) => SaveAllUnsaved();
                Open.Add(this);
            }
        }

        /// <summary>Writes every open file that has entries not written yet.</summary>
        internal static void SaveAllUnsaved()
        {
            ConfigFile[] all;
            lock (Open) all = Open.ToArray();
            foreach (ConfigFile f in all)
                if (f.unsaved) f.Save();
        }

        public int Count
        {
            get { lock (lines) return lines.Values.Count(l => l.Entry != null); }
        }

        public IEnumerable<ConfigDefinition> Keys
        {
            get { lock (lines) return lines.Values.Where(l => l.Entry != null).Select(l => l.Definition).ToList(); }
        }

        public bool ContainsKey(ConfigDefinition key)
        {
            lock (lines) return lines.TryGetValue(key, out Line l) && l.Entry != null;
        }

        public ConfigEntryBase this[ConfigDefinition key]
        {
            get
            {
                lock (lines)
                {
                    if (lines.TryGetValue(key, out Line l) && l.Entry != null) return l.Entry;
                    throw new KeyNotFoundException("No setting " + key + " is bound.");
                }
            }
        }

        public ConfigEntryBase this[string section, string key] => this[new ConfigDefinition(section, key)];

        public bool TryGetEntry<T>(ConfigDefinition configDefinition, out ConfigEntry<T> entry)
        {
            lock (lines)
            {
                entry = lines.TryGetValue(configDefinition, out Line l) ? l.Entry as ConfigEntry<T> : null;
                return entry != null;
            }
        }

        public bool TryGetEntry<T>(string section, string key, out ConfigEntry<T> entry) =>
            TryGetEntry(new ConfigDefinition(section, key), out entry);

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description = null) =>
            Bind(new ConfigDefinition(section, key), defaultValue,
                string.IsNullOrEmpty(description) ? null : new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription) =>
            Bind(new ConfigDefinition(section, key), defaultValue, configDescription);

        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!ConfigValue.Supports(typeof(T)))
                throw new ArgumentException("Settings of type " + typeof(T) + " aren't supported.");
            lock (lines)
            {
                if (lines.TryGetValue(configDefinition, out Line line) && line.Entry != null)
                {
                    if (line.Entry is ConfigEntry<T> same) return same;
                    // BepInEx casts the existing entry instead, so a type clash there surfaces as
                    // an InvalidCastException rather than this ArgumentException.
                    throw new ArgumentException("The setting " + configDefinition + " is already bound as "
                        + line.Entry.SettingType.Name + ", not " + typeof(T).Name + ".");
                }

                var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
                if (line == null)
                {
                    line = new Line { Definition = configDefinition };
                    Place(line);
                    unsaved = true;
                }
                else if (line.Text != null)
                {
                    reading = true;
                    try { entry.SetSerializedValue(line.Text); }
                    catch (Exception)
                    {
                        Console.WriteLine("[Warning:   BepInEx] Config value of setting \"" + configDefinition
                            + "\" could not be parsed and will be ignored. Reason: \"" + line.Text + "\" isn't a " + typeof(T).Name);
                    }
                    finally { reading = false; }
                }
                line.Entry = entry;
                line.Text = null;
                return entry;
            }
        }

        private void Place(Line line)
        {
            string section = line.Definition.Section;
            if (!sections.TryGetValue(section, out List<Line> list))
            {
                list = new List<Line>();
                sections.Add(section, list);
                sectionOrder.Add(section);
            }
            list.Add(line);
            lines[line.Definition] = line;
        }

        /// <summary>Reads the file again: values it holds replace those of bound entries.</summary>
        public void Reload()
        {
            lock (lines)
            {
                string section = null;
                foreach (string raw in File.ReadAllLines(ConfigFilePath))
                {
                    string text = raw.Trim();
                    if (text.Length == 0 || text.StartsWith("#")) continue;
                    if (text.StartsWith("[") && text.EndsWith("]"))
                    {
                        section = text.Substring(1, text.Length - 2).Trim();
                        continue;
                    }
                    int eq = text.IndexOf('=');
                    if (eq <= 0 || section == null || section.Length == 0) continue;
                    string key = text.Substring(0, eq).Trim();
                    string value = text.Substring(eq + 1).Trim();
                    if (key.Length == 0) continue;
                    var definition = new ConfigDefinition(section, key);
                    if (!lines.TryGetValue(definition, out Line line))
                    {
                        line = new Line { Definition = definition };
                        Place(line);
                    }
                    if (line.Entry == null) { line.Text = value; continue; }
                    reading = true;
                    try { line.Entry.SetSerializedValue(value); }
                    catch (Exception) { }
                    finally { reading = false; }
                }
            }
        }

        /// <summary>Writes the whole file: every bound entry with its description and default,
        /// and every value the file held for entries not bound.</summary>
        public void Save()
        {
            lock (lines)
            {
                var sb = new StringBuilder();
                if (owner != null)
                {
                    sb.Append("## Settings file was created by plugin ").Append(owner.Name).Append(" v").Append(owner.Version).Append('\n');
                    sb.Append("## Plugin GUID: ").Append(owner.GUID).Append('\n');
                    sb.Append('\n');
                }
                // Sections are written in the order they were first read or bound; BepInEx sorts
                // them by name when it saves.
                foreach (string section in sectionOrder)
                {
                    sb.Append('[').Append(section).Append("]\n\n");
                    foreach (Line line in sections[section])
                    {
                        if (line.Entry == null)
                        {
                            sb.Append(line.Definition.Key).Append(" = ").Append(line.Text).Append("\n\n");
                            continue;
                        }
                        ConfigEntryBase e = line.Entry;
                        // BepInEx writes description lines with a "## " prefix; this stub uses "#
                        // ", the same as the setting-type and default lines.
                        foreach (string d in e.Description.Description.Split('\n'))
                            if (d.Trim().Length > 0) sb.Append("# ").Append(d.TrimEnd('\r')).Append('\n');
                        sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                        sb.Append("# Default value: ").Append(ConfigValue.Write(e.DefaultValue, e.SettingType)).Append('\n');
                        if (e.Description.AcceptableValues != null)
                            sb.Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                        else if (e.SettingType.IsEnum)
                            sb.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(e.SettingType))).Append('\n');
                        sb.Append(line.Definition.Key).Append(" = ").Append(e.GetSerializedValue()).Append("\n\n");
                    }
                }
                string dir = Path.GetDirectoryName(ConfigFilePath);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(ConfigFilePath, sb.ToString());
                unsaved = false;
            }
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            // BepInEx also raises the file's SettingChanged event here; this stub's ConfigFile has
            // no such event, so only the entry's own SettingChanged fires.
            if (reading) return;
            if (SaveOnConfigSet) Save();
            else unsaved = true;
        }
    }
}
