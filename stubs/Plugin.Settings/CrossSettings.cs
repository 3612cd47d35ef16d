// Stand-in for Xam.Plugins.Settings (Plugin.Settings.CrossSettings): settings kept across runs, one
// JSON file per store in the app's data folder (Environment.SpecialFolder.ApplicationData).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    /// <summary>
    /// Keeps each settings store as a JSON file named after fileName ("settings" when none is
    /// given) in a Settings folder under ApplicationData, read afresh on every call and rewritten
    /// whole on each change, all under one lock; unlike Xam.Plugins.Settings on a device, which
    /// keeps values in the platform's preferences (SharedPreferences on Android), nothing here
    /// touches those preferences.
    /// </summary>
    public static class CrossSettings
    {
        private static readonly ISettings current = new FileSettings();

        public static ISettings Current
        {
            get { return current; }
        }

        /// <summary>
        /// Each store is the file "&lt;name&gt;.json" under ApplicationData/Settings, read on each call, so a
        /// value written in one run is there in the next.
        /// </summary>
        private sealed class FileSettings : ISettings
        {
            private const string DefaultStore = "settings";
            private readonly object sync = new object();

            public T GetValueOrDefault<T>(string key, T defaultValue, string fileName = null)
            {
                lock (sync)
                {
                    return Load(fileName).TryGetValue(key, out var value) ? value.Deserialize<T>() : defaultValue;
                }
            }

            public bool AddOrUpdateValue<T>(string key, T value, string fileName = null)
            {
                lock (sync)
                {
                    var store = Load(fileName);
                    var element = JsonSerializer.SerializeToElement(value);
                    if (store.TryGetValue(key, out var old) && old.GetRawText() == element.GetRawText())
                    {
                        return false;
                    }
                    store[key] = element;
                    Save(fileName, store);
                    return true;
                }
            }

            public bool Contains(string key, string fileName = null)
            {
                lock (sync)
                {
                    return Load(fileName).ContainsKey(key);
                }
            }

            public void Remove(string key, string fileName = null)
            {
                lock (sync)
                {
                    var store = Load(fileName);
                    if (store.Remove(key))
                    {
                        Save(fileName, store);
                    }
                }
            }

            public void Clear(string fileName = null)
            {
                lock (sync)
                {
                    Save(fileName, new Dictionary<string, JsonElement>());
                }
            }

            private static string PathOf(string fileName)
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Settings");
                return Path.Combine(folder, (string.IsNullOrEmpty(fileName) ? DefaultStore : fileName) + ".json");
            }

            private static Dictionary<string, JsonElement> Load(string fileName)
            {
                var path = PathOf(fileName);
                return File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                    : new Dictionary<string, JsonElement>();
            }

            private static void Save(string fileName, Dictionary<string, JsonElement> store)
            {
                var path = PathOf(fileName);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(store));
            }
        }
    }
}
