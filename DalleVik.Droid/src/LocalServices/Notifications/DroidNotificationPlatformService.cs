/*
 * Checks and requests the Android notification permission for the shared notification service. On
 * platform major version 13 or later it uses the POST_NOTIFICATIONS runtime permission and the
 * system request dialog. Below 13 it checks whether notifications are enabled and can only send
 * the user to the app's notification settings. A stored preference records that a request was
 * already made. RequestPermissionAsync sets that preference on every call, which changes how later
 * calls behave.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using DalleVik.Portable.Services.Notification;
using Xamarin.Essentials;
namespace DalleVik.Droid.LocalServices.Notifications
{
    public class DroidNotificationPlatformService : INotificationPlatformService
    {
        /// <summary>
        /// Request code sent with the runtime permission request; the activity receives the result
        /// under this code.
        /// </summary>
        public const int PostNotificationsRequestCode = 987;
        private const string DroidHasPriorPermissionRequestPreferenceKey = "DroidHasPriorPermissionRequestPreferenceKey";
        private readonly Portable.Services.IXamarinEssentialsService xamarinEssentialsService;
        private Android.App.NotificationManager notificationManager;

        /// <summary>
        /// Resolved from the main activity on first use and then cached. The as-cast yields null if
        /// the returned service is not a NotificationManager.
        /// </summary>
        protected Android.App.NotificationManager NotificationManager => notificationManager ?? (notificationManager = MainActivity.Activity.GetSystemService(Android.Content.Context.NotificationService) as Android.App.NotificationManager);

        public DroidNotificationPlatformService(
            Portable.Services.IXamarinEssentialsService xamarinEssentialsService)
        {
            this.xamarinEssentialsService = xamarinEssentialsService ?? throw new ArgumentNullException(nameof(xamarinEssentialsService));
        }

        public Task<bool> HasPriorPermissionRequestAsync()
        {
            // When nothing is stored yet, versions below 13 count as already asked, and 13 or
            // later as not yet asked.
            var fallback = xamarinEssentialsService.MajorPlaformVersion < 13;
            return Task.FromResult(
                xamarinEssentialsService.PreferencesGet(DroidHasPriorPermissionRequestPreferenceKey, fallback));
        }

        public Task<bool> HasPermissionAsync()
        {
            if (xamarinEssentialsService.MajorPlaformVersion < 13)
            {
                return Task.FromResult(NotificationManager.AreNotificationsEnabled());
            }

            return Task.FromResult(ContextCompat.CheckSelfPermission(
                    Android.App.Application.Context,
                    Android.Manifest.Permission.PostNotifications) ==
                Android.Content.PM.Permission.Granted);
        }

        public async Task RequestPermissionAsync(bool overrideDenied = true)
        {
            try
            {
                if (await HasPermissionAsync())
                {
                    return;
                }

                var priorPermissionRequest = await HasPriorPermissionRequestAsync();
                // Below 13, both branches open the settings screen. With overrideDenied false, a
                // user who was already asked therefore gets nothing.
                if (xamarinEssentialsService.MajorPlaformVersion < 13)
                {
                    if (!priorPermissionRequest)
                    {
                        OpenNotificationSettings();
                        return;
                    }

                    if (overrideDenied)
                    {
                        OpenNotificationSettings();
                        return;
                    }
                }
                else if (!priorPermissionRequest)
                {
                    // On 13 or later the system dialog is shown at most once. After the preference
                    // is set, later calls return without prompting.
                    ActivityCompat.RequestPermissions(MainActivity.Activity,
                        new[] { Android.Manifest.Permission.PostNotifications },
                        PostNotificationsRequestCode);
                }
            }
            finally
            {
                // This runs even when permission was already granted or an exception was thrown,
                // so any call marks the request as made.
                xamarinEssentialsService.PreferencesSet(DroidHasPriorPermissionRequestPreferenceKey, true);
            }
        }

        private void OpenNotificationSettings()
        {
            var context = Android.App.Application.Context;
            var packageName = context.PackageName;
            Android.Content.Intent intent;

            // From Android 8.0 (O) there is a screen for the app's notification settings. Earlier
            // versions open the app's details page instead, addressed by a package URI.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                intent = new Android.Content.Intent(Android.Provider.Settings.ActionAppNotificationSettings)
                    .AddFlags(Android.Content.ActivityFlags.NewTask)
                    .PutExtra(Android.Provider.Settings.ExtraAppPackage, packageName);
            }
            else
            {
                intent = new Android.Content.Intent(Android.Provider.Settings.ActionApplicationSettings)
                    .AddFlags(Android.Content.ActivityFlags.NewTask)
                    .SetData(Android.Net.Uri.FromParts("package", packageName, null));
            }

            context.StartActivity(intent);
        }
    }
}
