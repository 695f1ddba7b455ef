// Stand-in for BepInEx 5, which can't be had here: the plugin attribute, the plugin base class set
// up before Awake, a settings file under BepInEx/config and a console log. Only the members that
// SmoothFishing calls. Not BepInEx's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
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

    public sealed class PluginInfo
    {
        /// <summary>The plugin assembly's file.</summary>
        public string Location { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>Info, Logger and Config are ready before Awake, as BepInEx has them.</summary>
        protected BaseUnityPlugin()
        {
            BepInPlugin meta = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", meta.GUID + ".cfg"));
        }

        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here only stores it. In BepInEx the setter also raises SettingChanged and,
        /// with SaveOnConfigSet on by default, saves the file.
        /// </summary>
        public T Value { get; set; }
    }

    /// <summary>"[Section]" headers and "Key = Value" lines; "#" starts a comment line.</summary>
    public sealed class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _read = new Dictionary<string, string>();
        private readonly List<(string Section, string Key, string Description, string Default, Func<string> Value)> _bound =
            new List<(string, string, string, string, Func<string>)>();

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
                else if (!line.StartsWith("#") && eq > 0)
                    _read[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>The file's value where it parses, else the default; then the file is saved.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = new ConfigEntry<T> { Value = defaultValue };
            if (_read.TryGetValue(section + "." + key, out string text))
            {
                try
                {
                    entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                }
            }
            // Binding the same section and key twice adds a second entry and writes the key twice.
            // BepInEx instead returns the entry already bound with that type.
            _bound.Add((section, key, description, Text(defaultValue), () => Text(entry.Value)));
            Save();
            return entry;
        }

        private static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        private void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var section in _bound.GroupBy(b => b.Section))
            {
                sb.Append("\n[" + section.Key + "]\n");
                foreach (var b in section)
                    sb.Append("\n## " + b.Description + "\n# Default value: " + b.Default + "\n" + b.Key + " = " + b.Value() + "\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, sb.ToString().TrimStart());
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _source;

        public ManualLogSource(string sourceName)
        {
            _source = sourceName;
        }

        public void LogDebug(object data) => Write("Debug", data);
        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        /// <summary>
        /// Every level, Debug included, goes straight to the console here. In BepInEx, log
        /// listeners and their level filters decide what is shown.
        /// </summary>
        private void Write(string level, object data) => Console.WriteLine("[" + level + ":" + _source + "] " + data);
    }
}
