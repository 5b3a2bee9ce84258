// Stand-in for BepInEx, the plugin loader: the plugin attribute, BaseUnityPlugin with its config file and
// its DLL's location, and a config file read as BepInEx writes it. Only the members UnlockHints and a host use.
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Name and Version are ignored here; BepInEx keeps both on the attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }

        public string GUID { get; }
    }

    public class PluginInfo
    {
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new ConfigFile(Path.Combine("BepInEx", "config", guid + ".cfg"));
            Info = new PluginInfo { Location = GetType().Assembly.Location };
        }

        public ConfigFile Config { get; }
        public PluginInfo Info { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        private readonly Dictionary<string, object> entries = new Dictionary<string, object>();

        // reads the values saved under "[section]" as "key = value"
        public ConfigFile(string path)
        {
            string section = null;
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith("[") && trimmed.EndsWith("]")) section = trimmed.Substring(1, trimmed.Length - 2);
                else if (trimmed.Contains("=")) saved[section + "." + trimmed.Split('=')[0].Trim()] = trimmed.Substring(trimmed.IndexOf('=') + 1).Trim();
            }
        }

        // the saved value, else the default; binding a key again gives the same entry
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string id = section + "." + key;
            if (!entries.TryGetValue(id, out object entry))
                entries[id] = entry = new ConfigEntry<T> { Value = saved.TryGetValue(id, out string value) ? (T)Convert.ChangeType(value, typeof(T)) : defaultValue };
            return (ConfigEntry<T>)entry;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}
