// Stand-in for BepInEx, the mod loader, which can't be had here: the plug-in attributes, the
// Chainloader that loads plug-ins, plug-in config files and the log, with only what the plug-ins use.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", meta.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        // Loads the plug-ins in the order given: each one's info is added, then it is created on a
        // GameObject, which runs its Awake.
        public static void Start(params Type[] plugins)
        {
            // BepInDependency attributes are not read in this stub, so plug-ins are not sorted by
            // them and a missing hard dependency doesn't stop a plug-in, unlike BepInEx, which
            // orders plug-ins by their dependencies and skips one whose hard dependency is absent;
            // each plug-in here also gets its own GameObject, where BepInEx puts all of them on
            // one manager object.
            foreach (Type type in plugins)
            {
                var meta = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
                var info = PluginInfos[meta.GUID] = new PluginInfo { Metadata = meta };
                info.Instance = (BaseUnityPlugin)new GameObject(meta.Name).AddComponent(type);
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase { }

    public class AcceptableValueRange<T> : AcceptableValueBase
    {
        /// <summary>
        /// The range is neither checked nor applied in this stub, so Value takes any number;
        /// BepInEx rejects a minimum that is not below the maximum and clamps each value set on the
        /// entry into the range.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public T MinValue { get; }
        public T MaxValue { get; }
    }

    public class AcceptableValueList<T> : AcceptableValueBase
    {
        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }
        public T[] AcceptableValues { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null) { Description = description; AcceptableValues = acceptableValues; }
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public object DefaultValue { get; internal set; }
        public abstract object BoxedValue { get; set; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        public event EventHandler SettingChanged;

        public T Value
        {
            get { return value; }
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue { get { return Value; } set { Value = (T)value; } }
    }

    // A plug-in's settings. Values written in its .cfg file ("[Section]", then "Key = value") replace
    // the defaults when the setting is bound.
    public class ConfigFile
    {
        private readonly Dictionary<string, ConfigEntryBase> entries = new Dictionary<string, ConfigEntryBase>();
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
                else if (eq > 0 && !line.StartsWith("#")) saved[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public ICollection<ConfigEntryBase> Values { get { return entries.Values; } }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            string id = section + "\n" + key;
            if (entries.TryGetValue(id, out ConfigEntryBase bound)) return (ConfigEntry<T>)bound;
            // Nothing is written back to the .cfg in this stub; BepInEx, which saves on set by
            // default, writes the file when a new setting is bound.
            var entry = new ConfigEntry<T> { Section = section, Key = key, DefaultValue = defaultValue, Value = defaultValue };
            if (saved.TryGetValue(id, out string text))
                entry.Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            entries[id] = entry;
            return entry;
        }
    }
}

namespace BepInEx.Logging
{
    // Writes each line to standard output as BepInEx's console shows it: "[Level:Source] text".
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }

        public void LogInfo(object data) { Console.WriteLine("[Info   :{0}] {1}", SourceName, data); }
        public void LogWarning(object data) { Console.WriteLine("[Warning:{0}] {1}", SourceName, data); }
    }
}
