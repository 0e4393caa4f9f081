// Stand-in for BepInEx: plug-in attributes, the config file and the chainloader's plug-in list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID;
        public DependencyFlags Flags;
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { DependencyGUID = guid; Flags = flags; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
        public BaseUnityPlugin Instance;
    }

    public static class Paths
    {
        /// <summary>BepInEx/config under the working directory.</summary>
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        ConfigFile config;
        public PluginInfo Info => Bootstrap.Chainloader.PluginInfos.Values.FirstOrDefault(p => p.Instance == this);

        /// <summary>The plug-in's config file, named after its GUID under the config folder.</summary>
        public ConfigFile Config => config ?? (config = new ConfigFile(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"), true));
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Lists a plug-in that is present without loading anything of it.</summary>
        public static void AddPlugin(string guid, string name) =>
            PluginInfos[guid] = new PluginInfo { Metadata = new BepInPlugin(guid, name, "1.0.0") };

        /// <summary>Loads a plug-in as BepInEx does: listed by its GUID, then added to the manager object, whose Awake runs.</summary>
        public static BaseUnityPlugin LoadPlugin(Type type)
        {
            var metadata = type.GetCustomAttribute<BepInPlugin>();
            var info = new PluginInfo { Metadata = metadata };
            PluginInfos[metadata.GUID] = info;
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            return info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        public string Section, Key;
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
    }

    public class ConfigDescription
    {
        public string Description;
        public ConfigDescription(string description) { Description = description; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition;
        public ConfigDescription Description;
        public object DefaultValue;
        public abstract object BoxedValue { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// A plain field in this stub: setting it neither saves the file nor raises a change event,
        /// unlike BepInEx, whose Value property does both.
        /// </summary>
        public T Value;
        public override object BoxedValue => Value;
    }

    /// <summary>A plain .cfg file: [Section] headers, "## description" comments and "Key = value" lines.</summary>
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> saved = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        /// <summary>
        /// saveOnInit is ignored in this stub: a missing file is first written by Bind, whereas
        /// BepInEx writes it at once when saveOnInit is true.
        /// </summary>
        public ConfigFile(string path, bool saveOnInit)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                    saved[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>
        /// Binding the same section and key again adds a second entry in this stub, whereas BepInEx
        /// returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition definition, T defaultValue, ConfigDescription description)
        {
            var entry = new ConfigEntry<T> { Definition = definition, Description = description, DefaultValue = defaultValue, Value = defaultValue };
            if (saved.TryGetValue((definition.Section, definition.Key), out string text))
            {
                try { entry.Value = (T)Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            entries.Add(entry);
            Save();
            return entry;
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var lines = new List<string>();
            foreach (var group in entries.GroupBy(e => e.Definition.Section))
            {
                lines.Add($"[{group.Key}]");
                lines.Add("");
                foreach (ConfigEntryBase e in group)
                {
                    lines.Add($"## {e.Description?.Description}");
                    lines.Add($"# Setting type: {e.BoxedValue.GetType().Name}");
                    lines.Add($"# Default value: {Format(e.DefaultValue)}");
                    lines.Add($"{e.Definition.Key} = {Format(e.BoxedValue)}");
                    lines.Add("");
                }
            }
            File.WriteAllLines(path, lines);
        }

        static string Format(object value) => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture).Replace("True", "true").Replace("False", "false");
    }
}
