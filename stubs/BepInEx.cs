// Stand-in for the BepInEx mod loader: the plugin attribute, the plugin base class with its config
// file and logger. The host (the start) loads a plugin as BepInEx does: AddComponent, then Start.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        /// <summary>
        /// Version is accepted but not kept here; the BepInEx attribute keeps it as a Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            // The path is relative to the working directory here, whereas BepInEx builds it under
            // its own config folder path.
            Config = new ConfigFile(Path.Combine("BepInEx", "config", metadata.GUID + ".cfg"));
            Logger = new ManualLogSource(metadata.Name);
        }
    }
}

namespace BepInEx.Configuration
{
    // Reads "[section]" then "key = value" lines; a missing file is written with the defaults so a
    // user can edit it, and a value that does not parse keeps the default.
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            string section = "";
            foreach (string line in File.ReadAllLines(path))
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                    section = trimmed.Substring(1, trimmed.Length - 2);
                else if (trimmed.Contains('=') && !trimmed.StartsWith("#"))
                    values[section + "\n" + trimmed.Substring(0, trimmed.IndexOf('=')).Trim()] = trimmed.Substring(trimmed.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            if (values.TryGetValue(section + "\n" + key, out string text))
            {
                try
                {
                    entry.Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // A key that is missing is appended here with a one-line description, whereas
                // BepInEx rewrites the whole file in its own layout when it saves.
                File.AppendAllLines(path, new[] { "[" + section + "]", "# " + description, key + " = " + defaultValue, "" });
            }
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogWarning(object data)
        {
            Console.WriteLine("[Warning:" + sourceName + "] " + data);
        }

        public void LogError(object data)
        {
            Console.WriteLine("[Error  :" + sourceName + "] " + data);
        }
    }
}
