/*
 * Records a ride inside its own service process and reports it to the app through Messengers. The
 * app binds, registers its reply messenger and sends a start command carrying a log file name,
 * distance and duration. RideRecordingForegroundServiceHandler stores these and calls
 * StartServiceWork, which hooks the GPS recorder's location callback and starts a one-second timer
 * that refreshes the notification. Each location fix adds to the running distance and is forwarded
 * to the app as JSON. The notification's stop action reaches HandleStopButton through the
 * broadcast receiver; that method stops work and the service and tells the app with
 * CMDKILLINGSERVICEID.
 */
using Android.App;
using Android.Content;
using Android.OS;
using DalleVik.Droid.BackgroundProcess;
using DalleVik.Portable;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using Splat;
using System;
using System.Linq;
using System.Threading;
using Process = Android.OS.Process;

namespace DalleVik.Droid
{
    /// <summary>
    /// The named process keeps this service apart from the app process, so the two share no objects
    /// and talk only through Message bundles.
    /// </summary>
    [Service(Name = "net.valretro.mobile.orvtrails.RideRecordingForegroundService",
        Process = ":riderecordingforegroundservice_process", ForegroundServiceType = global::Android.Content.PM.ForegroundService.TypeLocation, Exported = false)]
    public class RideRecordingForegroundService : BoundForegroundServiceBase, IEnableLogger
    {
        public const string StopRideRecordingCommand = "com.rensaren.ridecommand.riderecording.stopriderecording"; // notification Action
        public const string LOCATIONUPDATE = "com.rensaren.ridecommand.riderecording.locationupdate";// message to client
        public const string DISTANCEUPDATE = "com.rensaren.ridecommand.riderecording.distanceupdate";// message to service
        public const string DURATIONUPDATE = "com.rensaren.ridecommand.riderecording.durationupdate";// message to service
        public const string LOGFILE = "com.rensaren.ridecommand.riderecording.logfile";// message to service

        /// <summary>
        /// What codes sent to the client. Code 302 also arrives at the service handler, which
        /// treats a non-empty payload as an external fix.
        /// </summary>
        public const int CMDGPSLOCFROMSERVICEID = 302; // event to client
        public const int CMDKILLINGSERVICEID = 301; // event to client

        private const int NotificationId = 103845;
        private const string NotifificationChannelId = "com.rensaren.ridecommand.riderecording";
        private const int RequestCode = 01;

        /// <summary>
        /// Created in the constructor and set to null in OnDestroy, which is why the work methods
        /// check it first.
        /// </summary>
        private NativeGpsRecorder gpsListenerRecoder;
        /// <summary>
        /// Running ride distance: SetActiveRide seeds it, LocationChanged grows it, and the
        /// notification text shows it.
        /// </summary>
        private Distance previousDistance = Distance.InMeters(0);
        /// <summary>
        /// Last position that had a fix. It is null until the first fix arrives, so that fix adds
        /// no distance.
        /// </summary>
        private ILatLon previousPositionUpdate;
        /// <summary>
        /// Elapsed time is now minus this value; SetActiveRide moves it back to resume a ride.
        /// </summary>
        private DateTime startTime = SyncTime.UtcNow;
        private System.Timers.Timer timer;
        private RideRecordingForegroundServiceBroadcastReceiver broadcastReceiver;
        private TimeSpanConverter timeSpanConverter = new TimeSpanConverter(Granularity.HoursMinutesSeconds);
        private DistanceConverter distanceConverter = new DistanceConverter();
        private double timerInterval = 1000;

        public RideRecordingForegroundService()
        {
            this.gpsListenerRecoder = new NativeGpsRecorder(global::Android.App.Application.Context);
        }

        public string LogFile { get; set; }

        /// <summary>
        /// Tears down the recorder before the base teardown. A failure there is logged, so
        /// base.OnDestroy still runs.
        /// </summary>
        public override void OnDestroy()
        {
            Android.Util.Log.Info(ServiceLogTag, "RideRecordingForegroundService.OnDestroy");

            try {
                if (gpsListenerRecoder != null) {
                    gpsListenerRecoder.TearDown();
                    gpsListenerRecoder = null;
                }
            } catch (Exception ex) {
                Android.Util.Log.Info(ServiceLogTag, "RideRecordingForegroundService.OnDestroy has thrown an exception: " + ex.Message);
            }

            base.OnDestroy();
        }

        public override int GetNotificationId()
        {
            return NotificationId;
        }

        public override string GetTitleText()
        {
            return StringResources.RideRecordingNotificationTitle;
        }

