// Stand-in for the BepInEx plug-in loader: not the loader, only the members that the plug-in
// calls. The current folder plays the game's folder, so settings live in BepInEx/config/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name;

        /// <summary>
        /// The version argument is dropped here, while BepInEx keeps it on the attribute as its
        /// Version.
        /// </summary>
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
        }
    }

    public class PluginInfo
    {
        public string Location;
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", metadata.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName;

        public ManualLogSource(string sourceName) => SourceName = sourceName;

        /// <summary>
        /// Messages go straight to the console here, while BepInEx passes them on to its log
        /// listeners.
        /// </summary>
        public void LogInfo(object data) => Console.WriteLine($"[Info: {SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only changes memory, while in BepInEx setting a bound entry saves its
        /// config file by default.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        readonly string path;

        public ConfigFile(string path) => this.path = path;

        /// <summary>
        /// A value found under the section wins; one that does not parse keeps the default; a
        /// missing key is written under its section with its description and default.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            string current = null;
            int end = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    current = line.Trim('[', ']');
                }
                if (current != section)
                {
                    continue;
                }
                end = i + 1;
                int equals = line.IndexOf('=');
                if (equals > 0 && !line.StartsWith("#") && line[..equals].Trim() == key)
                {
                    try
                    {
                        entry.Value = (T)Convert.ChangeType(line[(equals + 1)..].Trim(), typeof(T), CultureInfo.InvariantCulture);
                    }
                    catch (Exception e) when (e is FormatException or OverflowException) { }
                    return entry;
                }
            }
            if (end < 0)
            {
                lines.Add($"[{section}]");
                end = lines.Count;
            }
            lines.InsertRange(end, new[] { "", $"## {description}", $"# Default value: {defaultValue}", $"{key} = {defaultValue}" });
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return entry;
        }
    }
}
