// Stand-in for BepInEx (IL2CPP flavour), the game's plug-in loader: only what the plug-in and stubs/Host call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// The real attribute also keeps the GUID and the version; this stub drops both.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) => Name = name;

        public string Name { get; }
    }

    public static class Paths
    {
        public static readonly string BepInExRootPath = Path.Combine(Environment.CurrentDirectory, "BepInEx");
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            Log = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()?.Name ?? GetType().Name);
            // BepInEx ties this ConfigFile to a .cfg file named by the plug-in's GUID; the stub's
            // has no file.
            Config = new ConfigFile();
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string name) => _name = name;

        /// <summary>
        /// BepInEx routes warnings to its log listeners; this stub writes them straight to standard
        /// error.
        /// </summary>
        public void LogWarning(object data) => Console.Error.WriteLine($"[Warning:{_name}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly Dictionary<string, ConfigEntryBase> _entries = new();

        // The same section and key give back the same entry.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (!_entries.TryGetValue(section + "." + key, out var entry))
                _entries[section + "." + key] = entry = new ConfigEntry<T>(defaultValue);
            return (ConfigEntry<T>)entry;
        }

        // "SECTION.KEY", as the host's config command names an entry.
        public ConfigEntryBase this[string path] => _entries.TryGetValue(path, out var e) ? e : null;
    }

    public abstract class ConfigEntryBase
    {
        public abstract void SetSerializedValue(string value);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        // The description only documents the config file, which this stand-in keeps in memory.
        internal ConfigEntry(T defaultValue) => _value = defaultValue;

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override void SetSerializedValue(string value)
            => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}
