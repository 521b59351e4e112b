using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using DalleVik.Portable;

namespace DalleVik.Droid
{
    /// <summary>
    /// A base class for a simplified foreground service in Android that includes configurable notifications.
    ///
    /// To use, implement this in the <c>Droid</c> app project. Create the service with the <c>ServiceAttribute</c> attribute:
    ///
    /// <code> [Service] 
    /// public class AccelerometerForegroundService : ForegroundServiceBase </code>
    ///
    /// </summary>
    public abstract class ForegroundServiceBase : Service
    {
        /// <summary>
        /// Action strings dispatched on in OnStartCommand; a start intent carrying any other action
        /// does nothing but still returns the sticky result.
        /// </summary>
        public const string ACTIONSTARTSERVICE = "DalleVik.Droid.LocalServices.ForegroundService.START_SERVICE";
        public const string ACTIONSTARTSERVICEWITHOUTWORKER = "DalleVik.Droid.LocalServices.ForegroundService.START_SERVICE_WITHOUT_WORKER";
        public const string ACTIONSTOPSERVICE = "DalleVik.Droid.LocalServices.ForegroundService.STOP_SERVICE";

        public const string ServiceLogTag = "ServiceLog";

        /// <summary>
        /// Guards against double start: repeated start intents while running are ignored, and a
        /// stop intent is ignored unless this is true.
        /// </summary>
        protected bool isStarted;

        private Android.OS.PowerManager.WakeLock wakeLock;
        private NotificationCompat.Builder notificationBuilder;

        private int startId;

        public bool UseMetric { get; set; }

        /// <summary>
        /// (Re)Starts the service if it is already running; understands both v25 and v26 SDK behavior (i.e., it knows how to
        /// use startService and startForegroundService based upon Android API version).
        /// </summary>
        /// <param name="serviceClass">Service class.</param>
        /// <param name="automaticallyStartWorker">If <c>true</c> started the service will automatically start the worker.</param>
        public static void StartService(Context context, Type serviceClass, bool automaticallyStartWorker = true)
        {
            Intent startServiceIntent = new Intent(context, serviceClass);
            if (automaticallyStartWorker)
            {
                startServiceIntent.SetAction(ACTIONSTARTSERVICE);
            }
            else
            {
                startServiceIntent.SetAction(ACTIONSTARTSERVICEWITHOUTWORKER);
            }

            // On API 26 and up a service started with StartForegroundService must call
            // StartForeground soon after, which OnStartCommand does for both start actions.
            if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.O)
            {
                Android.Util.Log.Info(ServiceLogTag, "StartForegroundService " + serviceClass);
                context.StartForegroundService(startServiceIntent);
            }
            else
            {
                Android.Util.Log.Info(ServiceLogTag, "StartService " + serviceClass);
                context.StartService(startServiceIntent);
            }
        }

        /// <summary>
        /// Stops the service with the passed in context and service type. Note the following about stopping a service (per Stack Overflow):
        /// "A service that was previously started with startService() must manage its own lifecycle. That is, the system does not 
        /// stop or destroy the service unless it must recover system memory and the service continues to run after onStartCommand() 
        /// returns. So, the service must stop itself by calling stopSelf() or another component can stop it by calling stopService()"
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="serviceClass">Service class.</param>
        public static void StopService(Context context, Type serviceClass)
        {
            Android.Util.Log.Info(ServiceLogTag, "ForegroundServiceBase.StopService(), type: " + serviceClass);
            Intent stopIntent = new Intent(context, serviceClass);
            stopIntent.SetAction(ACTIONSTOPSERVICE);
            // StopService ends the service without delivering this intent to OnStartCommand, so
            // teardown runs from OnDestroy instead.
            context.StopService(stopIntent);
        }

        public override void OnCreate()
        {
            Android.Util.Log.Info(ServiceLogTag, "ForegroundServiceBase.OnCreate()");

            base.OnCreate();
        }

        /// <summary>
        /// This service does not bind. Instead, it uses the startService() method, with the command sent received by OnStartCommand().
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override bool OnUnbind(Intent intent)
        {
            Android.Util.Log.Info(ServiceLogTag, "ForegroundServiceBase.OnUnbind()");
            return true;
        }

        public override void OnDestroy()
        {
            Android.Util.Log.Info(ServiceLogTag, "ForegroundServiceBase.OnDestroy()");
            // Work is stopped before the notification and wake lock are released, so the worker
            // never runs without the foreground state it expects.
            StopServiceWork();
            StopServiceAndReleaseWakeLock();
            base.OnDestroy();
        }

