// Stands in for Mono.Android's Android.App (Application, Activity, Service, notifications, manifest attributes): lifecycles are driven by the host and by StartActivity/StartService.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Theme { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public bool NoHistory { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; } = true;
        public string Process { get; set; }
        public Android.Content.PM.ForegroundService ForegroundServiceType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public int Priority { get; set; }
    }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }
    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }
    [Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }
    [Flags] public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000, Immutable = 0x04000000, Mutable = 0x02000000 }

    [Register("android/app/Application", DoNotGenerateAcw = true)]
    public class Application : ContextWrapper
    {
        public Application() { Context = this; }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { Context = this; }
        public static Context Context { get; private set; }
        public virtual void OnCreate() { }
        public override Context ApplicationContext => this;
    }

    [Register("android/app/Activity", DoNotGenerateAcw = true)]
    public class Activity : ContextWrapper
    {
        readonly Dictionary<int, View> views = new Dictionary<int, View>();
        public Activity() { }
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Intent Intent { get; set; } = new Intent(Intent.ActionMain);
        public Window Window { get; } = new Window();
        public ActionBar ActionBar { get; } = new ActionBar();
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public bool IsFinishing { get; private set; }
        public virtual Application Application => Application.Context as Application;
        public WindowManagerLayoutParams WindowManagerLayoutParams => Window.Attributes;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        /// <summary>Runs a lifecycle step from the host (create, start, resume, pause, stop, destroy).</summary>
        public void PerformCreate(Bundle state) => OnCreate(state);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformDestroy() => OnDestroy();
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        /// <summary>
        /// A layout id inflates nothing here, unlike Android, which inflates the layout into the
        /// window.
        /// </summary>
        public virtual void SetContentView(int layoutResID) { }
        public virtual void SetContentView(View view) => ((ViewGroup)Window.DecorView).AddView(view);
        /// <summary>
        /// Ids are looked up only in this activity's own table, which nothing shown fills, so this
        /// gives null, where Android searches the view hierarchy.
        /// </summary>
        public T FindViewById<T>(int id) where T : View => views.TryGetValue(id, out var v) ? v as T : null;
        /// <summary>
        /// The request code is dropped and OnActivityResult is never called back, unlike Android,
        /// which delivers the started activity's result.
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode) => StartActivity(intent);
        /// <summary>
        /// Only IsFinishing is set; unlike Android, no pause, stop or destroy follows, since the
        /// host drives those steps.
        /// </summary>
        public virtual void Finish() { IsFinishing = true; }
        public bool MoveTaskToBack(bool nonRoot) => true;
        public void SetResult(Result resultCode) { }
        public void SetResult(Result resultCode, Intent data) { }
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);
        /// <summary>
        /// No permission prompt appears and no result comes back, unlike Android, which asks the
        /// user and reports the answer to the activity.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) { }
    }

    [Register("android/app/Service", DoNotGenerateAcw = true)]
    public abstract class Service : ContextWrapper
    {
        protected Service() { }
        protected Service(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual bool OnUnbind(Intent intent) => false;
        public virtual void OnDestroy() { }
        /// <summary>
        /// No notification is posted and the service is not marked foreground, unlike Android,
        /// which shows the notification.
        /// </summary>
        public void StartForeground(int id, Notification notification) { }
        public void StartForeground(int id, Notification notification, Android.Content.PM.ForegroundService foregroundServiceType) { }
        public void StopForeground(bool removeNotification) { }
        public void StopSelf() => StopService(new Intent(this, GetType()));
        /// <summary>
        /// The start id is ignored and the service always stops, unlike Android, which stops only
        /// when the id is the latest start.
        /// </summary>
        public void StopSelf(int startId) => StopSelf();
    }

    [Register("android/app/Notification", DoNotGenerateAcw = true)]
    public class Notification : Java.Lang.Object, IParcelable
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public NotificationFlags Flags { get; set; }

        [Register("android/app/Notification$Style", DoNotGenerateAcw = true)]
        public abstract class Style : Java.Lang.Object { }

        [Register("android/app/Notification$BigPictureStyle", DoNotGenerateAcw = true)]
        public class BigPictureStyle : Style
        {
            public BigPictureStyle BigPicture(Android.Graphics.Bitmap b) => this;
        }

        [Register("android/app/Notification$Builder", DoNotGenerateAcw = true)]
        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetSmallIcon(int icon) => this;
            /// <summary>
            /// Auto-cancel leaves Flags unchanged here, unlike Android, which sets the AutoCancel
            /// flag; SetOngoing likewise leaves OngoingEvent unset.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetStyle(Style style) => this;
            public Builder SetChannelId(string channelId) { n.ChannelId = channelId; return this; }
            public Builder SetOngoing(bool ongoing) => this;
            public Builder SetColor(int argb) => this;
            public Builder SetGroup(string groupKey) => this;
            /// <summary>
            /// Every call returns the same object, so setters called after Build change
            /// notifications already built, unlike Android, which builds a new one each time.
            /// </summary>
            public Notification Build() => n;
        }
    }

    [Register("android/app/ActionBar", DoNotGenerateAcw = true)]
    public class ActionBar : Java.Lang.Object
    {
        readonly List<Tab> tabs = new List<Tab>();
        public Java.Lang.ICharSequence TitleFormatted { get; set; }
        public string Title { get => TitleFormatted?.ToString(); set => TitleFormatted = value == null ? null : new Java.Lang.String(value); }
        public bool IsShowing { get; private set; } = true;
        /// <summary>
        /// Nothing here adds tabs, so TabCount stays zero and GetTabAt throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int TabCount => tabs.Count;
        public Tab GetTabAt(int index) => tabs[index];
        public void Show() => IsShowing = true;
        public void Hide() => IsShowing = false;
        public void SetIcon(Android.Graphics.Drawables.Drawable icon) { }
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) { }
        public void SetStackedBackgroundDrawable(Android.Graphics.Drawables.Drawable d) { }
        public void SetDisplayShowTitleEnabled(bool showTitle) { }
        public void SetDisplayUseLogoEnabled(bool useLogo) { }
        public void SetDisplayShowCustomEnabled(bool showCustom) { }
        public void SetDisplayShowHomeEnabled(bool showHome) { }

        public class Tab : Java.Lang.Object
        {
            public string Text { get; private set; }
            public Android.Graphics.Drawables.Drawable Icon { get; private set; }
            public Tab SetText(string text) { Text = text; return this; }
            public Tab SetIcon(Android.Graphics.Drawables.Drawable icon) { Icon = icon; return this; }
            public Tab SetIcon(int resId) => SetIcon(Android.Content.Res.Resources.System.GetDrawable(resId));
            public Tab SetContentDescription(string contentDesc) => this;
        }
    }

    [Flags] public enum NotificationFlags { None = 0, OngoingEvent = 2, AutoCancel = 16, ForegroundService = 64 }

    [Register("android/app/NotificationChannel", DoNotGenerateAcw = true)]
    public sealed class NotificationChannel : Java.Lang.Object, IParcelable
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; set; }
        public NotificationImportance Importance { get; set; }
        public string Description { get; set; }
    }

    /// <summary>Keeps the posted notifications, so the host can show what a status bar would (each new text is written out) and tap the last one posted.</summary>
    [Register("android/app/NotificationManager", DoNotGenerateAcw = true)]
    public class NotificationManager : Java.Lang.Object
    {
        public static readonly Dictionary<int, Notification> Posted = new Dictionary<int, Notification>();
        public static Notification Last { get; private set; }
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        /// <summary>
        /// Channels are kept but Notify never checks them, so a notification is shown even for an
        /// unknown channel, which Android on 8.0 and later does not post.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => channels[channel.Id] = channel;

        public void Notify(int id, Notification notification)
        {
            lock (Posted)
            {
                if (!Posted.TryGetValue(id, out var shown) || (shown.Title, shown.Text) != (notification.Title, notification.Text))
                    Console.WriteLine($"[notification] {notification.Title}: {notification.Text}");
                Posted[id] = Last = notification;
            }
        }

        /// <summary>
        /// The tag is ignored, so notifications that share an id but differ in tag replace each
        /// other, unlike Android, which keys them by tag and id together.
        /// </summary>
        public void Notify(string tag, int id, Notification notification) => Notify(id, notification);
        public void Cancel(int id) { lock (Posted) if (Posted.Remove(id, out var n) && n == Last) Last = null; }
        public bool AreNotificationsEnabled() => true;
    }

    [Register("android/app/PendingIntent", DoNotGenerateAcw = true)]
    public sealed class PendingIntent : Java.Lang.Object, IParcelable
    {
        readonly Context context;
        readonly Action<Context, Intent> send;
        PendingIntent(Context context, Intent intent, Action<Context, Intent> send) { this.context = context; Intent = intent; this.send = send; }
        public Intent Intent { get; }
        /// <summary>
        /// The request code and flags are ignored, so every call makes a new PendingIntent, unlike
        /// Android, which matches existing ones and honours UpdateCurrent, CancelCurrent, OneShot
        /// and NoCreate.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, (c, i) => c.StartActivity(new Intent(i).AddFlags(ActivityFlags.NewTask)));
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, (c, i) => c.SendBroadcast(i));
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, (c, i) => c.StartService(i));

        /// <summary>Does what the intent was made for, as the app that made it (a tap on its notification).</summary>
        public void Send() => send(context, Intent);
    }
}
