/*
 * Opens the system per-app language screen for this app on Android 13 and later, and does nothing
 * on earlier versions.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using DalleVik.Portable.Services.Device;
using Splat;

namespace DalleVik.Droid.LocalServices
{
    public class DroidAppSettingsService : IAppSettingsService, IEnableLogger
    {
        public DroidAppSettingsService()
        {
        }

        public void OpenLanguageSettings()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                string packageName = global::Android.App.Application.Context.PackageName;
                // NewTask is needed because the activity is started from the application context
                // rather than from an activity; the data URI has the form package:<name>.
                Intent intent = new Intent("android.settings.APP_LOCALE_SETTINGS")
                 .AddFlags(ActivityFlags.NewTask).SetData(Android.Net.Uri.FromParts("package", packageName, null));

                try
                {
                    global::Android.App.Application.Context.StartActivity(intent);
                }
                catch (ActivityNotFoundException ex)
                {
                    this.Log().Error(ex, "Could not open app language settings:");
                }
            }
        }
    }
}
