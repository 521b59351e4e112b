// Stands in for Mono.Android's Android.Util, Android.Net, Android.Provider and Android.Manifest: Log writes to the console; Uri parses with System.Uri.
using System;
using Android.Runtime;

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Writes to standard error and returns 0, unlike Android's Log, which writes to logcat and
        /// returns the number of bytes written.
        /// </summary>
        static int Write(string level, string tag, string msg) { Console.Error.WriteLine($"{level}/{tag}: {msg}"); return 0; }
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        public static int Error(string tag, Java.Lang.Throwable tr, string msg) => Write("E", tag, msg + " " + tr);
    }

    [Register("android/util/DisplayMetrics", DoNotGenerateAcw = true)]
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed sample values; Android fills these from the device display.
        /// </summary>
        public float Density { get; set; } = 2.625f;
        public float ScaledDensity { get; set; } = 2.625f;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2340;
        public float Xdpi { get; set; } = 420;
        public float Ydpi { get; set; } = 420;
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip => value * metrics.Density,
            ComplexUnitType.Sp => value * metrics.ScaledDensity,
            ComplexUnitType.Pt => value * metrics.Xdpi / 72f,
            ComplexUnitType.In => value * metrics.Xdpi,
            ComplexUnitType.Mm => value * metrics.Xdpi / 25.4f,
            _ => value,
        };
    }

    public interface IAttributeSet : IJavaObject, Java.Interop.IJavaPeerable { }

    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException() { }
        public AndroidException(string message) : base(message) { }
    }
}

namespace Android.Net
{
    [Register("android/net/Uri", DoNotGenerateAcw = true)]
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;
        protected Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        System.Uri Sys => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u : null;
        /// <summary>
        /// System.Uri lowercases the scheme and host, while Android returns them as written.
        /// </summary>
        public string Scheme => Sys?.Scheme;
        public string Host => Sys?.Host;
        public string Path => Sys == null ? text : (Sys.IsFile ? Sys.LocalPath : Sys.AbsolutePath);
        public string Query => Sys?.Query.TrimStart('?');
        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationSettings = "android.settings.APPLICATION_SETTINGS", ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS",
            ActionAppNotificationSettings = "android.settings.APP_NOTIFICATION_SETTINGS", ExtraAppPackage = "android.provider.extra.APP_PACKAGE",
            ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS", ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";
            /// <summary>
            /// Ignores the resolver and gives the machine name for AndroidId and null otherwise;
            /// Android reads the setting through the resolver.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) => name == AndroidId ? Environment.MachineName : null;
        }

        public static class Global
        {
            public const string DeviceName = "device_name", AirplaneModeOn = "airplane_mode_on";
            public static string GetString(Android.Content.ContentResolver resolver, string name) => name == DeviceName ? Environment.MachineName : null;
            public const string AnimatorDurationScale = "animator_duration_scale";
            public static int GetInt(Android.Content.ContentResolver resolver, string name, int def) => def;
            public static float GetFloat(Android.Content.ContentResolver resolver, string name, float def) => name == AnimatorDurationScale ? 1f : def;
        }
    }

    public enum ThumbnailKind { MiniKind = 1, FullScreenKind = 2, MicroKind = 3 }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE", ExtraOutput = "output";
        /// <summary>
        /// Returns the uri unchanged; Android returns a new Uri that requests the original media.
        /// </summary>
        public static Android.Net.Uri SetRequireOriginal(Android.Net.Uri uri) => uri;

        public static class Images
        {
            public static class Thumbnails
            {
                public static Android.Database.ICursor QueryMiniThumbnail(Android.Content.ContentResolver cr, long origId, ThumbnailKind kind, string[] projection) => null;
                public static Android.Graphics.Bitmap GetThumbnail(Android.Content.ContentResolver cr, long origId, ThumbnailKind kind, Android.Graphics.BitmapFactory.Options options) => null;
                public const string Data = "_data";
            }

            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE", WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE",
                PostNotifications = "android.permission.POST_NOTIFICATIONS", ReadMediaImages = "android.permission.READ_MEDIA_IMAGES",
                BluetoothScan = "android.permission.BLUETOOTH_SCAN", BluetoothConnect = "android.permission.BLUETOOTH_CONNECT",
                AccessMediaLocation = "android.permission.ACCESS_MEDIA_LOCATION", AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION",
                AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION", Camera = "android.permission.CAMERA";
        }
    }
}

namespace Java.IO
{
    [Register("java/io/File", DoNotGenerateAcw = true)]
    public class File : Java.Lang.Object
    {
        /// <summary>
        /// Stores the full path at once, so Path equals AbsolutePath; java.io.File keeps the path
        /// as given.
        /// </summary>
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public File(File dir, string name) : this(System.IO.Path.Combine(dir.AbsolutePath, name)) { }
        public string AbsolutePath { get; }
        public string Path => AbsolutePath;
        public string Name => System.IO.Path.GetFileName(AbsolutePath);
        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);
        /// <summary>
        /// Only deletes files; java.io.File also deletes empty directories.
        /// </summary>
        public bool Delete() { if (System.IO.File.Exists(AbsolutePath)) { System.IO.File.Delete(AbsolutePath); return true; } return false; }
        public override string ToString() => AbsolutePath;
    }
}
