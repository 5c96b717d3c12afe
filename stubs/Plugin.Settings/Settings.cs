// Stand-in for Plugin.Settings (not served by any registry): the phone's app preferences. Values are
// kept in settings.json in the phone storage folder (GARTAVAN_DEVICE_DIR) and read from it on every
// call, so they persist across restarts as a phone's preferences do.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// Key-value preferences of the app.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// The stored value, or <paramref name="defaultValue"/> when the key has none.
        /// </summary>
        string GetValueOrDefault(string key, string defaultValue);

        /// <summary>
        /// Stores the value; a null value removes the key. True when the stored value changed.
        /// </summary>
        bool AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    /// <summary>
    /// Preferences of the stand-in phone, in a JSON file.
    /// </summary>
    public class SettingsImplementation : ISettings
    {
        private const string FileName = "settings.json";

        private static readonly object Gate = new object();

        public string GetValueOrDefault(string key, string defaultValue)
        {
            lock (Gate)
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            lock (Gate)
            {
                var values = Load();
                var had = values.TryGetValue(key, out var old);
                if (value == null)
                {
                    if (!had)
                    {
                        return false;
                    }

                    values.Remove(key);
                }
                else
                {
                    if (had && old == value)
                    {
                        return false;
                    }

                    values[key] = value;
                }

                var file = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, JsonConvert.SerializeObject(values, Formatting.Indented));
                return true;
            }
        }

        private static string FilePath
        {
            get
            {
                var deviceDir = Environment.GetEnvironmentVariable("GARTAVAN_DEVICE_DIR");
                if (string.IsNullOrEmpty(deviceDir))
                {
                    deviceDir = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", ".gartavan", "device");
                }

                return Path.Combine(deviceDir, FileName);
            }
        }

        private static Dictionary<string, string> Load()
        {
            var file = FilePath;
            if (!File.Exists(file))
            {
                return new Dictionary<string, string>();
            }

            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
                ?? new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossSettings
    {
        private static readonly ISettings current = new SettingsImplementation();

        public static ISettings Current => current;
    }
}
