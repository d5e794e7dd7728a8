// Stand-in for the BepInEx mod loader: the plug-in base class and attributes, the Chainloader that
// loads a plug-in assembly, config files kept as plain text, and console logging.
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
    public class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
        }
    }

    public static class Paths
    {
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public string ProcessName { get; }
        public BepInProcess(string ProcessName) { this.ProcessName = ProcessName; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// Loads the [BepInPlugin] class of an assembly onto a new GameObject (Awake runs now, Start on
        /// the next frame); null when a hard dependency is not loaded.
        /// </summary>
        public static BaseUnityPlugin Load(Assembly assembly)
        {
            var type = assembly.GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
            var meta = type.GetCustomAttribute<BepInPlugin>();
            var missing = type.GetCustomAttributes<BepInDependency>()
                .Where(d => d.Flags == BepInDependency.DependencyFlags.HardDependency && !PluginInfos.ContainsKey(d.DependencyGUID))
                .Select(d => d.DependencyGUID).ToList();
            if (missing.Count > 0)
            {
                Console.WriteLine($"[Error  :BepInEx] {meta.Name} needs {string.Join(", ", missing)}; not loaded");
                return null;
            }
            PluginInfos[meta.GUID] = new PluginInfo { Metadata = meta };
            return (BaseUnityPlugin)new GameObject(meta.Name).AddComponent(type);
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>Lines of "[section] key = value"; read when created, written whenever a value is set.</summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            foreach (var line in File.ReadAllLines(path))
            {
                int at = line.IndexOf(" = ", StringComparison.Ordinal);
                if (at > 0) values[line.Substring(0, at)] = line.Substring(at + 3);
            }
        }

        /// <summary>
        /// The description is ignored, and every call returns a new entry. BepInEx instead writes
        /// the description into the file and returns the existing entry when a section and key are
        /// bound again.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            string name = $"[{section}] {key}";
            var value = values.TryGetValue(name, out var text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            return new ConfigEntry<T>(this, name, value);
        }

        internal void Save(string name, object value)
        {
            values[name] = Convert.ToString(value, CultureInfo.InvariantCulture);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Each entry is written as one "[section] key = value" line. BepInEx writes a
            // "[section]" header line with "key = value" lines beneath it instead.
            File.WriteAllLines(path, values.Select(kv => kv.Key + " = " + kv.Value));
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        private readonly string name;
        private T value;

        internal ConfigEntry(ConfigFile file, string name, T value) { this.file = file; this.name = name; this.value = value; }

        public T Value
        {
            get => value;
            set { this.value = value; file.Save(name, value); }
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string source;
        public ManualLogSource(string source) { this.source = source; }

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{source}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{source}] {data}");
    }
}
