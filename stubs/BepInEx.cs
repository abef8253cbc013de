// Stand-in for BepInEx, the mod loader (not the loader): the plug-in attributes, BaseUnityPlugin,
// a logger that prints to standard output and a config file under BepInEx/config/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// Version is dropped in this stub, unlike BepInEx, whose attribute keeps it as a Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        /// <summary>
        /// The dependency GUID is ignored in this stub, whereas BepInEx records it and uses it to
        /// order plug-in loading or hold a plug-in back.
        /// </summary>
        public BepInDependency(string DependencyGUID) { }
    }

    public sealed class PluginInfo
    {
        public string Location { get; internal set; } = string.Empty;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)GetType().GetCustomAttributes(typeof(BepInPlugin), false).Single();
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", metadata.GUID + ".cfg"));
            Info = new PluginInfo { Location = GetType().Assembly.Location };
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
        public PluginInfo Info { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _source;

        public ManualLogSource(string sourceName) { _source = sourceName; }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        public void LogDebug(object data) => Log("Debug", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level}: {_source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        internal ConfigEntry(T value) { Value = value; }

        /// <summary>
        /// Setting Value only stores it in this stub; in BepInEx it also raises SettingChanged and,
        /// by default, saves the config file.
        /// </summary>
        public T Value { get; set; }
    }

    /// <summary>An INI-style file: [Section] headers, "## description" comments and "Key = value"
    /// lines.</summary>
    public sealed class ConfigFile
    {
        private static readonly ManualLogSource Log = new("BepInEx");
        private readonly string _path;
        private readonly Dictionary<(string, string), string> _fileValues = new();
        private readonly List<(string Section, string Key, Func<string> Value, string Description)> _bound = new();

        public ConfigFile(string path)
        {
            _path = Path.GetFullPath(path);
            var section = string.Empty;
            foreach (var line in File.Exists(_path) ? File.ReadAllLines(_path) : Array.Empty<string>())
            {
                var text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]")) section = text.Substring(1, text.Length - 2);
                else if (!text.StartsWith("#") && text.Contains('='))
                {
                    var at = text.IndexOf('=');
                    _fileValues[(section, text.Substring(0, at).Trim())] = text.Substring(at + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var value = defaultValue;
            if (_fileValues.TryGetValue((section, key), out var text))
            {
                try
                {
                    value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
                {
                    Log.LogWarning($"{section}.{key}: '{text}' does not parse as {typeof(T).Name}; using the default {defaultValue}.");
                }
            }

            var entry = new ConfigEntry<T>(value);
            _bound.Add((section, key, () => Convert.ToString(entry.Value, CultureInfo.InvariantCulture)!, description));
            Save();
            return entry;
        }

        private void Save()
        {
            var file = new StringBuilder();
            foreach (var group in _bound.GroupBy(entry => entry.Section))
            {
                file.Append('[').Append(group.Key).AppendLine("]").AppendLine();
                foreach (var entry in group)
                {
                    // Only the description and the value are written, without the setting-type and
                    // default-value comment lines that BepInEx adds.
                    file.AppendLine($"## {entry.Description}").AppendLine($"{entry.Key} = {entry.Value()}").AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, file.ToString());
        }
    }
}
