/*
 * Runs a location foreground service while a group ride is active. At start it resolves the group
 * ride service. It then starts a timer whose ticks check the ride's visibility on a background
 * thread and pass it to Update on the main thread. It also subscribes to tracker updates, whose
 * nearby-rider count rewrites the notification text. The notification carries a stop button whose
 * broadcast action matches the receiver registered in AdditionalServiceSetup. timerMutex
 * serializes timer creation and disposal, and serviceRunning together with subToken gate the event
 * handling.
 */
using System;
using System.Timers;
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using DalleVik.Portable;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services.GroupRide;
using Splat;

namespace DalleVik.Droid
{
    [Service(ForegroundServiceType = Android.Content.PM.ForegroundService.TypeLocation)]
    public class GroupRideForegroundService: ForegroundServiceBase, IEnableLogger
    {
        /// <summary>
        /// The same action string is used by the notification button's intent and by the receiver's
        /// filter.
        /// </summary>
        public const string StopGroupRideCommand = "com.rensaren.ridecommand.groupride.stopgroupride";
        private const int NotificationId = 103844;
        private const string NotifificationChannelId = "com.rensaren.ridecommand.groupride";
        private const int RequestCode = 2;

        /// <summary>
        /// The rider count shown in the notification; it stays 0 until the first tracker update.
        /// </summary>
        private int sharedCount;
        private bool serviceRunning;
        private IEventHub eventHub;
        /// <summary>
        /// The subscription token, which is non-null only while subscribed.
        /// </summary>
        private object subToken;

        private GroupRideForegroundServiceBroadcastReceiver broadcastReceiver;
        private IGroupRideService groupRideService;
        private System.Timers.Timer timer;
        /// <summary>
        /// Ensures StartTimer and StopTimer do not run over each other.
        /// </summary>
        private SafeMutex timerMutex = new SafeMutex();

        public GroupRideForegroundService()
        {
        }

        public IEventHub EventHub
        {
            get
            {
                // Resolved on first use. If that fails, a warning is logged and null is returned,
                // and callers using ?. then skip subscribing.
                if (eventHub == null)
                {
                    try
                    {
                        eventHub = AppIoC.Resolve<IEventHub>();
                    }
                    catch (Exception ex)
                    {
                        this.Log().Warn(ex, "Could not resolve event hub in the GroupRideForegroundService; Notification text not updating");
                    }
                }

                return eventHub;
            }
        }

        /// <summary>
        /// This is async void, so the base class does not wait for it; on any failure the error is
        /// logged and the service stops itself.
        /// </summary>
        public async override void StartServiceWork()
        {
            try
            {
                groupRideService = AppIoC.Resolve<IGroupRideService>();

                await StartTimer();
                // The event subscription is made only after the timer has started.
                ThrowAwaySetup();
            }
            catch (Exception ex)
            {
                this.Log().Error(ex, "Failed to start group ride foreground service.");
                StopSelf();
            }
        }

        public async override void StopServiceWork()
        {
            // The timer is stopped before the event subscription is removed.
            await StopTimer();
            ThrowAwayTeardown();
        }

        public override int GetNotificationId()
        {
            return NotificationId;
        }

        public override string GetTitleText()
        {
            return StringResources.GroupRideNotificationTitle;
        }

        public override string GetContentText()
        {
            // A count of 1 picks the singular text. A count of 0 or 3 goes through the format
            // string with that number.
            if (sharedCount == 1)
            {
                return StringResources.GroupRideNotificationOneRiderContext;
            }

            return string.Format(StringResources.GroupRideNotificationManyRidersContext, sharedCount);
        }

        public void UpdateNotificationStats(int sharedCount)
        {
            // An unchanged count returns early, so the same notification is not posted again.
            if (this.sharedCount == sharedCount)
            {
                return;
            }

            this.sharedCount = sharedCount;
            UpdateNotification();
        }

