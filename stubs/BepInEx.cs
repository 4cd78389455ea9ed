// Stand-in for the BepInEx mod loader (BepInEx, .Configuration, .Logging, .Bootstrap): plugin
// attributes, paths, the config file, console logging and the Chainloader that starts plugins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2,
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public static class Paths
    {
        public static string PluginPath { get; set; } = Path.Combine("BepInEx", "plugins");
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public sealed class PluginInfo
    {
        public PluginInfo(BepInPlugin metadata, string location)
        {
            Metadata = metadata;
            Location = location;
        }

        public BepInPlugin Metadata { get; }
        public string Location { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>()!;
            Info = Chainloader.PluginInfos[metadata.GUID];
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"));
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();

        /// <summary>Adds every [BepInPlugin] class in the DLLs under Paths.PluginPath to one manager object.</summary>
        public static void Start()
        {
            var manager = new GameObject("BepInEx_Manager");
            // Only DLLs directly in this folder are searched, and dependencies are neither checked
            // nor used for ordering, unlike BepInEx, which also searches subfolders and orders and
            // checks plugins by their BepInDependency attributes.
            foreach (var file in Directory.GetFiles(Paths.PluginPath, "*.dll"))
            {
                Type[] types;
                try
                {
                    types = Assembly.Load(AssemblyName.GetAssemblyName(file)).GetTypes();
                }
                catch (Exception ex) when (ex is BadImageFormatException or FileNotFoundException or ReflectionTypeLoadException)
                {
                    continue;
                }

                foreach (var type in types.Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t)))
                {
                    if (type.GetCustomAttribute<BepInPlugin>() is { } metadata)
                    {
                        PluginInfos[metadata.GUID] = new PluginInfo(metadata, file);
                        manager.AddComponent(type);
                    }
                }
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, string description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        public abstract string SerializedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(string section, string key, T value, string description)
            : base(section, key, description) => Value = value;

        /// <summary>
        /// Setting Value here only changes memory and writes nothing to disk, unlike BepInEx, whose
        /// ConfigFile by default saves the file on each change.
        /// </summary>
        public T Value { get; set; }
        public override string SerializedValue =>
            Value is bool flag ? (flag ? "true" : "false") : Convert.ToString(Value, CultureInfo.InvariantCulture)!;
    }

    /// <summary>
    /// An ini file: "[Section]" lines, then "Key = value" lines with "#" comments. The saved values
    /// are read once, and each Bind writes the file back with every entry bound so far.
    /// </summary>
    public sealed class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string Section, string Key), string> _saved = new();
        private readonly List<ConfigEntryBase> _entries = new();

        public ConfigFile(string configPath)
        {
            _path = configPath;
            if (!File.Exists(configPath))
            {
                return;
            }

            var section = string.Empty;
            foreach (var line in File.ReadAllLines(configPath).Select(l => l.Trim()))
            {
                var separator = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line[1..^1];
                }
                else if (!line.StartsWith("#") && separator > 0)
                {
                    _saved[(section, line[..separator].Trim())] = line[(separator + 1)..].Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Saved text that does not convert to T throws here, unlike BepInEx, which logs a
            // warning and keeps the default value.
            var value = _saved.TryGetValue((section, key), out var text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            var entry = new ConfigEntry<T>(section, key, value, description);
            // Binding the same section and key again adds a second entry, unlike BepInEx, which
            // returns the entry that is already bound.
            _entries.Add(entry);
            Save();
            return entry;
        }

        private void Save()
        {
            var lines = new List<string>();
            foreach (var group in _entries.GroupBy(e => e.Section))
            {
                lines.Add($"[{group.Key}]");
                lines.Add(string.Empty);
                foreach (var entry in group)
                {
                    lines.Add($"## {entry.Description}");
                    lines.Add($"{entry.Key} = {entry.SerializedValue}");
                    lines.Add(string.Empty);
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
            File.WriteAllLines(_path, lines);
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
    }
}