        public override string GetContentText()
        {
            // UseMetric is passed as the converter parameter, so a units change takes effect on
            // the next refresh. The text is the distance, a comma and space, then the elapsed
            // time.
            var distanceString = this.distanceConverter.Convert(this.previousDistance, null, this.UseMetric, null).ToString();
            var durationString = this.timeSpanConverter.Convert(this.PreviousDuration, null, null, null).ToString();
            return string.Format("{0}, {1}", distanceString, durationString);
        }

        /// <summary>
        /// Needs LogFile set beforehand, as the service handler does before forwarding the start
        /// command. A second call reuses the existing timer and only enables it again.
        /// </summary>
        public override void StartServiceWork()
        {
            Android.Util.Log.Info(ServiceLogTag, string.Format("StartServiceWork {0} {1}", Process.MyPid(), Thread.CurrentThread.ManagedThreadId));

            if (this.gpsListenerRecoder != null) {
                gpsListenerRecoder.NotifyLocationUpdate = LocationChanged;
            } else {
                this.Log().Warn("RideRecordingForegroundService this.gpsListenerRecorder was NULL in StartServiceWork():1");
                StopServiceAndReleaseWakeLock();
            }

            // Set the timer to update notifications
            if (timer == null) {
                // System.Timers raises Elapsed on a thread-pool thread, so UpdateNotification runs
                // off the service's main thread.
                timer = new System.Timers.Timer(this.timerInterval);
                timer.Elapsed += this.UpdateLoopWork;
                timer.AutoReset = true;
            }
            timer.Enabled = true; // starts time

            // Start recording
            if (gpsListenerRecoder != null) {
                this.gpsListenerRecoder.StartRecording(this.LogFile);
            } else {
                // Without a recorder, the service is stopped and the timer enabled above is
                // disabled and dropped again.
                Android.Util.Log.Info(ServiceLogTag, "RideRecordingForegroundService this.gpsListenerRecorder was NULL in StartServiceWork():2");
                this.StopServiceAndReleaseWakeLock();
                if (timer != null) {
                    timer.Enabled = false; // stop timer
                    timer.Elapsed -= this.UpdateLoopWork;
                    timer = null;
                }
            }
        }

