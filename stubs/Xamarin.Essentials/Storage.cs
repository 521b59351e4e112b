// Stand-in for Xamarin.Essentials FileSystem, Preferences and VersionTracking: folders and a JSON preferences file on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        // DALLEVIK_DATA moves the app's data folder (tests use it to keep their own).
        public static string AppDataDirectory => Folder(Environment.GetEnvironmentVariable("DALLEVIK_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "DalleVik"));

        public static string CacheDirectory => Folder(Path.Combine(AppDataDirectory, "cache"));

        private static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class Preferences
    {
        private static readonly object Gate = new object();

        private static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        public static bool ContainsKey(string key) => Load().ContainsKey(key);

        public static void Remove(string key) => Change(values => values.Remove(key));

        public static string Get(string key, string defaultValue) => Load().TryGetValue(key, out var value) ? value : defaultValue;

        public static bool Get(string key, bool defaultValue) => bool.TryParse(Get(key, null), out var value) ? value : defaultValue;

        public static void Set(string key, string value) => Change(values =>
        {
            if (value == null)
            {
                values.Remove(key);
            }
            else
            {
                values[key] = value;
            }
        });

        public static void Set(string key, bool value) => Set(key, value.ToString());

        private static Dictionary<string, string> Load()
        {
            lock (Gate)
            {
                return File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
            }
        }

        private static void Change(Action<Dictionary<string, string>> change)
        {
            lock (Gate)
            {
                var values = Load();
                change(values);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }
    }

    public static class VersionTracking
    {
        private const string VersionsKey = "VersionTracking.Versions";
        private static readonly List<string> Versions;
        private static readonly string CurrentVersion;

        /// <summary>
        /// Tracking runs on the first touch of any member. Xamarin.Essentials tracks only when the
        /// app calls VersionTracking.Track(), which this stub lacks.
        /// </summary>
        static VersionTracking()
        {
            // Xamarin.Essentials takes the app's package version. Here the version comes from the
            // entry assembly, or is 1.0 when that has none.
            CurrentVersion = (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version?.ToString() ?? "1.0";
            var known = Preferences.Get(VersionsKey, null);
            IsFirstLaunchEver = known == null;
            Versions = new List<string>(string.IsNullOrEmpty(known) ? new string[0] : known.Split('|'));
            IsFirstLaunchForCurrentVersion = !Versions.Contains(CurrentVersion);
            if (IsFirstLaunchForCurrentVersion)
            {
                Versions.Add(CurrentVersion);
                Preferences.Set(VersionsKey, string.Join("|", Versions));
            }
        }

        public static bool IsFirstLaunchEver { get; }

        public static bool IsFirstLaunchForCurrentVersion { get; }

        public static string PreviousVersion
        {
            get
            {
                var index = Versions.IndexOf(CurrentVersion);
                return index > 0 ? Versions[index - 1] : null;
            }
        }
    }
}
