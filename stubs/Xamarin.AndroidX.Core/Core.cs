// Stands in for AndroidX Core (NotificationCompat, NotificationManagerCompat, ContextCompat, ActivityCompat, TextViewCompat): compat calls go straight to the Mono.Android stand-in.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Widget;

namespace AndroidX.Core.App
{
    [Register("androidx/core/app/NotificationCompat", DoNotGenerateAcw = true)]
    public class NotificationCompat : Java.Lang.Object
    {
        [Register("androidx/core/app/NotificationCompat$Action", DoNotGenerateAcw = true)]
        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent) { Icon = icon; Title = title; ActionIntent = intent; }
            public int Icon { get; }
            public string Title { get; }
            public PendingIntent ActionIntent { get; }
        }

        [Register("androidx/core/app/NotificationCompat$Style", DoNotGenerateAcw = true)]
        public abstract class Style : Java.Lang.Object { }

        [Register("androidx/core/app/NotificationCompat$Builder", DoNotGenerateAcw = true)]
        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            readonly List<Action> actions = new List<Action>();
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            /// <summary>
            /// Ignored here, like SetColor, SetWhen, SetGroup, SetGroupSummary and SetStyle below;
            /// AndroidX stores each on the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetColor(int argb) => this;
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            /// <summary>
            /// False clears nothing here, while AndroidX removes the ongoing flag; SetAutoCancel
            /// below behaves alike.
            /// </summary>
            public Builder SetOngoing(bool ongoing) { if (ongoing) n.Flags |= NotificationFlags.OngoingEvent; return this; }
            public Builder SetWhen(long when) => this;
            public Builder SetAutoCancel(bool autoCancel) { if (autoCancel) n.Flags |= NotificationFlags.AutoCancel; return this; }
            public Builder SetChannelId(string channelId) { n.ChannelId = channelId; return this; }
            public Builder SetGroup(string groupKey) => this;
            public Builder SetGroupSummary(bool isGroupSummary) => this;
            public Builder SetStyle(Style style) => this;
            public Builder AddAction(Action action) { actions.Add(action); return this; }
            /// <summary>
            /// Returns the same Notification on every call and leaves the added actions off it;
            /// AndroidX builds a new notification that carries them.
            /// </summary>
            public Notification Build() => n;
        }
    }

    [Register("androidx/core/app/NotificationManagerCompat", DoNotGenerateAcw = true)]
    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        readonly NotificationManager manager;
        NotificationManagerCompat(NotificationManager manager) { this.manager = manager; }
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));
        public void Notify(int id, Notification notification) => manager.Notify(id, notification);
        public void Cancel(int id) => manager.Cancel(id);
        public bool AreNotificationsEnabled() => manager.AreNotificationsEnabled();
    }

    public class ActivityCompat : Java.Lang.Object
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public const int ReceiverExported = 2, ReceiverNotExported = 4;
        /// <summary>Every permission counts as granted on this machine.</summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => Android.Content.PM.Permission.Granted;
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
    }
}

namespace AndroidX.Core.Widget
{
    public class TextViewCompat : Java.Lang.Object
    {
        public const int AutoSizeTextTypeUniform = 1;
        public static void SetAutoSizeTextTypeUniformWithConfiguration(TextView textView, int autoSizeMinTextSize, int autoSizeMaxTextSize, int autoSizeStepGranularity, int unit) =>
            textView.SetAutoSizeTextTypeUniformWithConfiguration(autoSizeMinTextSize, autoSizeMaxTextSize, autoSizeStepGranularity, unit);
        /// <summary>
        /// Empty here, so the text view's auto-size type is left unchanged; AndroidX applies the
        /// given type.
        /// </summary>
        public static void SetAutoSizeTextTypeWithDefaults(TextView textView, int autoSizeTextType) { }
    }
}
