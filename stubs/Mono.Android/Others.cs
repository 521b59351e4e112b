// Stands in for the rest of Mono.Android that the app calls (Java.Util, Java.Lang extras, Android.Text, Database, Media, Bluetooth, Telephony, Webkit, Locations, Speech, Xamarin.Android.Net): a phone's hardware is absent, so radios report nothing found and GPS fixes come only from the test provider.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;

namespace Java.Lang
{
    public interface IRunnable : IJavaObject, Java.Interop.IJavaPeerable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        readonly Action action;
        public Runnable(Action handler) { action = handler; }
        public void Run() => action?.Invoke();
    }

    public sealed class Class : Object
    {
        readonly Type type;
        internal Class(Type type) { this.type = type; }
        public string Name => type.FullName;
        public bool IsArray => type.IsArray;
        public string SimpleName => type.Name;
        public Java.Lang.Reflect.Field GetDeclaredField(string name) =>
            new Java.Lang.Reflect.Field(type.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) ?? throw new NoSuchFieldException(name));
        public static Class FromType(Type type) => new Class(type);

        /// <summary>Finds the bound method for a Java method name (camelCase to PascalCase).</summary>
        public Java.Lang.Reflect.Method GetMethod(string name, params Class[] parameterTypes) =>
            new Java.Lang.Reflect.Method(type.GetMethod(char.ToUpperInvariant(name[0]) + name.Substring(1), Array.ConvertAll(parameterTypes ?? new Class[0], c => c.type)) ?? throw new NoSuchMethodException(name));
    }

    public partial class Object
    {
        public Class Class => new Class((Object[])this is Object[] items ? (items.Length > 0 && items[0] != null ? items[0].GetType() : typeof(Object)).MakeArrayType() : GetType());
    }

    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message) { }
    }

    public class NoSuchFieldException : Exception
    {
        public NoSuchFieldException(string message) : base(message) { }
    }

    public sealed class Thread : Object
    {
        public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        readonly System.Reflection.MethodInfo method;
        internal Method(System.Reflection.MethodInfo method) { this.method = method; }
        /// <summary>
        /// A result that is not a Java.Lang.Object, such as a bool or int, comes back as null here,
        /// whereas Java boxes primitives. Field.Get below does the same.
        /// </summary>
        public Java.Lang.Object Invoke(Java.Lang.Object receiver, params object[] args) => method.Invoke(receiver, args) as Java.Lang.Object;
    }

    public sealed class Field : Java.Lang.Object
    {
        readonly System.Reflection.FieldInfo field;
        internal Field(System.Reflection.FieldInfo field) { this.field = field; }
        /// <summary>
        /// Setting this changes nothing, because the field lookup already reaches non-public
        /// fields. Java refuses access to a private field until it is made accessible.
        /// </summary>
        public bool Accessible { get; set; }
        public void SetBoolean(Java.Lang.Object obj, bool value) => field.SetValue(obj, value);
        public Java.Lang.Object Get(Java.Lang.Object obj) => field.GetValue(obj) as Java.Lang.Object;
        public void Set(Java.Lang.Object obj, Java.Lang.Object value) => field.SetValue(obj, value);
    }
}