        public override void UnbindService(IServiceConnection conn)
        {
            Android.Util.Log.Info(ServiceLogTag, "UNBIND SERVICE");
            base.UnbindService(conn);
        }

        /// <summary>
        /// Sent when using startService() from MainActivity. NOTE: when called with _build_ = 25; the first time this method gets triggered,
        /// the intent is null; when using _build_ = 26, the first time this method gets triggered, the intent is not null. Therefore, we check
        /// for nullness!
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Android.Util.Log.Info(ServiceLogTag, string.Format("{0}.OnStartCommand(), start ID: {1}, flags: {2}", nameof(ForegroundServiceBase), startId, flags.ToString()));

            // Kept so StopSelf(startId) only stops the service if no newer start request has
            // arrived since this one.
            this.startId = startId;

            // A sticky restart by the system delivers a null intent; treating it as a full start
            // brings the worker back up.
            if (intent == null)
            {
                intent = new Intent();
                intent.SetAction(ForegroundServiceBase.ACTIONSTARTSERVICE);
            }
            
            if (intent.Action.Equals(ForegroundServiceBase.ACTIONSTARTSERVICE)) {
                if (!isStarted)
                {
                    Android.Util.Log.Info(ServiceLogTag, "  - Start it up sticky");
                    // Start the actual service in the child class
                    StartServiceAndAquireWakeLock();
                    StartServiceWork();
                    isStarted = true;
                }
            }
            else if (intent.Action.Equals(ForegroundServiceBase.ACTIONSTARTSERVICEWITHOUTWORKER)) {
                if (!isStarted)
                {
                    Android.Util.Log.Info(ServiceLogTag, "  - Start it up without worker");
                    StartServiceAndAquireWakeLock();   
                    isStarted = true;
                }
            }
            else if (intent.Action.Equals(ForegroundServiceBase.ACTIONSTOPSERVICE) && isStarted)
            {
                Android.Util.Log.Info(ServiceLogTag, "  - Shut it down");
                // Same order as OnDestroy: stop work first, then drop the notification and wake
                // lock.
                StopServiceWork();
                StopServiceAndReleaseWakeLock();
                isStarted = false;
            }