        protected override System.Collections.Generic.IEnumerable<NotificationCompat.Action> GetNotificationActions()
        {
            var actionIntent = new Intent(StopGroupRideCommand);
            // CancelCurrent replaces any earlier pending intent for the same action and request
            // code 0.
            var pendingIntentAction = PendingIntent.GetBroadcast(ApplicationContext, 0, actionIntent, Android.App.PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);
            var action = new NotificationCompat.Action(Resource.Drawable.push_small, StringResources.GroupRideNotificationButtonText.ToUpper(), pendingIntentAction);
            return new System.Collections.Generic.List<NotificationCompat.Action>() { action };
        }

        protected override string GetChannelId()
        {
            return NotifificationChannelId;
        }

        protected override string GetChannelName()
        {
            return StringResources.GroupRideNotificationChannelTitle;
        }

        protected override string GetChannelDescription()
        {
            return StringResources.GroupRideNotificationChannelDescription;
        }

        protected override int GetRequestCode()
        {
            return RequestCode;
        }

        protected override void AdditionalServiceSetup()
        {
            broadcastReceiver = new GroupRideForegroundServiceBroadcastReceiver();
            var intentFilter = new IntentFilter(StopGroupRideCommand);
            // The receiver is registered as not exported.
            this.RegisterReceiver(broadcastReceiver, intentFilter, (ActivityFlags)ContextCompat.ReceiverNotExported);
        }

        protected override void AdditionalServiceTeardown()
        {
            try
            {
                // Any exception from unregistering is written to the console rather than thrown
                // out of the teardown.
                this.UnregisterReceiver(broadcastReceiver);
            }
            catch (Exception unregisterReceiverException)
            {
                Console.WriteLine(unregisterReceiverException);
            }
        }

        private async System.Threading.Tasks.Task StartTimer()
        {
            var isLocked = false;

            try
            {
                // isLocked records whether the wait succeeded, so the finally block releases only
                // a mutex it actually holds.
                isLocked = await timerMutex.WaitAsync();

                timer = GroupRideServiceBase.CreateGroupRideTimer((sender, e) =>
                {
                    var threadHelper = AppIoC.Resolve<IThreadInvocationHelper>();
                    // Visibility is computed off the main thread, then Update is sent to the main
                    // thread. Both calls are fire-and-forget, so a tick never waits on them.
                    threadHelper.InvokeOnBackgroundThread(() =>
                    {
                        var isVisible = groupRideService.IsGroupRideVisibleFunction();
                        threadHelper.InvokeOnMainThreadAsync(() => Update(isVisible)).Forget();
                    }).Forget();
                });
                timer.Start();
            }
            finally
            {
                if (isLocked)
                {
                    timerMutex.Release();
                }
            }
        }

        private async System.Threading.Tasks.Task StopTimer()
        {
            var isLocked = false;

            try
            {
                isLocked = await timerMutex.WaitAsync();

                // After the first stop the timer is null, so later calls do nothing.
                if (timer != null)
                {
                    timer.Stop();
                    timer.Enabled = false;
                    timer.Dispose();
                    timer = null;
                }
            }
            finally
            {
                if (isLocked)
                {
                    timerMutex.Release();
                }

            }
        }

        private async System.Threading.Tasks.Task Update(bool isGroupRideVisible)
        {
            // The group ride service is null when resolving it failed in StartServiceWork.
            if (groupRideService != null)
            {
                await groupRideService.Update(isGroupRideVisible);
            }
        }

        private void ThrowAwaySetup()
        {
            // Subscribing happens only once, even if setup runs again.
            if (subToken == null)
            {
                subToken = EventHub?.SubscribeOnUiThread<TrackerUpdateMessage>(this.ThrowAwayOnUpdate);
            }

            serviceRunning = true;
        }

        private void ThrowAwayTeardown()
        {
            // The flag is cleared before unsubscribing, so a message already queued to the UI
            // thread is ignored.
            serviceRunning = false;
            if (subToken != null)
            {
                EventHub?.Unsubscribe<TrackerUpdateMessage>(subToken);
                subToken = null;
            }
        }

        private void ThrowAwayOnUpdate(TrackerUpdateMessage message)
        {
            if (serviceRunning)
            {
                // A missing message, tracker or rider list counts as 0 riders.
                UpdateNotificationStats(message?.Tracker?.NearbyRiders?.Count ?? 0);
            }
        }
    }
}