        public override void StopServiceWork()
        {
            Android.Util.Log.Info(ServiceLogTag, "RideRecordingForegroundService.StopServiceWork()");
            // The callback is detached first, so no location reaches LocationChanged while
            // recording stops.
            if (this.gpsListenerRecoder != null) {
                gpsListenerRecoder.NotifyLocationUpdate = null;
            }
            try {
                // Stop recording
                if (this.gpsListenerRecoder != null) {
                    this.gpsListenerRecoder.StopRecording();
                }

                // Stop the timer
                if (timer != null) {
                    timer.Enabled = false; // stop timer
                    timer.Elapsed -= this.UpdateLoopWork;
                    timer = null;
                }
            } catch (Exception ex) {
                Android.Util.Log.Info(ServiceLogTag, "RideRecordingForegroundService.StopServiceWork has thrown an exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs when the notification's stop action is broadcast. The client is told last, with an
        /// empty bundle, and its listener publishes RideRecordingStopFromNotificationMessage. With
        /// no registered client, nothing is sent.
        /// </summary>
        public void HandleStopButton()
        {
            Android.Util.Log.Info(ServiceLogTag, "RideRecordingForegroundService.HandleStopButton()");

            StopServiceWork();
            StopServiceAndReleaseWakeLock();
            try {
                Android.Util.Log.Info(ServiceLogTag, "  - send message to stop ride recording");
                if (this.ClientCallBackMessenger != null) {
                    var bundle = new Bundle();
                    this.ClientCallBackMessenger.Send(new Message { What = CMDKILLINGSERVICEID, Data = bundle });
                    Android.Util.Log.Info(ServiceLogTag, string.Format("  - message sent, messenger: {0}", this.ClientCallBackMessenger));
                } else {
                    Android.Util.Log.Info(ServiceLogTag, "  - message NOT sent, ClientCallBackMessenger is null");
                }
            } catch (Exception ex) {
                Android.Util.Log.Info(ServiceLogTag, "RideRecordingForegroundService.HandleStopButton() has thrown an exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Resumes a ride from the values the start command carried. With 2 km and 10 minutes,
        /// startTime becomes now minus 10 minutes, so the notification starts at 10 minutes and 2
        /// km.
        /// </summary>
        public void SetActiveRide(Distance distance, TimeSpan time)
        {
            this.previousDistance = distance;
            this.startTime = SyncTime.UtcNow - time;
        }

        public void ProcessExternalGPS(string locationUpdateJson)
        {
            this.gpsListenerRecoder.ProcessExternalGPS(locationUpdateJson);
        }

        protected override StartCommandResult GetStartCommandResult()
        {
            // NotSticky means Android does not recreate the service after killing it.
            return StartCommandResult.NotSticky;
        }

        protected override void AdditionalServiceSetup()
        {
            Android.Util.Log.Info(ServiceLogTag, "RideRecordingForegroundService.AdditionalServiceSetup()");

            // The receiver only handles the stop action, so the notification button reaches
            // HandleStopButton. AdditionalServiceTeardown unregisters it.
            this.broadcastReceiver = new RideRecordingForegroundServiceBroadcastReceiver(this);
            var intentFilter = new IntentFilter(StopRideRecordingCommand);
            RegisterReceiver(this.broadcastReceiver, intentFilter, ActivityFlags.FromBackground);
            Android.Util.Log.Info(ServiceLogTag, "RideRecordingForegroundServiceBroadcastReceiver.RegisterReceiver");
        }

        protected override void AdditionalServiceTeardown()
        {
            Android.Util.Log.Info(ServiceLogTag, "RideRecordingForegroundService.AdditionalServiceTeardown()");

            try {
                UnregisterReceiver(this.broadcastReceiver);

                // Stop the timer
                if (timer != null) {
                    timer.Enabled = false; // stop timer
                    timer.Elapsed -= this.UpdateLoopWork;
                    timer = null;
                }

                Android.Util.Log.Info(ServiceLogTag, "RideRecordingForegroundServiceBroadcastReceiver.UnregisterReceiver");
            } catch (Exception ex) {
                Android.Util.Log.Info(ServiceLogTag, "RideRecordingForegroundService.AdditionalServiceTeardown has thrown an exception: " + ex.Message);
            }
        }

        protected override string GetChannelId()
        {
            return NotifificationChannelId;
        }

        protected override string GetChannelName()
        {
            return StringResources.RideRecordingNotificationChannelTitle;
        }

        protected override string GetChannelDescription()
        {
            return StringResources.RideRecordingNotificationChannelDescription;
        }

        protected override int GetRequestCode()
        {
            return RequestCode;
        }

        protected override (string, string) GetPendingIntentExtra()
        {
            // When the user taps the notification, we will navigate to this tab in the App.
            return ("RideRecordingPendingIntent", "MapTab");
        }

        /// <summary>
        /// Called from OnCreate. The handler keeps this service so that incoming commands act on
        /// it, and this messenger's binder is what OnBind returns.
        /// </summary>
        protected override Messenger CreateMessenger()
        {
            return new Messenger(new RideRecordingForegroundServiceHandler(this));
        }

        #region private

        /// <summary>
        /// Computed on each read, so it keeps growing while the service lives, including after
        /// StopServiceWork.
        /// </summary>
        private TimeSpan PreviousDuration => SyncTime.UtcNow - this.startTime;

        private void UpdateLoopWork(object sender, global::System.Timers.ElapsedEventArgs e)
        {
            this.UpdateNotification();
        }

        /// <summary>
        /// Does nothing unless a client has registered its messenger, so distance only adds up
        /// while one is registered.
        /// </summary>
        private void LocationChanged(LocationUpdateMessage loc)
        {
            if (this.ClientCallBackMessenger != null) {
                try {
                    // Set new distance, if new location available
                    Position pos = null;
                    if (loc.HasPosition)
                        pos = loc.Position;
                    // With 500 m so far and 12 m between the last fix and this one, the total
                    // becomes 512 m. The two distances are summed through their double
                    // conversions.
                    if (this.previousPositionUpdate != null && pos != null) {
                        // Add new distance to previous amount from beginning of the ride
                        this.previousDistance = (Distance)((double)this.previousDistance + (double)this.previousPositionUpdate.DistanceTo(pos));
                    }
                    // Update lat/long for next update's calc
                    if (pos != null) {
                        // A message without a fix keeps the last fix, so the next fix is measured
                        // from it; the update is still forwarded.
                        this.previousPositionUpdate = pos;
                    }

                    var bundle = new Bundle();
                    bundle.PutString(LOCATIONUPDATE, loc.ToJsonString()); // location update as Json string
                    Message msg = new Message {What = CMDGPSLOCFROMSERVICEID, Data = bundle };
                    this.ClientCallBackMessenger.Send(msg);
                } catch (Exception ex) {
                    Android.Util.Log.Info(ServiceLogTag, "LocationChanged has thrown an exception: " + ex.Message);
                }
            }
        }
        #endregion
    }
}