namespace Java.Util
{
    [Register("java/util/Locale", DoNotGenerateAcw = true)]
    public sealed class Locale : Java.Lang.Object
    {
        readonly System.Globalization.CultureInfo culture;
        public Locale(string language) : this(new System.Globalization.CultureInfo(language)) { }
        public Locale(string language, string country) : this(new System.Globalization.CultureInfo(language + "-" + country)) { }
        Locale(System.Globalization.CultureInfo culture) { this.culture = culture; }
        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture);
        public string Language => culture.TwoLetterISOLanguageName;
        /// <summary>
        /// This takes everything after the first hyphen, so a culture named zh-Hans-CN gives
        /// "Hans-CN" here, whereas Java's getCountry gives "CN".
        /// </summary>
        public string Country => culture.Name.Contains('-') ? culture.Name.Substring(culture.Name.IndexOf('-') + 1) : "";
        public string DisplayName => culture.DisplayName;
        public override string ToString() => culture.Name.Replace('-', '_');
    }

    [Register("java/util/TimeZone", DoNotGenerateAcw = true)]
    public class TimeZone : Java.Lang.Object
    {
        public static TimeZone Default => new TimeZone();
        public string ID => TimeZoneInfo.Local.Id;
        public string DisplayName => TimeZoneInfo.Local.DisplayName;
    }

    [Register("java/util/UUID", DoNotGenerateAcw = true)]
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid guid;
        UUID(Guid guid) { this.guid = guid; }
        /// <summary>
        /// A malformed string throws FormatException here, whereas Java throws
        /// IllegalArgumentException. Guid.Parse also accepts forms, such as braces, that Java
        /// rejects.
        /// </summary>
        public static UUID FromString(string name) => new UUID(Guid.Parse(name));
        public override string ToString() => guid.ToString();
    }

    [Register("java/util/TimerTask", DoNotGenerateAcw = true)]
    public abstract class TimerTask : Java.Lang.Object, Java.Lang.IRunnable
    {
        internal System.Threading.Timer Timer;
        public abstract void Run();
        /// <summary>
        /// This returns true whenever the task was ever scheduled, even after a one-shot run or an
        /// earlier cancel, whereas Java returns true only when a pending run was prevented.
        /// </summary>
        public bool Cancel() { Timer?.Dispose(); return Timer != null; }
    }

    [Register("java/util/Timer", DoNotGenerateAcw = true)]
    public class Timer : Java.Lang.Object
    {
        readonly List<TimerTask> tasks = new List<TimerTask>();
        /// <summary>
        /// Each task gets its own thread-pool timer, so tasks may overlap, whereas Java's Timer
        /// runs them one at a time on one thread. Rescheduling a task, or scheduling after Cancel,
        /// throws in Java but not here.
        /// </summary>
        public void Schedule(TimerTask task, long delay)
        {
            task.Timer = new System.Threading.Timer(_ => task.Run(), null, delay, System.Threading.Timeout.Infinite);
            lock (tasks) tasks.Add(task);
        }
        public void Schedule(TimerTask task, long delay, long period)
        {
            // The period runs at a fixed rate, and a slow Run may overlap the next one. Java's
            // schedule with a period waits between runs (fixed delay) and never overlaps them.
            task.Timer = new System.Threading.Timer(_ => task.Run(), null, delay, period);
            lock (tasks) tasks.Add(task);
        }
        public void Cancel() { lock (tasks) { foreach (var t in tasks) t.Cancel(); tasks.Clear(); } }
    }
}

namespace Android.Runtime
{
    public class JavaSet<T> : HashSet<T>
    {
        public JavaSet() { }
        public JavaSet(IEnumerable<T> items) : base(items) { }
    }

    public class JavaList<T> : List<T>
    {
        public JavaList() { }
        public JavaList(IEnumerable<T> items) : base(items) { }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Attribute
        {
            public const int StateEnabled = 16842910, StateSelected = 16842913, StatePressed = 16842919, StateChecked = 16842912, StateFocused = 16842908;
        }
    }
}

namespace Android.OS
{
    public class OperationCanceledException : Android.Util.AndroidException
    {
        public OperationCanceledException() { }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }
    public interface ISpannable : ISpanned { }
    public interface IEditable : Java.Lang.ICharSequence { }
    public interface IInputFilter : IJavaObject, Java.Interop.IJavaPeerable { }
    public interface ITextWatcher : IJavaObject, Java.Interop.IJavaPeerable { }
    public enum SpanTypes { ExclusiveExclusive = 33, InclusiveInclusive = 18, InclusiveExclusive = 17, ExclusiveInclusive = 34 }
    [Flags] public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, TextFlagCapCharacters = 4096, TextFlagCapWords = 8192, TextFlagCapSentences = 16384, TextFlagAutoCorrect = 32768, TextFlagMultiLine = 131072, TextFlagNoSuggestions = 524288, TextVariationPassword = 128, TextVariationEmailAddress = 32 }

    public class SpannableString : Java.Lang.Object, ISpannable
    {
        readonly string text;
        readonly List<(Java.Lang.Object Span, int Start, int End)> spans = new List<(Java.Lang.Object, int, int)>();
        public SpannableString(string source) { text = source ?? ""; }
        public SpannableString(Java.Lang.ICharSequence source) : this(source?.ToString()) { }
        public int Length() => text.Length;
        /// <summary>
        /// No bounds are checked here, whereas Android throws IndexOutOfBoundsException for a start
        /// or end outside the text.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => spans.Add((what, start, end));
        public override string ToString() => text;
    }

    public class InputFilterAllCaps : Java.Lang.Object, IInputFilter { }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object { }
    public abstract class MetricAffectingSpan : CharacterStyle
    {
        public abstract void UpdateDrawState(Android.Text.TextPaint tp);
        public abstract void UpdateMeasureState(Android.Text.TextPaint p);
    }
    public class TypefaceSpan : MetricAffectingSpan
    {
        public TypefaceSpan(string family) { Family = family; }
        public string Family { get; }
        /// <summary>
        /// Neither method changes the paint here, whereas Android's TypefaceSpan applies its font
        /// family to it.
        /// </summary>
        public override void UpdateDrawState(Android.Text.TextPaint ds) { }
        public override void UpdateMeasureState(Android.Text.TextPaint paint) { }
    }
}

namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint { }
}

namespace Android.Text.Method { internal static class NamespaceMarker { } }
namespace Android.Support.V4.Widget { internal static class NamespaceMarker { } }
namespace Android.Hardware { internal static class NamespaceMarker { } }
namespace Android.Hardware.Camera2 { internal static class NamespaceMarker { } }

namespace Android.Database
{
    public interface ICursor : IJavaObject, Java.Interop.IJavaPeerable
    {
        int Count { get; }
        bool MoveToFirst();
        bool MoveToNext();
        bool MoveToPosition(int position);
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        long GetLong(int columnIndex);
        double GetDouble(int columnIndex);
        void Close();
    }

    public class SQLException : Java.Lang.RuntimeException
    {
        public SQLException(string message) : base(message) { }
    }
}

namespace Android.Database.Sqlite
{
    [Flags] public enum DatabaseOpenFlags { OpenReadwrite = 0, OpenReadonly = 1, ReadonlyFlag = 1, CreateIfNecessary = 0x10000000 }

    public class SQLiteException : Android.Database.SQLException
    {
        public SQLiteException(string message) : base(message) { }
    }

    /// <summary>No SQLite engine here: opening checks the file's SQLite header, and a quick check answers "ok" for a file that has one.</summary>
    public sealed class SQLiteDatabase : Java.Lang.Object
    {
        SQLiteDatabase() { }
        public interface ICursorFactory : IJavaObject, Java.Interop.IJavaPeerable { }

        /// <summary>
        /// The flags are ignored, so a missing file throws FileNotFoundException from File.OpenRead
        /// even with CreateIfNecessary, whereas Android would create the database.
        /// </summary>
        public static SQLiteDatabase OpenDatabase(string path, ICursorFactory factory, DatabaseOpenFlags flags)
        {
            var header = new byte[16];
            using (var f = File.OpenRead(path))
                if (f.Read(header, 0, 16) != 16 || System.Text.Encoding.ASCII.GetString(header) != "SQLite format 3\0")
                    throw new SQLiteException("file is not a database: " + path);
            return new SQLiteDatabase();
        }

        /// <summary>
        /// Any SQL and any arguments give the same one-row, one-column result holding "ok".
        /// </summary>
        public Android.Database.ICursor RawQuery(string sql, string[] selectionArgs, Android.OS.CancellationSignal cancellationSignal)
        {
            if (cancellationSignal?.IsCanceled == true) throw new Android.OS.OperationCanceledException();
            return new RowCursor(new[] { new object[] { "ok" } });
        }

        public void Close() { }

        sealed class RowCursor : Java.Lang.Object, Android.Database.ICursor
        {
            readonly object[][] rows;
            int pos = -1;
            public RowCursor(object[][] rows) { this.rows = rows; }
            public int Count => rows.Length;
            public bool MoveToFirst() => MoveToPosition(0);
            public bool MoveToNext() => MoveToPosition(pos + 1);
            public bool MoveToPosition(int position) { pos = position; return pos >= 0 && pos < rows.Length; }
            /// <summary>
            /// The rows carry no column names, so a name is never found. Reading with the cursor
            /// off a row throws IndexOutOfRangeException, whereas Android throws
            /// CursorIndexOutOfBoundsException.
            /// </summary>
            public int GetColumnIndex(string columnName) => -1;
            public int GetColumnIndexOrThrow(string columnName) => throw new ArgumentException(columnName);
            public string GetString(int i) => rows[pos][i]?.ToString();
            public int GetInt(int i) => Convert.ToInt32(rows[pos][i]);
            public long GetLong(int i) => Convert.ToInt64(rows[pos][i]);
            public double GetDouble(int i) => Convert.ToDouble(rows[pos][i]);
            public void Close() { }
        }
    }
}

