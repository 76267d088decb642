// Stand-in for MonkeyCache(.SQLite): a persistent cache by key with expiry and ETag, one JSON file per key under
// Barrel.ApplicationId inside the device's data folder. Values outlive their expiry (callers read stale data offline).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using StandIns;

namespace MonkeyCache
{
    public interface IBarrel
    {
        T Get<T>(string key);
        void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null);
        string GetETag(string key);
    }
}

namespace MonkeyCache.SQLite
{
    public class Barrel : IBarrel
    {
        private static readonly Lazy<Barrel> Instance = new Lazy<Barrel>(() => new Barrel());
        private readonly object _gate = new object();

        public static string ApplicationId { get; set; } = "";

        public static IBarrel Current => Instance.Value;

        public T Get<T>(string key)
        {
            var entry = Read(key);
            // Replace: a list written under two names (an alias property) comes back once, as it was stored.
            return entry == null ? default : JsonConvert.DeserializeObject<T>(entry.Contents, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
        }

        public void Add<T>(string key, T data, TimeSpan expireIn, string eTag = null)
        {
            var entry = new Entry
            {
                Id = key,
                ETag = eTag,
                ExpirationDate = DateTime.UtcNow.Add(expireIn),
                Contents = JsonConvert.SerializeObject(data)
            };
            var path = PathOf(key);
            lock (_gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(entry));
            }
        }

        public string GetETag(string key) => Read(key)?.ETag;

        private Entry Read(string key)
        {
            var path = PathOf(key);
            lock (_gate)
            {
                return File.Exists(path) ? JsonConvert.DeserializeObject<Entry>(File.ReadAllText(path)) : null;
            }
        }

        private static string PathOf(string key) =>
            Path.Combine(DeviceState.DataFolder, ApplicationId, "barrel", Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))) + ".json");

        private class Entry
        {
            public string Id { get; set; }
            public string ETag { get; set; }
            public DateTime ExpirationDate { get; set; }
            public string Contents { get; set; }
        }
    }
}
