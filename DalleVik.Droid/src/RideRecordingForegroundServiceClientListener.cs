/*
 * Receives the recording service's replies in the app process, on the looper of the thread that
 * creates it. A kill message is republished on the app's event hub. A GPS message is parsed from
 * JSON, kept among the three latest positions and raised through OnUpdatedPosition as a list.
 */
using Android.OS;
using DalleVik.Portable;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Units;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleVik.Droid
{
    public class RideRecordingForegroundServiceClientListener : Handler
    {
        private const int MaxRecentUpdatesReported = 3;

        /// <summary>
        /// The empty default handler lets the event be raised without a null check.
        /// </summary>
        public event EventHandler<IList<PositionDetail>> OnUpdatedPosition = (a, b) => { };

        public RideRecordingForegroundServiceClientListener()
                : base(Looper.MyLooper())
        {
        }

        public override void HandleMessage(Message msg)
        {
            Android.Util.Log.Info("ServiceLog", string.Format("{0}.HandleMessage(), message: {1}", "RideRecordingForegroundServiceClientListener", msg?.What));
            // Codes other than the two below are ignored.
            switch (msg.What) {
                case RideRecordingForegroundService.CMDKILLINGSERVICEID:
                    // says we are going to kill ourselves, so do not keep any wakelocks
                    Android.Util.Log.Info("ServiceLog", "  - Publish RideRecordingStopFromNotificationMessage");
                    AppIoC.Resolve<Portable.Common.Events.IEventHub>().Publish(new RideRecordingStopFromNotificationMessage());
                    break;
                case RideRecordingForegroundService.CMDGPSLOCFROMSERVICEID: // GPS position update
                    // A missing or empty string is skipped. Parse failures and subscriber
                    // exceptions are both swallowed by the empty catch.
                    string locationUpdateJson = msg.Data.GetString(RideRecordingForegroundService.LOCATIONUPDATE);
                    if (!string.IsNullOrEmpty(locationUpdateJson)) {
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
                                recentPositions.Enqueue(update);
                                // Keeps only the latest three: after fixes A, B, C and D, the
                                // queue holds B, C and D.
                                while (recentPositions.Count() > MaxRecentUpdatesReported) {
                                    recentPositions.Dequeue();
                                }
                                // ToList hands subscribers a copy, so they cannot change the
                                // queue.
                                OnUpdatedPosition(this, recentPositions.ToList());
                            }
                        } catch (Exception) {
                        }
                    }
                    break;
            }
        }
        private Queue<PositionDetail> recentPositions = new Queue<PositionDetail>();
    }
}
