/*
 * Stand-in for BepInEx.Configuration: a ConfigFile reads its .cfg file when created, binds typed
 * entries to it and writes it back, every bound entry with its description and value, whenever an
 * entry is bound or set. Values are written and read in the invariant culture.
 */
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    public sealed record ConfigDefinition(string Section, string Key);

    public sealed class ConfigDescription(string description, AcceptableValueBase? acceptableValues = null)
    {
        public string Description { get; } = description;
        public AcceptableValueBase? AcceptableValues { get; } = acceptableValues;
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);

        public abstract string ToDescriptionString();
    }

    /// <summary>Keeps a value to its list: one that is not in it becomes the list's first.</summary>
    public sealed class AcceptableValueList<T>(params T[] acceptableValues) : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; } = acceptableValues;

        public override object Clamp(object value) =>
            value is T item && AcceptableValues.Contains(item) ? item : AcceptableValues[0];

        public override string ToDescriptionString() =>
            "# Acceptable values: " + string.Join(", ", AcceptableValues);
    }

    public abstract class ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType,
        object defaultValue, ConfigDescription description)
    {
        public ConfigFile ConfigFile { get; } = file;
        public ConfigDefinition Definition { get; } = definition;
        public Type SettingType { get; } = settingType;
        public object DefaultValue { get; } = defaultValue;
        public ConfigDescription Description { get; } = description;

        public abstract object BoxedValue { get; set; }

        /// <summary>Raised after the value changed and the file was saved.</summary>
        public event EventHandler? SettingChanged;

        protected void OnSettingChanged()
        {
            ConfigFile.Save();
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue!, description) => _value = Clamp(defaultValue);

        public T Value
        {
            get => _value;
            // Every change saves the file here, with no switch; BepInEx saves on set only while
            // the file's SaveOnConfigSet is true, which it is by default.
            set
            {
                var clamped = Clamp(value);
                if (EqualityComparer<T>.Default.Equals(clamped, _value)) return;
                _value = clamped;
                OnSettingChanged();
            }
        }

        public override object BoxedValue
        {
            get => _value!;
            set => Value = (T)value;
        }

        internal void Load(T value) => _value = Clamp(value);

        private T Clamp(T value) =>
            Description.AcceptableValues is { } acceptable ? (T)acceptable.Clamp(value!) : value;
    }

    public sealed class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, string> _read = new();
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Read(File.ReadAllLines(configPath));
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        public ICollection<ConfigDefinition> Keys => _entries.Keys;

        public ConfigEntryBase this[ConfigDefinition key] => _entries[key];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var definition = new ConfigDefinition(section, key);
            if (_entries.TryGetValue(definition, out var bound)) return (ConfigEntry<T>)bound;

            var entry = new ConfigEntry<T>(this, definition, defaultValue, description);
            if (_read.TryGetValue(definition, out var text))
            {
                // An unreadable value keeps the default silently in this stub, whereas BepInEx
                // logs a warning that the value could not be parsed and will be ignored.
                try { entry.Load((T)TomlTypeConverter.ConvertToValue(text, typeof(T))); }
                catch (FormatException) { }
            }

            _entries[definition] = entry;
            Save();
            return entry;
        }

        /// <summary>
        /// Only bound entries are written here, so a value read from the file but never bound is
        /// lost at the next save; BepInEx keeps such orphaned entries and writes them back. The
        /// file also gets no header line naming the plugin, unlike BepInEx's.
        /// </summary>
        public void Save()
        {
            var text = new StringBuilder();
            foreach (var section in _entries.Values.GroupBy(entry => entry.Definition.Section))
            {
                text.Append('[').Append(section.Key).Append("]\n");
                foreach (var entry in section)
                {
                    text.Append('\n');
                    foreach (var line in entry.Description.Description.Split('\n'))
                        text.Append("## ").Append(line).Append('\n');
                    text.Append("# Setting type: ").Append(entry.SettingType.Name).Append('\n');
                    text.Append("# Default value: ").Append(TomlTypeConverter.ConvertToString(entry.DefaultValue)).Append('\n');
                    if (entry.Description.AcceptableValues is { } acceptable)
                        text.Append(acceptable.ToDescriptionString()).Append('\n');
                    text.Append(entry.Definition.Key).Append(" = ")
                        .Append(TomlTypeConverter.ConvertToString(entry.BoxedValue)).Append('\n');
                }

                text.Append('\n');
            }

            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        private void Read(string[] lines)
        {
            var section = "";
            foreach (var raw in lines)
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#')) continue;
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line[1..^1].Trim();
                    continue;
                }

                var equals = line.IndexOf('=');
                if (equals > 0)
                    _read[new ConfigDefinition(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
            }
        }
    }

    /// <summary>Converts setting values to and from their text in the file, in the invariant culture.</summary>
    public static class TomlTypeConverter
    {
        public static string ConvertToString(object value) => value switch
        {
            bool flag => flag ? "true" : "false",
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString() ?? "",
        };

        public static object ConvertToValue(string value, Type valueType)
        {
            try
            {
                return valueType == typeof(string) ? value
                    : valueType == typeof(bool) ? bool.Parse(value)
                    : valueType.IsEnum ? Enum.Parse(valueType, value, true)
                    : Convert.ChangeType(value, valueType, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is not FormatException)
            {
                throw new FormatException($"'{value}' is not a {valueType.Name}", ex);
            }
        }
    }
}