namespace Android.Media
{
    public static class ThumbnailUtils
    {
        /// <summary>
        /// This scales the whole image to the given size, stretching it when the aspect ratio
        /// differs, whereas Android's ExtractThumbnail scales and crops to the centre.
        /// </summary>
        public static Android.Graphics.Bitmap ExtractThumbnail(Android.Graphics.Bitmap source, int width, int height) => source == null ? null : Android.Graphics.Bitmap.CreateScaledBitmap(source, width, height, true);
    }

    public enum Orientation { Undefined = 0, Normal = 1, FlipHorizontal = 2, Rotate180 = 3, FlipVertical = 4, Transpose = 5, Rotate90 = 6, Transverse = 7, Rotate270 = 8 }

    /// <summary>Reads no EXIF: every tag answers its default.</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation", TagDatetime = "DateTime", TagGpsLatitude = "GPSLatitude", TagGpsLongitude = "GPSLongitude";
        public ExifInterface(string filename) { }
        public ExifInterface(Stream inputStream) { }
        public int GetAttributeInt(string tag, int defaultValue) => defaultValue;
        public bool GetLatLong(float[] output) => false;
    }
}

namespace Android.Bluetooth
{
    public enum State { Off = 10, TurningOn = 11, On = 12, TurningOff = 13, Connected = 2, Disconnected = 0 }
    public enum ProfileType { Headset = 1, A2dp = 2 }
    public enum ProfileState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3 }

    /// <summary>
    /// This machine has no Bluetooth radio: the adapter is off and finds nothing, unless the host is told of a Link
    /// (ANDROIDHOST_LINK names a file): then it is on, with that Link paired.
    /// </summary>
    [Register("android/bluetooth/BluetoothAdapter", DoNotGenerateAcw = true)]
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED", ActionDiscoveryStarted = "android.bluetooth.adapter.action.DISCOVERY_STARTED",
            ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED", ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE",
            ExtraState = "android.bluetooth.adapter.extra.STATE", ExtraPreviousState = "android.bluetooth.adapter.extra.PREVIOUS_STATE";
        BluetoothAdapter() { }
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();
        public bool IsEnabled => BluetoothDevice.LinkFile != null;
        public State State => IsEnabled ? State.On : State.Off;
        public string Name => Environment.MachineName;
        public ICollection<BluetoothDevice> BondedDevices => IsEnabled ? new List<BluetoothDevice> { new BluetoothDevice(BluetoothDevice.LinkAddress) } : new List<BluetoothDevice>();
        public bool CancelDiscovery() => true;
        public bool Enable() => IsEnabled;
        public bool Disable() => true;
        public ProfileState GetProfileConnectionState(ProfileType profile) => ProfileState.Disconnected;
        /// <summary>
        /// Any string is taken as an address, whereas Android throws IllegalArgumentException for
        /// one that is not a valid Bluetooth address.
        /// </summary>
        public BluetoothDevice GetRemoteDevice(string address) => new BluetoothDevice(address);
    }

    /// <summary>A device at an address; the paired Link (named as the app looks for it) when the host was told of one.</summary>
    [Register("android/bluetooth/BluetoothDevice", DoNotGenerateAcw = true)]
    public sealed class BluetoothDevice : Java.Lang.Object, Android.OS.IParcelable
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND", ActionAclConnected = "android.bluetooth.device.action.ACL_CONNECTED",
            ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED", ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED",
            ExtraDevice = "android.bluetooth.device.extra.DEVICE", ExtraBondState = "android.bluetooth.device.extra.BOND_STATE", ExtraName = "android.bluetooth.device.extra.NAME";
        internal const string LinkAddress = "00:11:22:33:44:55";
        internal static string LinkFile => Environment.GetEnvironmentVariable("ANDROIDHOST_LINK");
        internal BluetoothDevice(string address) { Address = address; }
        public string Address { get; }
        internal bool IsLink => LinkFile != null && Address == LinkAddress;
        public string Name => IsLink ? "AlbeTia Link" : null;
        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
        public BluetoothSocket CreateRfcommSocket(int channel) => new BluetoothSocket(this);
        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
    }

    /// <summary>
    /// A serial link: only the Link connects, while its file is there. It sends its file's bytes, then sends them again every second as a Link
    /// repeats its broadcast (the file is read each time); what the app writes to it is printed as "[link] wrote …".
    /// </summary>
    [Register("android/bluetooth/BluetoothSocket", DoNotGenerateAcw = true)]
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        LinkStream link;
        readonly System.Threading.ManualResetEventSlim closing = new System.Threading.ManualResetEventSlim();
        internal BluetoothSocket(BluetoothDevice device) { RemoteDevice = device; }
        public BluetoothDevice RemoteDevice { get; }
        public bool IsConnected => link != null && !link.Closed;
        public Stream InputStream => link ?? Stream.Null;
        public Stream OutputStream => link ?? Stream.Null;
        public void Connect()
        {
            if (!RemoteDevice.IsLink)
                throw new Java.IO.IOException("Bluetooth is not available: no radio on this machine");
            // While its file is away the Link is off or out of range: as on Android, the connect fails once the page goes
            // unanswered (the Bluetooth spec's default page timeout, 5.12 s), or at once when the socket is closed meanwhile.
            if (!File.Exists(BluetoothDevice.LinkFile))
                throw new Java.IO.IOException(closing.Wait(5120) ? "socket closed" : "read failed, socket might closed or timeout, read ret: -1");
            link = new LinkStream(BluetoothDevice.LinkFile);
        }
        public Task ConnectAsync() => Task.Run(Connect);
        public void Close() { closing.Set(); link?.Close(); }

        sealed class LinkStream : Stream
        {
            readonly string file;
            readonly System.Threading.ManualResetEventSlim closed = new System.Threading.ManualResetEventSlim();
            byte[] pending = new byte[0];
            int sent;
            bool first = true;

            public LinkStream(string file) { this.file = file; }
            public bool Closed => closed.IsSet;

            public override int Read(byte[] buffer, int offset, int count)
            {
                while (sent == pending.Length)
                {
                    if (!first && closed.Wait(1000) || Closed)
                        throw new Java.IO.IOException("The socket is closed");
                    first = false;
                    try { pending = File.ReadAllBytes(file); }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { throw new Java.IO.IOException("The Link's file can't be read: " + e.Message); }
                    sent = 0;
                }
                var n = Math.Min(count, pending.Length - sent);
                Array.Copy(pending, sent, buffer, offset, n);
                sent += n;
                return n;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (Closed)
                    throw new Java.IO.IOException("The socket is closed");
                Console.WriteLine("[link] wrote " + BitConverter.ToString(buffer, offset, count).Replace('-', ' '));
            }

            public override void Close() => closed.Set();
            public override bool CanRead => true;
            public override bool CanWrite => true;
            public override bool CanSeek => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}

