// Stands in for Mono.Android's Android.OS: the main Looper is a real queue the host runs; Handler/Messenger deliver messages through it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Android.Runtime;

namespace Android.OS
{
    /// <summary>This machine runs on mains power: the battery reads full and plugged in.</summary>
    public static class BatteryManager
    {
        public const string ExtraLevel = "level", ExtraScale = "scale", ExtraStatus = "status", ExtraPlugged = "plugged";
        internal static Android.Content.Intent Sticky()
        {
            var i = new Android.Content.Intent(Android.Content.Intent.ActionBatteryChanged);
            i.PutExtra(ExtraLevel, 100).PutExtra(ExtraScale, 100).PutExtra(ExtraStatus, (int)BatteryStatus.Full).PutExtra(ExtraPlugged, (int)BatteryPlugged.Ac);
            return i;
        }
    }

    public enum BatteryStatus { Unknown = 1, Charging = 2, Discharging = 3, NotCharging = 4, Full = 5 }
    public enum BatteryPlugged { Ac = 1, Usb = 2, Wireless = 4 }
    public enum BuildVersionCodes { Kitkat = 19, KitkatWatch = 20, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

    public static class Build
    {
        public static string Manufacturer => "Linux";
        public static string Model => Environment.MachineName;
        public static string Hardware => System.Runtime.InteropServices.RuntimeInformation.OSArchitecture.ToString();
        public static string Brand => "Linux";
        public static string Device => Environment.MachineName;

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    public interface IParcelable : IJavaObject, Java.Interop.IJavaPeerable { }

    [Register("android/os/Bundle", DoNotGenerateAcw = true)]
    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal void Put(string key, object value) => values[key] = value;
        internal void PutAll(Bundle b) { foreach (var kv in b.values) values[kv.Key] = kv.Value; }
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
        public void PutString(string key, string value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public string GetString(string key) => Get(key) as string;
        public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;
        public int GetInt(string key, int defaultValue = 0) => Get(key) is int v ? v : defaultValue;
        public long GetLong(string key, long defaultValue = 0) => Get(key) is long v ? v : defaultValue;
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key) is bool v ? v : defaultValue;
        public double GetDouble(string key, double defaultValue = 0) => Get(key) is double v ? v : defaultValue;
        public ICollection<string> KeySet() => values.Keys;
    }

    /// <summary>A message queue drained by the thread that calls Loop.</summary>
    [Register("android/os/Looper", DoNotGenerateAcw = true)]
    public sealed class Looper : Java.Lang.Object
    {
        static readonly ThreadLocal<Looper> current = new ThreadLocal<Looper>();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        Thread thread;

        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => current.Value;
        public Thread Thread => thread;
        public bool IsCurrentThread => thread == Thread.CurrentThread;

        internal void Post(Action action) { if (!queue.IsAddingCompleted) queue.Add(action); }

        /// <summary>Runs the main loop on the calling thread until Quit; as on Android, an exception that escapes a message ends it (and the app) by escaping Loop.</summary>
        public static void Loop()
        {
            var looper = MyLooper() ?? MainLooper;
            looper.thread = Thread.CurrentThread;
            current.Value = looper;
            // As on Android, code awaited on the looper's thread goes on there.
            SynchronizationContext.SetSynchronizationContext(new LooperContext(looper));
            foreach (var action in looper.queue.GetConsumingEnumerable())
                action();
        }

        sealed class LooperContext : SynchronizationContext
        {
            readonly Looper looper;
            public LooperContext(Looper looper) => this.looper = looper;
            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                looper.Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>
        /// A second call on the same thread does nothing here, whereas Android throws because a
        /// thread may have only one Looper.
        /// </summary>
        public static void Prepare() { if (current.Value == null) current.Value = new Looper { thread = Thread.CurrentThread }; }
        public static void PrepareMainLooper() { MainLooper.thread = Thread.CurrentThread; current.Value = MainLooper; }
        /// <summary>
        /// After Quit, Loop still runs every message already queued and then returns, whereas
        /// Android's quit drops pending messages. The main looper can also be quit here, which
        /// Android refuses with an exception.
        /// </summary>
        public void Quit() => queue.CompleteAdding();
    }

    [Register("android/os/Handler", DoNotGenerateAcw = true)]
    public class Handler : Java.Lang.Object
    {
        readonly Action<Message> callback;
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }
        public Handler(Looper looper) { Looper = looper; }
        public Handler(Action<Message> handler) : this() { callback = handler; }
        public Handler(Looper looper, Action<Message> handler) : this(looper) { callback = handler; }
        protected Handler(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Looper = Looper.MainLooper; }

