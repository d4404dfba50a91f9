// Stands in for Xamarin.Essentials' FileSystem, Preferences and SecureStorage: the data folder of the phone and
// the key/value stores kept there as JSON files, so a value set in one run is read in the next.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        // The folder comes from TELRANIA_DATA_DIR, else a folder under the user's local application data.
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("TELRANIA_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "TelraNia");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    // One JSON file of string values; read and written whole on each call, so every run sees the last write.
    internal sealed class JsonFileStore
    {
        static readonly object Gate = new object();
        readonly string _fileName;

        public JsonFileStore(string fileName) => _fileName = fileName;

        string FilePath => Path.Combine(FileSystem.AppDataDirectory, _fileName);

        Dictionary<string, string> Load()
        {
            var path = FilePath;
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public string Get(string key)
        {
            lock (Gate)
                return Load().TryGetValue(key, out var value) ? value : null;
        }

        public void Set(string key, string value)
        {
            lock (Gate)
            {
                var values = Load();
                values[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }

        public bool Remove(string key)
        {
            lock (Gate)
            {
                var values = Load();
                if (!values.Remove(key))
                    return false;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                return true;
            }
        }
    }

    public static class Preferences
    {
        static readonly JsonFileStore Store = new JsonFileStore("preferences.json");
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string Get(string key, string defaultValue) => Store.Get(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) =>
            bool.TryParse(Store.Get(key), out var value) ? value : defaultValue;

        public static int Get(string key, int defaultValue) =>
            int.TryParse(Store.Get(key), NumberStyles.Integer, Inv, out var value) ? value : defaultValue;

        // A DateTime is kept as its binary form, so its Kind survives.
        public static DateTime Get(string key, DateTime defaultValue) =>
            long.TryParse(Store.Get(key), NumberStyles.Integer, Inv, out var value) ? DateTime.FromBinary(value) : defaultValue;

        public static void Set(string key, string value)
        {
            if (value == null)
                Store.Remove(key);
            else
                Store.Set(key, value);
        }

        public static void Set(string key, bool value) => Store.Set(key, value.ToString(Inv));

        public static void Set(string key, int value) => Store.Set(key, value.ToString(Inv));

        public static void Set(string key, long value) => Store.Set(key, value.ToString(Inv));

        public static void Set(string key, DateTime value) => Store.Set(key, value.ToBinary().ToString(Inv));

        public static void Remove(string key) => Store.Remove(key);
    }

    public static class SecureStorage
    {
        static readonly JsonFileStore Store = new JsonFileStore("secure-storage.json");

        // Completes at once: callers read .Result on the main thread.
        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            Store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => Store.Remove(key);
    }
}
