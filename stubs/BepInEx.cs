// Stand-in for the mod loader (BepInEx): the plug-in attribute and base class, the config file
// and the log. Loading a plug-in as the loader does is adding it to a new GameObject.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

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

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; }
    }
}

namespace BepInEx.Configuration
{
    // A .cfg file of [sections] and "key = value" lines, each bound setting with its description.
    public sealed class ConfigFile
    {
        private sealed class Setting
        {
            public string Section, Key, Value, Description;
        }

        private readonly List<Setting> _settings = new List<Setting>();

        private readonly string _path;

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (eq > 0 && line[0] != '#')
                    _settings.Add(new Setting { Section = section, Key = line.Substring(0, eq).Trim(), Value = line.Substring(eq + 1).Trim() });
            }
        }

        // A value in the file is read back; one that is not there is written with its default.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var setting = _settings.Find((s) => s.Section == section && s.Key == key);
            bool missing = setting == null;
            if (missing)
            {
                setting = new Setting { Section = section, Key = key, Value = ConfigEntry<T>.Format(defaultValue) };
                _settings.Add(setting);
            }
            setting.Description = description;
            if (missing) Save();
            return new ConfigEntry<T>(setting.Value, defaultValue);
        }

        private void Save()
        {
            var sb = new StringBuilder();
            foreach (string section in _settings.Select((s) => s.Section).Distinct())
            {
                sb.Append('[').Append(section).Append("]\n");
                foreach (var s in _settings.Where((s) => s.Section == section))
                {
                    sb.Append('\n');
                    if (s.Description != null) sb.Append("## ").Append(s.Description).Append('\n');
                    sb.Append(s.Key).Append(" = ").Append(s.Value).Append('\n');
                }
                sb.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, sb.ToString());
        }
    }

    public sealed class ConfigEntry<T>
    {
        internal ConfigEntry(string text, T defaultValue)
        {
            // A value the file holds that does not parse falls back to the default.
            try
            {
                Value = typeof(T).IsEnum
                    ? (T)Enum.Parse(typeof(T), text, true)
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception) { Value = defaultValue; }
        }

        public T Value { get; set; }

        internal static string Format(T value)
        {
            return value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}

namespace BepInEx.Logging
{
    // Each line goes to the console with its level and source.
    public sealed class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string sourceName) { _name = sourceName; }

        public void LogInfo(object data) { Write("Info", data); }
        public void LogWarning(object data) { Write("Warning", data); }
        public void LogError(object data) { Write("Error", data); }
        public void LogDebug(object data) { Write("Debug", data); }

        private void Write(string level, object data)
        {
            System.Console.WriteLine("[" + level.PadRight(7) + ":" + _name + "] " + data);
        }
    }
}