        public Looper Looper { get; }

        public virtual void HandleMessage(Message msg) => callback?.Invoke(msg);
        public void DispatchMessage(Message msg) => HandleMessage(msg);

        /// <summary>
        /// This returns true even after the looper has quit and the action is dropped, whereas
        /// Android returns false then.
        /// </summary>
        public bool Post(Action action) { Looper.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis)
        {
            var timer = default(Timer);
            timer = new Timer(_ => { timer.Dispose(); Looper.Post(action); }, null, delayMillis, Timeout.Infinite);
            return true;
        }
        public bool SendMessage(Message msg) { msg.Target = this; return Post(() => DispatchMessage(msg)); }
        public Message ObtainMessage(int what) => Message.Obtain(this, what);
        public Message ObtainMessage(int what, Java.Lang.Object obj) => Message.Obtain(this, what, obj);
        public Message ObtainMessage(int what, int arg1, int arg2) => Message.Obtain(this, what, arg1, arg2);
        public Message ObtainMessage(int what, int arg1, int arg2, Java.Lang.Object obj) => Message.Obtain(this, what, arg1, arg2, obj);
    }

    [Register("android/os/Message", DoNotGenerateAcw = true)]
    public sealed class Message : Java.Lang.Object, IParcelable
    {
        public int What { get; set; }
        public int Arg1 { get; set; }
        public int Arg2 { get; set; }
        public Java.Lang.Object Obj { get; set; }
        public Bundle Data { get; set; } = new Bundle();
        public Messenger ReplyTo { get; set; }
        public Handler Target { get; set; }
        public static Message Obtain() => new Message();
        public static Message Obtain(Handler h, int what) => new Message { Target = h, What = what };
        public static Message Obtain(Handler h, int what, int arg1, int arg2) => new Message { Target = h, What = what, Arg1 = arg1, Arg2 = arg2 };
        public static Message Obtain(Handler h, int what, int arg1, int arg2, Java.Lang.Object obj) => new Message { Target = h, What = what, Arg1 = arg1, Arg2 = arg2, Obj = obj };
        public static Message Obtain(Handler h, int what, Java.Lang.Object obj) => new Message { Target = h, What = what, Obj = obj };
        public void SendToTarget() => Target?.SendMessage(this);
    }

    public interface IBinder : IJavaObject, Java.Interop.IJavaPeerable { }

    [Register("android/os/Binder", DoNotGenerateAcw = true)]
    public class Binder : Java.Lang.Object, IBinder
    {
        public Binder() { }
        protected Binder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    /// <summary>A messenger's binder leads back to its handler, so a messenger made from the binder sends to the same handler.</summary>
    [Register("android/os/Messenger", DoNotGenerateAcw = true)]
    public sealed class Messenger : Java.Lang.Object, IParcelable
    {
        sealed class MessengerBinder : Binder { public Handler Handler; }
        readonly Handler target;
        public Messenger(Handler target) { this.target = target; Binder = new MessengerBinder { Handler = target }; }
        public Messenger(IBinder target) { Binder = target; this.target = (target as MessengerBinder)?.Handler; }
        public IBinder Binder { get; }
        public void Send(Message message) => target?.SendMessage(message);
    }

    [Register("android/os/PowerManager", DoNotGenerateAcw = true)]
    public class PowerManager : Java.Lang.Object
    {
        public bool IsPowerSaveMode => false;
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        [Register("android/os/PowerManager$WakeLock", DoNotGenerateAcw = true)]
        public sealed class WakeLock : Java.Lang.Object
        {
            public bool IsHeld { get; private set; }
            public void Acquire() => IsHeld = true;
            /// <summary>
            /// The timeout is ignored and acquires are not counted: the lock stays held until
            /// Release, and one Release clears it. Android's lock frees itself after the timeout
            /// and is reference counted by default.
            /// </summary>
            public void Acquire(long timeout) => IsHeld = true;
            public void Release() => IsHeld = false;
        }
    }

    [Flags] public enum WakeLockFlags { Partial = 1, ScreenDim = 6, ScreenBright = 10, Full = 26 }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;
        /// <summary>
        /// Only this process's own pid is acted on, and it exits with code 0 through
        /// Environment.Exit, whereas Android kills the process with a signal. Any other pid is
        /// ignored.
        /// </summary>
        public static void KillProcess(int pid) { if (pid == Environment.ProcessId) Environment.Exit(0); }
    }

    [Register("android/os/CancellationSignal", DoNotGenerateAcw = true)]
    public sealed class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }
        public void Cancel() => IsCanceled = true;
    }
}
