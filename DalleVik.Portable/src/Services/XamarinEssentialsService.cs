/*
 * Version tracking, app file storage, preferences, the browser, device info and the compass all go
 * through these members, and the two save methods write a file under the app data directory and
 * return its full path.
 */
namespace DalleVik.Portable.Services
{
    using System;
    using System.Threading.Tasks;
    using Xamarin.Essentials;

    /// <summary>
    /// Puts the static Xamarin.Essentials APIs behind an interface. Each member forwards directly
    /// with no extra handling.
    /// </summary>
    public class XamarinEssentialsService : IXamarinEssentialsService
    {
        public bool IsFirstLaunchForCurrentVersion => VersionTracking.IsFirstLaunchForCurrentVersion;

        public bool IsFirstLaunchEver => VersionTracking.IsFirstLaunchEver;

        public string PreviousVersion => VersionTracking.PreviousVersion;

        public string CacheDirectory => FileSystem.CacheDirectory;

        public string AppDataDirectory => FileSystem.AppDataDirectory;

        /// <summary>
        /// Lists files in every subdirectory too, and DirectoryInfo.GetFiles throws if the app data
        /// directory does not exist.
        /// </summary>
        public System.IO.FileInfo[] ListAppFiles() => new System.IO.DirectoryInfo(FileSystem.AppDataDirectory).GetFiles("*", System.IO.SearchOption.AllDirectories);

        public string SaveData(byte[] data, string fileName)
        {
            // If fileName is a rooted path, Path.Combine ignores the app data directory, and any
            // subfolder named in fileName must already exist.
            var path = System.IO.Path.Combine(FileSystem.AppDataDirectory, fileName);
            // An existing file at the path is overwritten.
            System.IO.File.WriteAllBytes(path, data);
            return path;
        }

        public async System.Threading.Tasks.Task<string> SaveDataAsync(byte[] data, string fileName)
        {
            var path = System.IO.Path.Combine(FileSystem.AppDataDirectory, fileName);
            // File.Create truncates an existing file, and the stream is disposed before the path
            // is returned.
            using (var file = System.IO.File.Create(path))
                await file.WriteAsync(data, 0, data.Length);
            return path;
        }

        /// <summary>
        /// Follows the Compass start and stop calls, so it is true only between CompassStart and
        /// CompassStop.
        /// </summary>
        public bool IsMonitoring => Compass.IsMonitoring;

        public DevicePlatform DevicePlatform => DeviceInfo.Platform;

        /// <summary>
        /// Only the major part is kept: a platform version of 14.5 gives 14.
        /// </summary>
        public int MajorPlaformVersion => DeviceInfo.Version.Major;

        /// <summary>
        /// Handlers attach to the static Compass event, so they are shared across instances and
        /// stay attached until removed. Readings arrive only between CompassStart and CompassStop.
        /// </summary>
        event EventHandler<CompassChangedEventArgs> IXamarinEssentialsService.CompassReadingChanged
        {
            // The event is an explicit interface member, so callers can subscribe only through an
            // IXamarinEssentialsService reference.
            add => Compass.ReadingChanged += value;

            remove => Compass.ReadingChanged -= value;
        }

        public bool PreferencesContainsKey(string key)
            => Preferences.ContainsKey(key);

        public void PreferencesRemove(string key)
            => Preferences.Remove(key);

        /// <summary>
        /// Returns defaultValue when the key has never been set.
        /// </summary>
        public bool PreferencesGet(string key, bool defaultValue)
            => Preferences.Get(key, defaultValue);

        public void PreferencesSet(string key, bool value)
            => Preferences.Set(key, value);

        public void PreferencesSet(string key, string value)
            => Preferences.Set(key, value);

        public string PreferencesGet(string key, string defaultValue)
            => Preferences.Get(key, defaultValue);

        public Task BrowserOpenAsync(string uri)
            => Browser.OpenAsync(uri);

        public Task BrowserOpenAsync(Uri uri)
            => Browser.OpenAsync(uri);

        /// <summary>
        /// On a device without a compass, Compass.Start throws FeatureNotSupportedException.
        /// </summary>
        public void CompassStart(SensorSpeed sensorSpeed)
            => Compass.Start(sensorSpeed);

        public void CompassStop()
            => Compass.Stop();
    }
}
