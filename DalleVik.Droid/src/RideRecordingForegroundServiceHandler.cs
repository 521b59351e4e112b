/*
 * Dispatches the app's messages inside the recording service process, on the looper of the thread
 * that creates it. It stores the client's reply messenger and hands GPS JSON to the service. For
 * the start command, it sets the service's log file and resumed distance and duration from the
 * bundle before the base class starts the work. Stop and units codes are left to
 * ForegroundServiceHandler.
 */
using Android.OS;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Droid
{
    public class RideRecordingForegroundServiceHandler : ForegroundServiceHandler, IEnableLogger
    {
        /// <summary>
        /// Static, so subscribers are shared across all handler instances.
        /// </summary>
        public static event EventHandler<IList<PositionDetail>> OnUpdatedPosition;
        private const int MaxRecentUpdatesReported = 3;

        public RideRecordingForegroundServiceHandler(RideRecordingForegroundService service)
            : base(service)
        {
        }

        /// <summary>
        /// Narrows the base Service. The constructor only accepts a RideRecordingForegroundService,
        /// so the cast does not yield null.
        /// </summary>
        public RideRecordingForegroundService Service
        {
            get { return base.Service as RideRecordingForegroundService; }
        }

        public override void HandleMessage(Message msg)
        {
            Android.Util.Log.Info("ServiceLog", string.Format("{0}.HandleMessage(), message: {1}", "RideRecordingForegroundServiceHandler", msg?.What));

            // A null message is dropped before the switch reads What.
            if (msg == null)
                return;

            switch (msg.What) {
                case RideRecordingForegroundService.CMDGPSLOCFROMSERVICEID: // GPS position update
                    string locationUpdateJson = msg.Data.GetString(RideRecordingForegroundService.LOCATIONUPDATE);
                    // Only the app sends this message here, with an external fix as its JSON string,
                    // which goes to ProcessExternalGPS; an empty or missing string carries no fix.
                    if (string.IsNullOrEmpty(locationUpdateJson)) {// if empty, FromJson gives no location and nothing is reported
                        try {
                            var loc = LocationUpdateMessage.FromJson(locationUpdateJson);
                            if (loc != null && loc.HasPosition) {
                                // save recent updates for reporting GPS accuracy
                                var update = new PositionDetail {
                                    Latitude = loc.Position.Latitude,
                                    Longitude = loc.Position.Longitude,
                                    DateTime = loc.Timestamp,
                                    Heading = loc.Heading.GetValueOrDefault().Degrees,
                                    HorzAccuracy = loc.Error.Meters,
                                };
                                // Keeps only the latest three positions; a fourth enqueue drops
                                // the oldest.
                                recentPositions.Enqueue(update);
                                while (recentPositions.Count() > MaxRecentUpdatesReported) {
                                    recentPositions.Dequeue();
                                }

                                var updates = recentPositions.ToList();
                                OnUpdatedPosition(this, updates);
                            }
                        } catch (Exception ex) {
                            this.Log().Warn(ex, "Failed to deserialize location update from Long Running Service");
                        }
                    } else { // it is an external GPS update message
                        this.Service.ProcessExternalGPS(locationUpdateJson);
                    }
                    break;
                case RideRecordingForegroundService.CMDSERVICEREGISTERCALLBACKID:
                    Android.Util.Log.Info("ServiceLog", string.Format("  - set Service.ClientCallBackMessenger to: {0}", msg.ReplyTo));
                    // LocationChanged and HandleStopButton only reply once this is set, and a
                    // later registration replaces the earlier messenger.
                    this.Service.ClientCallBackMessenger = msg.ReplyTo;
                    break;
                case RideRecordingForegroundService.CMDSTARTSERVICEWORK:
                    Distance distance;
                    TimeSpan duration;
                    try {
                        // If reading the log file throws, the case ends here, so no ride is set
                        // and work does not start.
                        string logFile = msg.Data.GetString(RideRecordingForegroundService.LOGFILE);
                        this.Service.LogFile = logFile;
                    }
                    catch
                    {
                        // log file always included when service started
                        break;
                    }
                    // update distance and duration
                    try {
                        // A missing key gives null, which double.Parse rejects, so distance falls
                        // back to 0; "1500" gives 1500 m.
                        distance = Distance.InMeters(double.Parse(msg.Data.GetString(RideRecordingForegroundService.DISTANCEUPDATE)));
                    }
                    catch
                    {
                        distance = Distance.InMeters(0);
                    }
                    try
                    {
                        // The value is in seconds: "600" gives 10 minutes, and a missing or
                        // unparsable value gives zero.
                        duration = TimeSpan.FromSeconds(double.Parse(msg.Data.GetString(RideRecordingForegroundService.DURATIONUPDATE)));
                    }
                    catch
                    {
                        duration = TimeSpan.Zero;
                    }

                    // Order matters here: LogFile and the resumed ride are set before
                    // base.HandleMessage calls StartServiceWork, which starts recording into
                    // LogFile.
                    this.Service.SetActiveRide(distance, duration);
                    base.HandleMessage(msg);
                    break;
                default:
                    // ForegroundServiceHandler handles stop work and change units; unknown codes
                    // go to Handler.
                    base.HandleMessage(msg);
                    break;
            }
        }
        private Queue<PositionDetail> recentPositions = new Queue<PositionDetail>();
    }
}