namespace Android.Bluetooth.LE { internal static class NamespaceMarker { } }

namespace Android.Telephony
{
    public abstract class CellSignalStrength : Java.Lang.Object
    {
        public int Dbm => -9999;
    }
    public sealed class CellSignalStrengthCdma : CellSignalStrength { }
    public sealed class CellSignalStrengthGsm : CellSignalStrength { }
    public sealed class CellSignalStrengthLte : CellSignalStrength { }
    public sealed class CellSignalStrengthWcdma : CellSignalStrength { }

    public abstract class CellInfo : Java.Lang.Object
    {
        public bool IsRegistered => false;
    }
    public sealed class CellInfoCdma : CellInfo { public CellSignalStrengthCdma CellSignalStrength => new CellSignalStrengthCdma(); }
    public sealed class CellInfoGsm : CellInfo { public CellSignalStrengthGsm CellSignalStrength => new CellSignalStrengthGsm(); }
    public sealed class CellInfoLte : CellInfo { public CellSignalStrengthLte CellSignalStrength => new CellSignalStrengthLte(); }
    public sealed class CellInfoWcdma : CellInfo { public CellSignalStrengthWcdma CellSignalStrength => new CellSignalStrengthWcdma(); }

    public enum NetworkType { Unknown = 0, Gprs = 1, Edge = 2, Umts = 3, Hspa = 10, Lte = 13, Nr = 20 }

