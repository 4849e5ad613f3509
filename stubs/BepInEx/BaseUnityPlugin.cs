// Stand-in for the BepInEx plugin loader's API (BepInEx, BepInEx.Configuration): a plugin knows its
// metadata, its DLL's location, a logger writing to the console and an in-memory config.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
        public string Location;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ManualLogSource Logger { get; }
        public Configuration.ConfigFile Config { get; } = new Configuration.ConfigFile();

        protected BaseUnityPlugin()
        {
            Info = new PluginInfo { Metadata = GetType().GetCustomAttribute<BepInPlugin>(), Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(Info.Metadata.Name);
        }
    }

    public class ManualLogSource
    {
        private readonly string sourceName;
        public ManualLogSource(string sourceName) => this.sourceName = sourceName;
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        private void Log(string level, object data) => Console.WriteLine("[" + level + ":" + sourceName + "] " + data);
    }

    public static class Utility
    {
        public static bool IsNullOrWhiteSpace(string self) => self == null || self.Trim().Length == 0;
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        /// <summary>
        /// Entries live only in memory and the description is ignored in this stub. BepInEx instead
        /// keeps entries with their descriptions in the plugin's .cfg file.
        /// </summary>
        private readonly Dictionary<(string, string), object> entries = new Dictionary<(string, string), object>();

        /// <summary>
        /// The entry of a section and key is made once, with the first default given.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (!entries.TryGetValue((section, key), out var entry))
                entries[(section, key)] = entry = new ConfigEntry<T> { Value = defaultValue };
            return (ConfigEntry<T>)entry;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}
