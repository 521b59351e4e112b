/*
 * Sends commands from the app process to the ride recording service, which runs in its own
 * process. Each method packs its values into a new Bundle and sends one Message through
 * MessengerToService, which the service's handler receives. Start carries the current ride totals
 * and log file name, stop carries nothing, and the other two pass on an external GPS fix or the
 * unit choice.
 */
using Android.App;
using Android.Content;
using Android.OS;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;

namespace DalleVik.Droid
{
    public class RideRecordingForegroundServiceConnection : ForegroundServiceConnection
    {
        public RideRecordingForegroundServiceConnection(Handler handler) : base(handler)
        {
        }

        /// <summary>
        /// Sends the current totals as strings in seconds and meters, so a resumed ride continues
        /// from them. These are parsed on the service side with the same ToString format.
        /// </summary>
        public void StartServiceWorker(RideRecording recording, string logFile)
        {
            Android.Util.Log.Info("ServiceLog", "RideRecordingForegroundServiceConnection.StartServiceWorker() is starting, building parameters to send message ...");

            var bundle = new Bundle();
            // Totals travel as text, for example 1234.5 m becomes "1234.5" and 10 minutes becomes
            // "600"; if the handler cannot parse a value it falls back to 0 m or zero duration,
            // which starts the ride from scratch.
            bundle.PutString(RideRecordingForegroundService.DISTANCEUPDATE, recording.ActiveLength.Meters.ToString());
            bundle.PutString(RideRecordingForegroundService.DURATIONUPDATE, recording.ActiveLengthTime.TotalSeconds.ToString());
            // The handler stores this name in the service's LogFile before StartServiceWork passes
            // it to the recorder.
            bundle.PutString(RideRecordingForegroundService.LOGFILE, logFile); // log file name
            this.MessengerToService.Send(
                new Message { What = BoundForegroundServiceBase.CMDSTARTSERVICEWORK, Data = bundle });

            // for logging
            Android.Util.Log.Info("ServiceLog", string.Format("{0}.StartServiceWorker(), message sent {1}, Messenger: {2}",
                    "RideRecordingForegroundServiceConnection", BoundForegroundServiceBase.CMDSTARTSERVICEWORK, this.MessengerToService));
        }

        public void StopServiceWorker()
        {
            var bundle = new Bundle();
            // The stop code needs no data, so the bundle stays empty; the handler passes it on to
            // the base handler unchanged.
            this.MessengerToService.Send(new Message { What = BoundForegroundServiceBase.CMDSTOPSERVICEWORK, Data = bundle });

            // for logging
            Android.Util.Log.Info("ServiceLog", string.Format("{0}.StopServiceWorker(), message sent {1}, Messenger: {2}",
                    "RideRecordingForegroundServiceConnection", BoundForegroundServiceBase.CMDSTOPSERVICEWORK, this.MessengerToService));
        }

        /// <summary>
        /// Reuses the fix message code. The service handler sends the non-empty JSON payload to
        /// ProcessExternalGPS.
        /// </summary>
        public void ProcessExternalGps(LocationUpdateMessage update)
        {
            var bundle = new Bundle();
            bundle.PutString(RideRecordingForegroundService.LOCATIONUPDATE, update.ToJsonString());

            this.MessengerToService.Send(
                new Message { What = RideRecordingForegroundService.CMDGPSLOCFROMSERVICEID, Data = bundle });
        }

        public void UseMetric(bool metric)
        {
            var bundle = new Bundle();
            // The service passes this flag to its distance converter, so the notification shows
            // the new units on its next refresh, about once a second.
            bundle.PutBoolean(BoundForegroundServiceBase.USEMETRIC, metric);

            this.MessengerToService.Send(
                new Message { What = BoundForegroundServiceBase.CMDCHANGEUNITS, Data = bundle });
        }
    }
}
