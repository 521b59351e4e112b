/*
 * Android parts of group ride: a service and local notifications. DroidGroupRideService adds
 * starting and stopping a GroupRideForegroundService around the shared group ride logic in its
 * base class. DroidLocalNotificationService checks its input, builds a notification for the
 * running Android version and posts it under an id that counts up. Tapping the notification opens
 * MainActivity with the caller's data as intent extras.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Android.App;
using DalleVik.Portable;
using DalleVik.Portable.Common;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.GroupRide;
using DalleVik.Portable.Storage;

namespace DalleVik.Droid.LocalServices.GroupRide
{
    /// <summary>
    /// Only the start and stop of a group ride change here; every constructor argument goes
    /// straight to the base class.
    /// </summary>
    public class DroidGroupRideService : GroupRideServiceBase
    {
        public DroidGroupRideService(
            ISingletonRepository<User> userRepository,
            IAuthStateService authStateService,
            ILocationService locationService,
            IGroupRideServiceClient groupRideServiceClient,
            GroupRideUpdateRegulator trackerRegulator,
            DeviceInformationServiceBase deviceInformationService,
            IEventHub eventHub,
            IGroupRideDeviceProfileRepository groupRideDeviceProfileRepository,
            IRiderProfileServiceClient riderProfileServiceClient,
            IConfigurationService configurationService,
            ILocalNotificationService localNotificationService,
            IRepository<GroupMessage> groupMessageRepository,
            IRepository<RecentGroup> recentGroupRepository,
            IForegroundTrackerService foregroundTrackerService,
            IFeatureService featureService,
            IGroupSummaryRepository groupSummaryRepository,
            IRideRecordingService rideRecordingService,
            IThreadInvocationHelper threadHelper)
            : base(
                userRepository, authStateService, locationService, groupRideServiceClient, trackerRegulator,
                configurationService, deviceInformationService, eventHub, groupRideDeviceProfileRepository,
                riderProfileServiceClient, localNotificationService, groupMessageRepository, recentGroupRepository,
                foregroundTrackerService, featureService, groupSummaryRepository, rideRecordingService, threadHelper)
        {
        }

        /// <summary>
        /// The foreground service is started before the base logic, so it is already running when
        /// the ride starts.
        /// </summary>
        public override async Task StartGroupRide(Func<bool> isGroupRideVisible)
        {
            StartService();
            await base.StartGroupRide(isGroupRideVisible);
        }

        /// <summary>
        /// The service is stopped before the base class ends the ride.
        /// </summary>
        public override async Task StopGroupRide()
        {
            StopService();
            await base.StopGroupRide();
        }

        private void StartService()
        {
            ForegroundServiceBase.StartService(
              MainActivity.Activity,
              typeof(GroupRideForegroundService),
              true);
        }

        private void StopService()
        {
            ForegroundServiceBase.StopService(
                MainActivity.Activity,
                typeof(GroupRideForegroundService));
        }
    }

    public class DroidLocalNotificationService : ILocalNotificationService
    {
        /// <summary>
        /// The small status bar icon shown with each local notification.
        /// </summary>
        private const int NotificationIconResourceId = Resource.Drawable.ic_stat_notify;

        /// <summary>
        /// Used as the notification id and as the PendingIntent request code. It goes up by one for
        /// each notification, so a new one does not replace an earlier one.
        /// </summary>
        private int notifyIndex;

        /// <summary>
        /// Fetched from the application context each time it is used, not cached.
        /// </summary>
        protected NotificationManager NotificationManager =>
                (NotificationManager)Application.Context.GetSystemService(Application.NotificationService);

        public void Show(string title, string message, string channel)
        {
            Show(title, message, channel, null);
        }

        /// <summary>
        /// Throws ArgumentException for a null or empty title, message or channel, so nothing is
        /// posted unless all three are given.
        /// </summary>
        public void Show(string title, string message, string channel, IDictionary<string, string> notificationData)
        {
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentException("Title cannot be null or empty", nameof(title));
            }

            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentException("Message cannot be null or empty", nameof(message));
            }

            if (string.IsNullOrEmpty(channel))
            {
                throw new ArgumentException("Channel cannot be null or empty", nameof(channel));
            }

            var notification = this.BuildNotification(title, message, channel, notificationData);
            // Post-increment: the id is the value BuildPendingIntent used for its request code,
            // and the next call gets the next id.
            this.NotificationManager.Notify(this.notifyIndex++, notification);
        }

        private Notification BuildNotification(string title, string message, string channel,
            IDictionary<string, string> notificationData)
        {
            Notification notification = null;
            if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.O)
            {
                notification = this.BuildNotificationForOreoAndAbove(title, message, channel, notificationData);
            }
            else
            {
                notification = this.BuildNotificationForBelowOreo(title, message, notificationData);
            }

            // Assigning the flags, rather than adding to them, leaves AutoCancel as the only flag,
            // so a tap removes the notification.
            notification.Flags = NotificationFlags.AutoCancel;

            return notification;
        }

        /// <summary>
        /// Oreo and later need a channel id; an optional "NotificationGroupName" entry in the data
        /// groups notifications that share it.
        /// </summary>
        private Notification BuildNotificationForOreoAndAbove(string title, string message, string channel,
            IDictionary<string, string> notificationData)
        {
            var pendingIntent = this.BuildPendingIntent(notificationData);

            var notificationBuilder = new Notification.Builder(Application.Context, channel)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(NotificationIconResourceId)
                .SetContentIntent(pendingIntent);

            if (notificationData != null
                && notificationData.TryGetValue("NotificationGroupName", out string groupName))
            {
                notificationBuilder.SetGroup(groupName);
            }

            return notificationBuilder.Build();
        }

        /// <summary>
        /// Below Oreo the channel is not used, and every notification is marked as a group summary.
        /// </summary>
        private Notification BuildNotificationForBelowOreo(string title, string message,
            IDictionary<string, string> notificationData)
        {
            var pendingIntent = this.BuildPendingIntent(notificationData);

            var notificationBuilder = new AndroidX.Core.App.NotificationCompat.Builder(Application.Context)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(NotificationIconResourceId)
                .SetContentIntent(pendingIntent)
                .SetGroupSummary(true);

            return notificationBuilder.Build();
        }

        private PendingIntent BuildPendingIntent(IDictionary<string, string> notificationData)
        {
            var intent = new Android.Content.Intent(Application.Context, typeof(MainActivity));
            // This extra is always set, so MainActivity can tell it was opened from a local
            // notification.
            intent.PutExtra("LocalNotificationIndicator", true);

            if (notificationData != null)
            {
                foreach (var keyValue in notificationData)
                {
                    intent.PutExtra(keyValue.Key, keyValue.Value);
                }
            }
            // Android S and later require a mutability flag, so Immutable is used there and
            // OneShot before it; UpdateCurrent is added in both cases.
            var pendingIntentFlag = ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.S)
                ? PendingIntentFlags.Immutable
                : PendingIntentFlags.OneShot;

            // The request code is the id of the notification being built, so every notification
            // gets its own PendingIntent with its own extras.
            return PendingIntent.GetActivity(
                Application.Context,
                this.notifyIndex,
                intent,
                pendingIntentFlag | PendingIntentFlags.UpdateCurrent);
        }
    }
}
