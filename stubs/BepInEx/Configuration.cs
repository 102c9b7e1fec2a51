/*
 * Plain stand-in for the mod loader's configuration: a ConfigFile binds each option to
 * "[Section]" and "Key = value" in a .cfg file, writes it with its default and description on
 * first bind, reads the values a user edited there, and saves when a value is set. An
 * AcceptableValueList turns a value outside its list into the first listed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; }

        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }

        public override object Clamp(object value) =>
            value is T t && AcceptableValues.Any(v => v.Equals(t)) ? t : AcceptableValues[0];

        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues);
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key;
        internal ConfigDescription Description;
        internal abstract string DefaultText { get; }
        internal abstract string ValueText { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;
        internal T DefaultValue;

        internal ConfigEntry(ConfigFile file) { _file = file; }

        public T Value
        {
            get => _value;
            // In this stub, setting Value clamps the new value, stores it and rewrites the whole
            // file, but raises no change event. BepInEx's ConfigEntry raises SettingChanged when
            // the value changes.
            set
            {
                Load(value);
                _file.Save();
            }
        }

        internal void Load(T value) =>
            _value = Description?.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;

        internal override string DefaultText => ConfigFile.ToText(DefaultValue);
        internal override string ValueText => ConfigFile.ToText(_value);
    }

    public class ConfigFile
    {
        private readonly string _path;
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        private readonly Dictionary<(string, string), string> _fileValues = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            _path = configPath;
            if (File.Exists(_path))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(_path))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && line.Contains('='))
                        _fileValues[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>
        /// In this stub, binding the same section and key twice adds a second entry, so Save writes
        /// that key twice. BepInEx instead returns the entry that already exists.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var entry = new ConfigEntry<T>(this) { Section = section, Key = key, Description = configDescription, DefaultValue = defaultValue };
            T value = defaultValue;
            if (_fileValues.TryGetValue((section, key), out string text))
            {
                try { value = FromText<T>(text); }
                catch (FormatException) { }
            }
            entry.Load(value);
            _entries.Add(entry);
            Save();
            return entry;
        }

        internal static string ToText(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        private static T FromText<T>(string text) =>
            typeof(T) == typeof(bool) ? (T)(object)bool.Parse(text) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);

        /// <summary>
        /// In this stub, keys read from the file that nothing has bound are dropped on save.
        /// BepInEx writes such orphaned entries back. This stub also leaves out the "# Setting
        /// type" line that BepInEx writes for each entry.
        /// </summary>
        public void Save()
        {
            var sb = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section).OrderBy(g => g.Key))
            {
                sb.Append('[').Append(section.Key).AppendLine("]").AppendLine();
                foreach (ConfigEntryBase e in section)
                {
                    sb.Append("## ").AppendLine(e.Description?.Description);
                    if (e.Description?.AcceptableValues != null) sb.AppendLine(e.Description.AcceptableValues.ToDescriptionString());
                    sb.Append("# Default value: ").AppendLine(e.DefaultText);
                    sb.Append(e.Key).Append(" = ").AppendLine(e.ValueText).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, sb.ToString());
        }
    }
}
