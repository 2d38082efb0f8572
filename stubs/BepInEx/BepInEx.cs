// Stand-in for the BepInEx plug-in loader (not its code): the plug-in attributes and a Config
// that reads and writes BepInEx/config/<plugin GUID>.cfg under the working folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        /// <summary>
        /// Name and Version are dropped here; BepInEx keeps them as the plug-in's metadata.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        /// <summary>
        /// Both arguments are ignored here; BepInEx uses them to order loading and to skip plug-ins
        /// whose hard dependencies are missing.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        ConfigFile config;
        protected ConfigFile Config => config ?? (config = new ConfigFile(Path.Combine("BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg")));
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>();

        public ConfigFile(string path)
        {
            this.path = path;
            string section = "";
            if (File.Exists(path))
                foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
                {
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (line.Contains("=") && !line.StartsWith("#"))
                        Section(section)[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
        }

        Dictionary<string, string> Section(string name) =>
            sections.TryGetValue(name, out var s) ? s : sections[name] = new Dictionary<string, string>();

        /// <summary>The saved value, or the default written to the file when there is none.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue)
        {
            var entry = new ConfigEntry<T>(this, section, key);
            entry.Value = Section(section).TryGetValue(key, out var saved) ? (T)Convert.ChangeType(saved, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            return entry;
        }

        internal void Set(string section, string key, object value)
        {
            Section(section)[key] = value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, sections.SelectMany(s => new[] { $"[{s.Key}]", "" }.Concat(s.Value.Select(kv => $"{kv.Key} = {kv.Value}")).Concat(new[] { "" })));
        }
    }

    public class ConfigEntry<T>
    {
        readonly ConfigFile file;
        readonly string section, key;
        T value;
        internal ConfigEntry(ConfigFile file, string section, string key)
        {
            this.file = file;
            this.section = section;
            this.key = key;
        }
        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                file.Set(section, key, value);
            }
        }
    }
}
