// Stand-in for Xam.Plugins.Settings: a key/value store kept in a JSON file in the stand-in
// device's folder (LANTEREX_DEVICE_DIR), read on every get and written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        /// <summary>
        /// Strings only here; the plugin also has overloads for numbers, bools, dates and Guids.
        /// </summary>
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        void Remove(string key, string fileName = null);
        void Clear(string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();
    }

    public class SettingsImplementation : ISettings
    {
        private static readonly object Lock = new object();

        private static string FilePath(string fileName) => Path.Combine(
            Environment.GetEnvironmentVariable("LANTEREX_DEVICE_DIR") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LanteRex"),
            "shared_prefs", (fileName ?? "settings") + ".json");

        public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
        {
            lock (Lock) return Read(fileName).TryGetValue(key, out var value) ? value : defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Change(fileName, values => values[key] = value);

        public void Remove(string key, string fileName = null) => Change(fileName, values => values.Remove(key));

        public void Clear(string fileName = null) => Change(fileName, values => values.Clear());

        private static bool Change(string fileName, Action<Dictionary<string, string>> change)
        {
            lock (Lock)
            {
                var values = Read(fileName);
                change(values);
                var path = FilePath(fileName);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Written aside and moved in, so a reader never sees a half-written file.
                File.WriteAllText(path + ".new", JsonConvert.SerializeObject(values));
                if (File.Exists(path))
                    File.Replace(path + ".new", path, null);
                else
                    File.Move(path + ".new", path);
                return true;
            }
        }

        private static Dictionary<string, string> Read(string fileName)
        {
            var path = FilePath(fileName);
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }
    }
}
