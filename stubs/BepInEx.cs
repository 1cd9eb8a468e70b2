// Stands in for the plugin loader (BepInEx, BepInEx.Configuration): the plugin attribute, its paths,
// the base plugin class and the settings file that a plugin binds its entries in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public readonly string GUID;

        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    public static class Paths
    {
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        // The settings file is named after the GUID of the class's BepInPlugin.
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        private readonly List<(string section, string text)> bound = new List<(string, string)>();

        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string s = line.Trim();
                int eq = s.IndexOf('=');
                if (s.StartsWith("[")) section = s.Trim('[', ']');
                else if (eq > 0 && !s.StartsWith("#")) saved[section + "." + s.Substring(0, eq).Trim()] = s.Substring(eq + 1).Trim();
            }
        }

        // Takes the file's value, else the default, and writes back every entry bound so far.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            if (saved.TryGetValue(section + "." + key, out string text))
            {
                try
                {
                    entry.Value = (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                    // A value that doesn't parse keeps the default.
                }
            }
            bound.Add((section, $"## {description}\n{key} = {Convert.ToString(entry.Value, CultureInfo.InvariantCulture)}\n"));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, bound.GroupBy(b => b.section).Select(g => $"[{g.Key}]\n\n" + string.Join("\n", g.Select(b => b.text))));
            return entry;
        }
    }
}
