// Stand-in for Xamarin.Essentials Browser, Launcher, Map, Clipboard and MediaPicker: what would open is written to the console.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri), BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), launchMode);

        public static Task OpenAsync(Uri uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine($"[BROWSER] {uri}");
            return Task.FromResult(true);
        }
    }

    public static class Launcher
    {
        public static Task<bool> CanOpenAsync(string uri) => CanOpenAsync(new Uri(uri));

        /// <summary>
        /// This answers true for any URI, where Xamarin.Essentials asks the platform whether some
        /// app can handle it.
        /// </summary>
        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[LAUNCH] {uri}");
            return Task.CompletedTask;
        }

        /// <summary>
        /// This always answers true, while Xamarin.Essentials answers false when no app can open
        /// the URI.
        /// </summary>
        public static async Task<bool> TryOpenAsync(string uri)
        {
            await OpenAsync(uri);
            return true;
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public enum NavigationMode { None, Default, Bicycling, Driving, Transit, Walking }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Console.WriteLine($"[MAP] {location.Latitude},{location.Longitude} ({options?.NavigationMode})");
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        /// <summary>
        /// This only prints the text; nothing is stored on a clipboard to be read back.
        /// </summary>
        public static Task SetTextAsync(string text)
        {
            Console.WriteLine($"[CLIPBOARD] {text}");
            return Task.CompletedTask;
        }
    }

    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath)
        {
        }
    }

    public class MediaPickerOptions
    {
    }

    public static class MediaPicker
    {
        // No camera or photo library here: the pick is cancelled, which answers null.
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult<FileResult>(null);
    }
}
