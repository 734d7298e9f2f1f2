// Replacement of Plugin.Settings: key/value settings kept in a file in the app's data folder (SpecialFolder.Personal), re-read on every access.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        bool GetValueOrDefault(string key, bool defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        long GetValueOrDefault(string key, long defaultValue);
        string GetValueOrDefault(string key, string defaultValue);
        Guid GetValueOrDefault(string key, Guid defaultValue);
        DateTime GetValueOrDefault(string key, DateTime defaultValue);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, long value);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, Guid value);
        bool AddOrUpdateValue(string key, DateTime value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    /// <summary>
    /// Values are stored as invariant strings in a JSON object; the folder is looked up on each
    /// access, so a fresh HOME gives fresh settings.
    /// </summary>
    internal class FileSettings : ISettings
    {
        private static readonly object Gate = new object();

        /// <summary>
        /// This stub keeps settings in one JSON file that is read, and rewritten whole, on every
        /// call; the plugin uses each platform's own preferences store.
        /// </summary>
        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "settings.json");

        private static Dictionary<string, string> Load()
            => File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        private static T Get<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (Gate)
                return Load().TryGetValue(key, out var text) && text != null ? parse(text) : defaultValue;
        }

        private static bool Set(string key, string value)
        {
            lock (Gate)
            {
                var values = Load();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                return true;
            }
        }

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);
        public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue, s => int.Parse(s, Inv));
        public long GetValueOrDefault(string key, long defaultValue) => Get(key, defaultValue, s => long.Parse(s, Inv));
        public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue, s => s);
        public Guid GetValueOrDefault(string key, Guid defaultValue) => Get(key, defaultValue, Guid.Parse);
        public DateTime GetValueOrDefault(string key, DateTime defaultValue) => Get(key, defaultValue, s => DateTime.Parse(s, Inv, DateTimeStyles.RoundtripKind));

        public bool AddOrUpdateValue(string key, bool value) => Set(key, value.ToString(Inv));
        public bool AddOrUpdateValue(string key, int value) => Set(key, value.ToString(Inv));
        public bool AddOrUpdateValue(string key, long value) => Set(key, value.ToString(Inv));
        public bool AddOrUpdateValue(string key, string value) => Set(key, value);
        public bool AddOrUpdateValue(string key, Guid value) => Set(key, value.ToString());
        public bool AddOrUpdateValue(string key, DateTime value) => Set(key, value.ToString("o", Inv));
    }
}
