// Stands in for AndroidX Browser custom tabs (CustomTabsIntent, CustomTabsActivityManager, CustomTabsHelper): no browser here, so launching a tab starts an ACTION_VIEW intent.
using System;
using Android.Content;
using Android.Runtime;

namespace AndroidX.Browser.CustomTabs
{
    public sealed class CustomTabsSession : Java.Lang.Object { }

    public class CustomTabsActivityManager : Java.Lang.Object
    {
        public CustomTabsActivityManager(Android.App.Activity parentActivity) { }
        public CustomTabsSession Session { get; } = new CustomTabsSession();
    }

    public static class CustomTabsHelper
    {
        public static string[] Packages { get; } = { "com.android.chrome" };
        /// <summary>No browser package is installed here.</summary>
        public static string GetPackageNameToUse(Context context) => null;
    }

    public sealed class CustomTabColorSchemeParams : Java.Lang.Object
    {
        public sealed class Builder : Java.Lang.Object
        {
            public Builder SetToolbarColor(int toolbarColor) => this;
            public CustomTabColorSchemeParams Build() => new CustomTabColorSchemeParams();
        }
    }

    public sealed class CustomTabsIntent : Java.Lang.Object
    {
        public const int ColorSchemeSystem = 0, ColorSchemeLight = 1, ColorSchemeDark = 2;
        CustomTabsIntent() { }
        public Intent Intent { get; } = new Intent(Intent.ActionView);
        public void LaunchUrl(Context context, Android.Net.Uri url) { Intent.SetData(url); context.StartActivity(Intent); }

        public sealed class Builder : Java.Lang.Object
        {
            public Builder() { }
            public Builder(CustomTabsSession session) { }
            /// <summary>
            /// These setters keep nothing, so Build always gives the same plain ACTION_VIEW intent;
            /// in AndroidX they add title, URL-bar and color extras to it.
            /// </summary>
            public Builder SetShowTitle(bool showTitle) => this;
            public Builder SetUrlBarHidingEnabled(bool enabled) => this;
            public Builder SetColorSchemeParams(int colorScheme, CustomTabColorSchemeParams @params) => this;
            public CustomTabsIntent Build() => new CustomTabsIntent();
        }
    }
}
