// Stand-in for Xamarin.Essentials Preferences and SecureStorage: one file per key under SYSANIX_DEVICE_DIR.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    static class DeviceFolder
    {
        public static string Path(string store, string key)
        {
            string dir = Environment.GetEnvironmentVariable("SYSANIX_DEVICE_DIR") ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".sysanix-device");
            return System.IO.Path.Combine(dir, store, key);
        }

        public static string Read(string store, string key)
        {
            string file = Path(store, key);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        public static void Write(string store, string key, string value)
        {
            string file = Path(store, key);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllText(file, value);
        }
    }

    public static class Preferences
    {
        public static string Get(string key, string defaultValue) => DeviceFolder.Read("preferences", key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue)
        {
            string value = DeviceFolder.Read("preferences", key);
            return value == null ? defaultValue : bool.Parse(value);
        }

        public static void Set(string key, string value)
        {
            if (value == null) Remove(key);
            else DeviceFolder.Write("preferences", key, value);
        }

        public static void Set(string key, bool value) => DeviceFolder.Write("preferences", key, value.ToString());

        public static void Remove(string key) => File.Delete(DeviceFolder.Path("preferences", key));
    }

    public static class SecureStorage
    {
        public static Task<string> GetAsync(string key) => Task.FromResult(DeviceFolder.Read("secure", key));

        /// <summary>
        /// Stores plain text with no null check; Xamarin.Essentials encrypts the value and throws
        /// ArgumentNullException for null.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            DeviceFolder.Write("secure", key, value);
            return Task.CompletedTask;
        }

        public static void RemoveAll()
        {
            string dir = DeviceFolder.Path("secure", "");
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }
}
