// Stand-in for BepInEx 5 (BepInEx, BepInEx.Configuration, BepInEx.Logging), the plug-in loader.
// Not BepInEx: only the members NexusRoles calls. ConfigFile reads its .cfg file when it is made
// and writes it on Save and on each new Bind; Paths.ConfigPath is where the host keeps it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute
    {
        /// <summary>
        /// Version is kept as the given string; BepInEx parses it into a System.Version.
        /// </summary>
        public string GUID { get; } = GUID;
        public string Name { get; } = Name;
        public string Version { get; } = Version;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        /// <summary>
        /// Both constructors drop their arguments; BepInEx keeps the dependency's GUID and flags on
        /// the attribute.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }

        public BepInDependency(string DependencyGUID, string MinimumDependencyVersion) { }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), false, info);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();

        /// <summary>What the file's text becomes on load.</summary>
        internal virtual object ClampLoaded(object value) => Clamp(value);
    }

    public class AcceptableValueList<T>(params T[] acceptableValues) : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; } = acceptableValues;
        public override object Clamp(object value) => AcceptableValues.Contains((T)value) ? value : AcceptableValues[0];
        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues);

        /// <summary>A text outside the list is kept as written, so that the plug-in's own rules
        /// can mend it.</summary>
        internal override object ClampLoaded(object value) => value;
    }

    /// <summary>
    /// There is no check on the bounds here; BepInEx throws an ArgumentException when minValue is
    /// not below maxValue.
    /// </summary>
    public class AcceptableValueRange<T>(T minValue, T maxValue) : AcceptableValueBase where T : IComparable
    {
        public override object Clamp(object value) =>
            minValue.CompareTo(value) > 0 ? minValue : maxValue.CompareTo(value) < 0 ? maxValue : value;

        public override string ToDescriptionString() => $"# Acceptable value range: From {minValue} to {maxValue}";
    }

    public class ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
    {
        public string Description { get; } = description;
        public AcceptableValueBase AcceptableValues { get; } = acceptableValues;
    }

    public abstract class ConfigEntryBase(string section, string key, object defaultValue, ConfigDescription description)
    {
        public string Section { get; } = section;
        public string Key { get; } = key;
        public object DefaultValue { get; } = defaultValue;
        public ConfigDescription Description { get; } = description ?? new ConfigDescription("");
        public abstract object BoxedValue { get; }

        internal static string Write(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        internal static object Read(string text, Type type) =>
            type.IsEnum ? Enum.Parse(type, text.Trim(), true) : Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, defaultValue, description)
        {
            Value = defaultValue;
        }

        public override object BoxedValue => Value;

        /// <summary>Kept inside the acceptable values on every set.</summary>
        public T Value
        {
            get => value;
            // Setting Value neither raises an event nor saves here. BepInEx raises SettingChanged
            // and, with SaveOnConfigSet on by default, writes the file.
            set => this.value = Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }

        internal void Load(string text)
        {
            object loaded = Read(text, typeof(T));
            // A loaded list value outside the list stays as it is here. BepInEx loads through the
            // clamped setter, which turns such a value into the first acceptable value.
            value = (T)(Description.AcceptableValues?.ClampLoaded(loaded) ?? loaded);
        }
    }

    public class ConfigFile
    {
        private readonly BepInPlugin owner;
        private readonly Dictionary<(string, string), string> saved = new();
        private readonly List<ConfigEntryBase> entries = new();

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = configPath;
            owner = ownerMetadata;
            string section = "";
            foreach (string line in File.Exists(configPath) ? File.ReadAllLines(configPath) : Array.Empty<string>())
            {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    section = text[1..^1];
                }
                else if (!text.StartsWith("#") && text.Contains('='))
                {
                    int split = text.IndexOf('=');
                    saved[(section, text[..split].Trim())] = text[(split + 1)..].Trim();
                }
            }
            if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            // Binding the same section and key twice adds a second entry here; BepInEx returns the
            // entry already bound.
            ConfigEntry<T> entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            if (saved.TryGetValue((section, key), out string text))
            {
                try
                {
                    entry.Load(text);
                }
                catch (Exception e) when (e is FormatException or ArgumentException or InvalidCastException or OverflowException)
                {
                    // A value that does not parse keeps the default, as the loader does.
                }
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            StringBuilder text = new StringBuilder();
            if (owner != null)
            {
                text.AppendLine($"## Settings file was created by plugin {owner.Name} v{owner.Version}");
                text.AppendLine($"## Plugin GUID: {owner.GUID}");
            }
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Section))
            {
                text.AppendLine().AppendLine($"[{section.Key}]");
                foreach (ConfigEntryBase entry in section)
                {
                    text.AppendLine().AppendLine("## " + entry.Description.Description);
                    text.AppendLine("# Setting type: " + entry.DefaultValue.GetType().Name);
                    text.AppendLine("# Default value: " + ConfigEntryBase.Write(entry.DefaultValue));
                    if (entry.Description.AcceptableValues != null)
                    {
                        text.AppendLine(entry.Description.AcceptableValues.ToDescriptionString());
                    }
                    text.AppendLine($"{entry.Key} = {ConfigEntryBase.Write(entry.BoxedValue)}");
                }
            }
            // Lines read from the file that no entry is bound to are written back as they were.
            foreach (IGrouping<string, KeyValuePair<(string, string), string>> section in
                saved.Where(line => !entries.Exists(e => (e.Section, e.Key) == line.Key)).GroupBy(line => line.Key.Item1))
            {
                text.AppendLine().AppendLine($"[{section.Key}]");
                foreach (KeyValuePair<(string, string), string> line in section)
                {
                    text.AppendLine($"{line.Key.Item2} = {line.Value}");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        /// <summary>
        /// Messages go straight to the console here; BepInEx passes them to its registered log
        /// listeners.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
    }
}