    /// <summary>No modem: no operator, no cells.</summary>
    [Register("android/telephony/TelephonyManager", DoNotGenerateAcw = true)]
    public class TelephonyManager : Java.Lang.Object
    {
        public string NetworkOperatorName => "";
        public IList<CellInfo> AllCellInfo => new List<CellInfo>();
        public NetworkType DataNetworkType => NetworkType.Unknown;
    }
}

namespace Android.Webkit
{
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
    }

    [Register("android/webkit/WebView", DoNotGenerateAcw = true)]
    public class WebView : Android.Widget.FrameLayout
    {
        readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();
        public WebView(Context context) : base(context) { }
        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public WebViewClient WebViewClient { get; private set; }
        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => interfaces[name] = obj;
        public void RemoveJavascriptInterface(string name) => interfaces.Remove(name);
        /// <summary>
        /// No page is loaded: OnPageFinished runs at once on the calling thread, with no
        /// OnPageStarted. Android loads asynchronously and calls the client back later on the UI
        /// thread.
        /// </summary>
        public void LoadUrl(string url) { Url = url; WebViewClient?.OnPageFinished(this, url); }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Accuracy { get; set; }
        public float Speed { get => speed; set { speed = value; HasSpeed = true; } }
        public float Bearing { get => bearing; set { bearing = (value % 360 + 360) % 360; HasBearing = true; } } // Android keeps it in [0, 360)
        public bool HasSpeed { get; private set; }
        public bool HasBearing { get; private set; }
        public long Time { get; set; }
        float speed, bearing;
    }

    /// <summary>No geocoding service here: no address is found.</summary>
    [Register("android/location/Geocoder", DoNotGenerateAcw = true)]
    public sealed class Geocoder : Java.Lang.Object
    {
        public Geocoder(Context context) { }
        public IList<Address> GetFromLocation(double latitude, double longitude, int maxResults) => new List<Address>();
    }

    [Register("android/location/Address", DoNotGenerateAcw = true)]
    public class Address : Java.Lang.Object
    {
        public string Locality { get; set; }
    }

    public interface ILocationListener : IJavaObject, Java.Interop.IJavaPeerable
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
    }

    public enum Availability { OutOfService, TemporarilyUnavailable, Available }

    /// <summary>Location is on; fixes come only from SetTestProviderLocation, as from a mock provider.</summary>
    [Register("android/location/LocationManager", DoNotGenerateAcw = true)]
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps", NetworkProvider = "network";
        readonly List<(string Provider, ILocationListener Listener)> listeners = new List<(string, ILocationListener)>();

        public bool IsProviderEnabled(string provider) => true;

        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            // The minimum time and distance are ignored, and a listener registered twice for a
            // provider gets each fix twice, whereas Android replaces the earlier request.
            lock (listeners) listeners.Add((provider, listener));
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (listeners) listeners.RemoveAll(l => l.Listener == listener);
        }

        /// <summary>
        /// Fixes go straight to the matching listeners on the calling thread. Android first
        /// requires a test provider added with AddTestProvider, and it delivers on the listener's
        /// looper.
        /// </summary>
        public void SetTestProviderLocation(string provider, Location location)
        {
            List<ILocationListener> matched;
            lock (listeners) matched = listeners.FindAll(l => l.Provider == provider).ConvertAll(l => l.Listener);
            foreach (var listener in matched)
                listener.OnLocationChanged(location);
        }
    }
}

namespace Xamarin.Android.Net
{
    public class AndroidMessageHandler : System.Net.Http.HttpClientHandler { }
}

namespace Android.Speech
{
    public static class RecognizerIntent
    {
        public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
        public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
        public const string LanguageModelFreeForm = "free_form";
        public const string ExtraResults = "android.speech.extra.RESULTS";
    }
}
