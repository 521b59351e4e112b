// Stands in for Mono.Android's Android.Content (Context, Intent, receivers): intents carry their extras; broadcasts (sticky ones kept) reach receivers registered in this process; services start, stop and bind through the host.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    [Register("android/content/Context", DoNotGenerateAcw = true)]
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity", AlarmService = "alarm", AudioService = "audio", BluetoothService = "bluetooth",
            ConnectivityService = "connectivity", InputMethodService = "input_method", LocationService = "location", NotificationService = "notification",
            PowerService = "power", TelephonyService = "phone", VibratorService = "vibrator", WindowService = "window", WifiService = "wifi", SensorService = "sensor";

        static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();
        static readonly Dictionary<string, Intent> sticky = new Dictionary<string, Intent>();
        static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>();

        protected Context() { }
        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Context ApplicationContext => Application.Context ?? this;
        public virtual Resources Resources => Resources.System;
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
        public virtual AssetManager Assets { get; } = new AssetManager();
        /// <summary>
        /// Fixed here; on Android this is the running app's own package name.
        /// </summary>
        public virtual string PackageName => "com.dallevik.app";
        public virtual PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        // The app's files: DALLEVIK_DATA when set, as Xamarin.Essentials' AppDataDirectory and Akavache take it.
        public virtual Java.IO.File FilesDir => new Java.IO.File(Environment.GetEnvironmentVariable("DALLEVIK_DATA") ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (systemServices)
            {
                if (!systemServices.TryGetValue(name, out var service) && (service = SystemServiceFactory?.Invoke(name)) != null)
                    systemServices[name] = service;
                return service;
            }
        }

        public static Func<string, Java.Lang.Object> SystemServiceFactory;

        public string GetString(int resId) => Resources.GetString(resId);
        public virtual void StartActivity(Intent intent) => ActivityStarter?.Invoke(this, intent);
        public static Action<Context, Intent> ActivityStarter;

        public virtual ComponentName StartService(Intent service) => ServiceStarter?.Invoke(this, service) ?? service.Component;
        public virtual ComponentName StartForegroundService(Intent service) => StartService(service);
        public virtual bool StopService(Intent service) => ServiceStopper?.Invoke(service) ?? false;
        public static Func<Context, Intent, ComponentName> ServiceStarter;
        public static Func<Intent, bool> ServiceStopper;
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => ServiceBinder?.Invoke(service, conn) ?? false;
        public virtual void UnbindService(IServiceConnection conn) => ServiceUnbinder?.Invoke(conn);
        public static Func<Intent, IServiceConnection, bool> ServiceBinder;
        public static Action<IServiceConnection> ServiceUnbinder;

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ActivityFlags flags) => RegisterReceiver(receiver, filter);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver != null)
                lock (receivers) receivers.Add((receiver, filter));
            if (filter == null) return null;
            lock (sticky)
                foreach (var last in sticky.Values)
                    if (filter.Match(last.Action)) return new Intent(last);
            return filter.Match(Intent.ActionBatteryChanged) ? Android.OS.BatteryManager.Sticky() : null;
        }

        public virtual void SendStickyBroadcast(Intent intent)
        {
            lock (sticky) sticky[intent.Action] = new Intent(intent);
            SendBroadcast(intent);
        }

        /// <summary>
        /// An unregistered receiver is ignored here; Android throws IllegalArgumentException.
        /// </summary>
        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers) receivers.RemoveAll(r => r.Receiver == receiver);
        }

        /// <summary>
        /// Receivers run at once on the calling thread, in registration order; Android delivers
        /// broadcasts later, on the main thread.
        /// </summary>
        public virtual void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> matched;
            lock (receivers) matched = receivers.Where(r => r.Filter == null || r.Filter.Match(intent.Action)).Select(r => r.Receiver).ToList();
            foreach (var r in matched)
                r.OnReceive(this, intent);
        }
    }

    [Register("android/content/ContextWrapper", DoNotGenerateAcw = true)]
    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Flags]
    public enum Bind { AutoCreate = 1 }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000, FromBackground = 4, ClearTop = 0x04000000, SingleTop = 0x20000000, ClearTask = 0x00008000, NoHistory = 0x40000000,
        ReorderToFront = 0x00020000, GrantReadUriPermission = 1, GrantWriteUriPermission = 2, BroughtToFront = 0x00400000, NoAnimation = 0x00010000
    }

    [Register("android/content/Intent", DoNotGenerateAcw = true)]
    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW", ActionSend = "android.intent.action.SEND", ActionSendto = "android.intent.action.SENDTO",
            ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED", ActionMain = "android.intent.action.MAIN", ActionDial = "android.intent.action.DIAL",
            ActionBootCompleted = "android.intent.action.BOOT_COMPLETED", ActionGetContent = "android.intent.action.GET_CONTENT", ActionPick = "android.intent.action.PICK",
            ExtraText = "android.intent.extra.TEXT", ExtraSubject = "android.intent.extra.SUBJECT", ExtraTitle = "android.intent.extra.TITLE",
            ExtraEmail = "android.intent.extra.EMAIL", ExtraStream = "android.intent.extra.STREAM", CategoryLauncher = "android.intent.category.LAUNCHER",
            CategoryDefault = "android.intent.category.DEFAULT", CategoryBrowsable = "android.intent.category.BROWSABLE", CategoryOpenable = "android.intent.category.OPENABLE";

        public Intent() { Extras = new Bundle(); }
        public Intent(string action) : this() { Action = action; }
        public Intent(string action, Android.Net.Uri uri) : this(action) { Data = uri; }
        public Intent(Context packageContext, Type type) : this() { Component = new ComponentName(packageContext, type); }
        public Intent(Intent o) : this(o.Action) { Data = o.Data; Flags = o.Flags; Component = o.Component; Extras.PutAll(o.Extras); }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        public Bundle Extras { get; }
        public string Package { get; private set; }
        public string Type { get; private set; }
        public ICollection<string> Categories { get; } = new List<string>();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        public Intent PutExtra(string name, string value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, long value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, double value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, Bundle value) { Extras.Put(name, value); return this; }

        public bool HasExtra(string name) => Extras.ContainsKey(name);
        public string GetStringExtra(string name) => Extras.GetString(name);
        public System.Collections.Generic.IList<string> GetStringArrayListExtra(string name) => Extras.Get(name) as System.Collections.Generic.IList<string>;
        public int GetIntExtra(string name, int defaultValue) => Extras.GetInt(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.GetBoolean(name, defaultValue);
        public Java.Lang.Object GetParcelableExtra(string name) => Extras.Get(name) as Java.Lang.Object;

        public static Intent CreateChooser(Intent target, string title) => new Intent("android.intent.action.CHOOSER").PutExtra("android.intent.extra.INTENT", target).PutExtra(ExtraTitle, title);
    }

    [Register("android/content/IntentFilter", DoNotGenerateAcw = true)]
    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        public IntentFilter() { }
        public IntentFilter(string action) { AddAction(action); }
        public void AddAction(string action) => actions.Add(action);
        /// <summary>
        /// Categories are dropped here, so matching goes by action alone; Android's filters also
        /// match categories.
        /// </summary>
        public void AddCategory(string category) { }
        public int Priority { get; set; }
        internal bool Match(string action) => actions.Contains(action);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    [Register("android/content/BroadcastReceiver", DoNotGenerateAcw = true)]
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        protected BroadcastReceiver(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract void OnReceive(Context context, Intent intent);
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) => Android.Net.Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
    }

    [Register("android/content/ComponentName", DoNotGenerateAcw = true)]
    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type) { PackageName = context?.PackageName; Type = type; ClassName = type.FullName; }
        public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
        public string PackageName { get; }
        public string ClassName { get; }
        public Type Type { get; }
    }

    public interface IServiceConnection : IJavaObject, Java.Interop.IJavaPeerable
    {
        void OnServiceConnected(ComponentName name, IBinder service);
        void OnServiceDisconnected(ComponentName name);
    }

    [Register("android/content/ContentValues", DoNotGenerateAcw = true)]
    public sealed class ContentValues : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void Put(string key, string value) => values[key] = value;
        public void Put(string key, int value) => values[key] = value;
        public void Put(string key, long value) => values[key] = value;
        public void Put(string key, bool value) => values[key] = value;
    }

    [Register("android/content/ContentResolver", DoNotGenerateAcw = true)]
    public class ContentResolver : Java.Lang.Object
    {
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => System.IO.File.Exists(uri?.Path) ? System.IO.File.OpenRead(uri.Path) : null;
        public System.IO.Stream OpenOutputStream(Android.Net.Uri uri) => uri?.Path == null ? null : System.IO.File.Create(uri.Path);
        /// <summary>
        /// Query, Insert and Delete reach no provider here and give null, null and 0 whatever the
        /// URI; Android hands them to the URI's content provider.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values) => null;
        public int Delete(Android.Net.Uri url, string where, string[] selectionArgs) => 0;
        public string GetType(Android.Net.Uri url) => null;
    }
}