            return GetStartCommandResult();
        }
        
        protected virtual StartCommandResult GetStartCommandResult()
        {
            return StartCommandResult.Sticky;
        }

        public abstract string GetTitleText();

        public abstract string GetContentText();

        public abstract void StartServiceWork();

        public abstract void StopServiceWork();

        public abstract int GetNotificationId();

        /// <summary>
        /// If using API level 26 or higher, need to create a notification channel with its own unique identifier
        /// </summary>
        protected abstract string GetChannelId();

        protected abstract string GetChannelName();

        protected abstract string GetChannelDescription();

        protected abstract int GetRequestCode();

        protected void UpdateNotification()
        {
            var notification = UpdateServiceNotification();
            // Reposting under the same notification id replaces the ongoing notification in place
            // rather than adding a second one.
            NotificationManagerCompat.From(this.ApplicationContext).Notify(GetNotificationId(), notification);
        }

        protected void StopServiceAndReleaseWakeLock()
        {
            Android.Util.Log.Info(ServiceLogTag, "StopServiceAndReleaseWakeLock()");
            try
            {
                // Any failure in this block is logged and swallowed so that
                // AdditionalServiceTeardown still runs afterwards.
                var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);

                Android.Util.Log.Info(ServiceLogTag, "  - Cancel Notification");
                notificationManager.Cancel(GetNotificationId());

                // Help the GC to destroy the notification
                notificationBuilder = null;

                Android.Util.Log.Info(ServiceLogTag, "  - StopForeground()");
                StopForeground(true);

                Android.Util.Log.Info(ServiceLogTag, "  - StopSelf()");
                // Wake lock release comes after StopSelf; both null and not-held locks are skipped
                // so a second teardown does not throw.
                StopSelf(startId);

                if (wakeLock != null)
                    if (wakeLock.IsHeld)
                        wakeLock.Release();
            }
            catch (Exception ex)
            {
                Android.Util.Log.Info(ServiceLogTag, "StopServiceAndReleaseWakeLock has thrown an exception: " + ex.Message);
            }

            // Outside the try so receivers are unregistered even when stopping the foreground
            // state failed.
            AdditionalServiceTeardown();
        }

        protected virtual System.Collections.Generic.IEnumerable<NotificationCompat.Action> GetNotificationActions()
        {
            // Similar to action buttons; return your own implementation of NotificationCompat.Action objects and they
            // will be added to the notification.
            return new System.Collections.Generic.List<NotificationCompat.Action>();
        }

        /// <summary>
        /// Allows a client to register its own work that is performed in conjunction with starting the service.
        /// </summary>
        protected virtual void AdditionalServiceSetup()
        {
        }

        /// <summary>
        /// Allows a client to unregister its own work that is performed in conjunction with starting the service.
        /// </summary>
        protected virtual void AdditionalServiceTeardown()
        {
        }

        /// <summary>
        /// Gets the pending intent extra. Return a (string name, value) tuple. NOTE: Clients must
        /// override this method if they want their app to respond in any way to the user tapping the notification.
        /// This notification intent that is supplied will be executed on MainActivity, and so precludes the navigation
        /// view.
        /// </summary>
        protected virtual (string, string) GetPendingIntentExtra()
        {
            return ("NavigateTo", "MapTab");
        }

        private void StartServiceAndAquireWakeLock()
        {
            var notification = BuildNotification();
            Android.Util.Log.Info(ServiceLogTag, "Calling StartForeground");
            // The location type here must agree with the ForegroundServiceType declared on the
            // concrete service's Service attribute.
            if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.Q)
            {
                StartForeground(GetNotificationId(), notification, Android.Content.PM.ForegroundService.TypeLocation);
            }
            else
            {
                StartForeground(GetNotificationId(), notification);
            }

            var powerManager = (PowerManager)GetSystemService(Context.PowerService);
            // A partial wake lock keeps the CPU running with the screen off so the worker keeps
            // going during a ride.
            this.wakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial, "ForegroundService");
            this.wakeLock.Acquire();

            AdditionalServiceSetup();
        }

        private Notification BuildNotification()
        {
            var notificationChannelId = GetChannelId();
            Android.Util.Log.Info(ServiceLogTag, "BuildNotification() for channel: " + notificationChannelId);

            /*
                Construct an intent to send when the user selects the notification; it is targeted to MainActivity.
                Add extra value to make sure that it comes out right. 

                See useful tutorial here:
                https://blog.xamarin.com/notifications-for-android-introduction/
             */
            var pendingIntentExtra = GetPendingIntentExtra();

            var pendingIntentClickAction = new Intent(this.ApplicationContext, typeof(MainActivity));
            // A null extra name leaves the tap intent with no extra; MainActivity then just opens.
            if (pendingIntentExtra.Item1 != null)
            {
                pendingIntentClickAction.PutExtra(pendingIntentExtra.Item1, pendingIntentExtra.Item2);
            }

            // CancelCurrent replaces any earlier pending intent with this request code, so each
            // service uses its own code to avoid clobbering the other's.
            var pendingIntent = PendingIntent.GetActivity(this.ApplicationContext, GetRequestCode(), pendingIntentClickAction, 
                PendingIntentFlags.CancelCurrent | PendingIntentFlags.Immutable);
            
            // If using API level 26 or higher, need to create a channel
            if ((int)Android.OS.Build.VERSION.SdkInt >= (int)Android.OS.BuildVersionCodes.O)
            {
                // Creating a channel that already exists is harmless; Low importance keeps the
                // ongoing notification silent.
                var channel = new NotificationChannel(notificationChannelId, GetChannelName(), NotificationImportance.Low)
                {
                    Description = GetChannelDescription()
                };
                NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
           
            notificationBuilder = (new NotificationCompat.Builder(this.ApplicationContext, notificationChannelId))
                .SetContentTitle(GetTitleText())
                .SetContentText(GetContentText())
                .SetSmallIcon(Resource.Drawable.push_small)
                .SetColor(ColorPalette.PrimaryAppColor.ToInt())
                .SetContentIntent(pendingIntent)
                .SetOngoing(true)
                .SetWhen(0)
                .SetAutoCancel(false);

            // GetNotificationActions is called twice, so overrides build a fresh action list each
            // time.
            if (GetNotificationActions().Any()) {
                foreach (var action in GetNotificationActions()) {
                    notificationBuilder.AddAction(action);
                }
            }

            return notificationBuilder.Build();
        }

        private Notification UpdateServiceNotification()
        {
            Android.Util.Log.Info(ServiceLogTag, "UpdateServiceNotification() for channel: " + GetChannelId());
            // The builder is null before the first start and after teardown; an update then yields
            // an empty notification.
            if (notificationBuilder != null)
            {
                notificationBuilder.SetChannelId(GetChannelId());
                notificationBuilder.SetContentTitle(GetTitleText());
                notificationBuilder.SetContentText(GetContentText());
                return notificationBuilder.Build();
            }
            else
            {
                // placeholder
                return new Notification();
            }
        }
    }
}
