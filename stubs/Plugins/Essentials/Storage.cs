// Stand-in of Xamarin.Essentials Preferences, SecureStorage and FileSystem: values are kept in JSON
// files under the device's data folder (DeviceStandIn.Device.DataDir), so they survive a restart.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using DeviceStandIn;

namespace Xamarin.Essentials
{
    static class KeyValueFile
    {
        static readonly object Gate = new object();

        static string PathOf(string name)
        {
            var dir = System.IO.Path.Combine(Device.DataDir, "shared_prefs");
            Directory.CreateDirectory(dir);
            return System.IO.Path.Combine(dir, name + ".json");
        }

        public static string Get(string name, string key)
        {
            lock (Gate) return Read(name).TryGetValue(key, out var value) ? value : null;
        }

        public static void Set(string name, string key, string value)
        {
            lock (Gate)
            {
                var values = Read(name);
                if (value == null) values.Remove(key);
                else values[key] = value;
                File.WriteAllText(PathOf(name), JsonSerializer.Serialize(values));
            }
        }

        static Dictionary<string, string> Read(string name)
        {
            var path = PathOf(name);
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
        }
    }

    public static class Preferences
    {
        const string File = "xamarin.essentials";

        public static string Get(string key, string defaultValue) => KeyValueFile.Get(File, key) ?? defaultValue;

        public static int Get(string key, int defaultValue) =>
            int.TryParse(KeyValueFile.Get(File, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;

        public static bool Get(string key, bool defaultValue) =>
            bool.TryParse(KeyValueFile.Get(File, key), out var v) ? v : defaultValue;

        public static void Set(string key, string value) => KeyValueFile.Set(File, key, value);

        public static void Set(string key, int value) => KeyValueFile.Set(File, key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, bool value) => KeyValueFile.Set(File, key, value.ToString());

        public static void Remove(string key) => KeyValueFile.Set(File, key, null);

        public static bool ContainsKey(string key) => KeyValueFile.Get(File, key) != null;
    }

    /// <summary>
    /// Values are written unencrypted here; Xamarin.Essentials encrypts them with the Android
    /// Keystore.
    /// </summary>
    public static class SecureStorage
    {
        const string File = "secure_storage";

        /// <summary>
        /// No key check here; Xamarin.Essentials throws ArgumentNullException for a null or blank
        /// key.
        /// </summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(KeyValueFile.Get(File, key));

        public static Task SetAsync(string key, string value)
        {
            KeyValueFile.Set(File, key, value ?? throw new System.ArgumentNullException(nameof(value)));
            return Task.CompletedTask;
        }
    }

    public static class FileSystem
    {
        /// <summary>The app's private files folder: &lt;data folder&gt;/files.</summary>
        public static string AppDataDirectory => Directory.CreateDirectory(System.IO.Path.Combine(Device.DataDir, "files")).FullName;
    }
}
