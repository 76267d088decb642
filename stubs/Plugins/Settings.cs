// Stand-in for Plugin.Settings: a persistent key/value store (settings.json in the device's data folder), kept across restarts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;
using StandIns;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// The plugin's methods also take an optional fileName that picks a separate store; in this
    /// stub every key goes to the single settings.json.
    /// </summary>
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        long GetValueOrDefault(string key, long defaultValue);
        double GetValueOrDefault(string key, double defaultValue);
        DateTime GetValueOrDefault(string key, DateTime defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, long value);
        bool AddOrUpdateValue(string key, double value);
        bool AddOrUpdateValue(string key, DateTime value);
        void Remove(string key);
        bool Contains(string key);
        void Clear();
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; set; } = new DeviceSettings();
    }

    internal class DeviceSettings : ISettings
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        private readonly object _gate = new object();

        private static string FilePath => Path.Combine(DeviceState.DataFolder, "settings.json");

        public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue, s => s);
        public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);
        public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue, s => int.Parse(s, Inv));
        public long GetValueOrDefault(string key, long defaultValue) => Get(key, defaultValue, s => long.Parse(s, Inv));
        public double GetValueOrDefault(string key, double defaultValue) => Get(key, defaultValue, s => double.Parse(s, Inv));
        public DateTime GetValueOrDefault(string key, DateTime defaultValue) =>
            Get(key, defaultValue, s => DateTime.Parse(s, Inv, DateTimeStyles.RoundtripKind));

        public bool AddOrUpdateValue(string key, string value) => Update(d => d[key] = value);
        public bool AddOrUpdateValue(string key, bool value) => Update(d => d[key] = value.ToString());
        public bool AddOrUpdateValue(string key, int value) => Update(d => d[key] = value.ToString(Inv));
        public bool AddOrUpdateValue(string key, long value) => Update(d => d[key] = value.ToString(Inv));
        public bool AddOrUpdateValue(string key, double value) => Update(d => d[key] = value.ToString("R", Inv));
        public bool AddOrUpdateValue(string key, DateTime value) => Update(d => d[key] = value.ToString("O", Inv));

        public void Remove(string key) => Update(d => d.Remove(key));

        public bool Contains(string key)
        {
            lock (_gate)
            {
                return Load().ContainsKey(key);
            }
        }

        public void Clear() => Update(d => d.Clear());

        private T Get<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (_gate)
            {
                return Load().TryGetValue(key, out var value) && value != null ? parse(value) : defaultValue;
            }
        }

        private bool Update(Action<Dictionary<string, string>> change)
        {
            lock (_gate)
            {
                var values = Load();
                change(values);
                Directory.CreateDirectory(DeviceState.DataFolder);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
                return true;
            }
        }

        private static Dictionary<string, string> Load() =>
            File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
    }
}