namespace Android.Content.Res
{
    [Register("android/content/res/Resources", DoNotGenerateAcw = true)]
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public Configuration Configuration { get; } = new Configuration();
        /// <summary>
        /// An unknown id gives an empty string here; Android throws Resources.NotFoundException.
        /// </summary>
        public virtual string GetString(int id) => StringLookup?.Invoke(id) ?? "";
        public static Func<int, string> StringLookup;
        /// <summary>
        /// Always 0 here; Android throws Resources.NotFoundException for an unknown id.
        /// </summary>
        public int GetColor(int id) => 0;
        public float GetDimension(int id) => 0;
        public int GetIdentifier(string name, string defType, string defPackage) => 0;
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.Drawable();
    }

    [Register("android/content/res/Configuration", DoNotGenerateAcw = true)]
    public sealed class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
        public Orientation Orientation { get; set; } = Orientation.Portrait;
        public UiMode UiMode { get; set; } = UiMode.NightNo;
    }

    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }
    [Flags] public enum UiMode { NightNo = 0x10, NightYes = 0x20, NightMask = 0x30 }

    [Register("android/content/res/AssetManager", DoNotGenerateAcw = true)]
    public sealed class AssetManager : Java.Lang.Object
    {
        public System.IO.Stream Open(string fileName) => System.IO.File.OpenRead(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
        public string[] List(string path) { var d = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", path); return System.IO.Directory.Exists(d) ? System.IO.Directory.GetFileSystemEntries(d).Select(System.IO.Path.GetFileName).ToArray() : new string[0]; }
    }

    [Register("android/content/res/ColorStateList", DoNotGenerateAcw = true)]
    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors) { DefaultColor = colors.Length > 0 ? colors[0] : 0; }
        public int DefaultColor { get; }
    }
}

namespace Android.Content.PM
{
    [Register("android/content/pm/PackageManager", DoNotGenerateAcw = true)]
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Any name gives an info here; Android throws NameNotFoundException for a package that is
        /// not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { PackageName = packageName };

        public class NameNotFoundException : Android.Util.AndroidException
        {
            public NameNotFoundException() { }
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    [Flags] public enum PackageInfoFlags { Activities = 1, MetaData = 0x80 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; } = "1.0";
        public int VersionCode { get; set; } = 1;
    }

    public enum Permission { Granted = 0, Denied = -1 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4, SensorPortrait = 7, Locked = 14 }
    [Flags] public enum ForegroundService { TypeNone = 0, TypeDataSync = 1, TypeLocation = 8, TypeConnectedDevice = 0x10 }
}
