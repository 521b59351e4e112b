/*
 * Keeps one "best" location fix out of updates coming from several sensors. Each reported update
 * is first throttled per sensor, then compared against the current best. An update from the same
 * source as the best always replaces it. An update from another source replaces it only if its
 * error is smaller or it arrives more than the grace period after the best. The starting best is a
 * placeholder with sensor None, a default timestamp and an error of 10800 nautical miles, so the
 * first real update normally wins through the grace-period test.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Splat;
using DalleVik.Portable.Models.Messages;

namespace DalleVik.Portable
{
    public class LocationFilter : IEnableLogger
    {
        public const double MinimumRefreshMilliseconds = 100;

        public const double TrustedSensorGracePeriodMilliseconds = 5000;

        public LocationFilter()
        {
            this.BestUpdate = new Models.Messages.LocationUpdateMessage(LocationSensor.None, default(DateTime), Models.Units.Distance.InNauticalMiles(10800))
            {
                Position = new Models.Position(0.0f, 0.0f),
                Speed = Models.Units.Speed.InMilesPerHour(0.0f),
                Heading = Models.Units.Angle.InDegrees(0.0f)
            };
        }

        public Models.Messages.LocationUpdateMessage BestUpdate
        {
            get; private set;
        }

        private Dictionary<LocationSensor, Models.Messages.LocationUpdateMessage> updatesBySensor = new Dictionary<LocationSensor, Models.Messages.LocationUpdateMessage>();

        public bool ReportUpdate(Models.Messages.LocationUpdateMessage newUpdate)
        {
            // refresh rate specified
            if( this.updatesBySensor.TryGetValue(newUpdate.Source, out Models.Messages.LocationUpdateMessage previousUpdate) )
            {
                double durationInMilliseconds = (newUpdate.Timestamp - previousUpdate.Timestamp).TotalMilliseconds;
                // Throttling only applies to updates that are newer than the sensor's previous
                // one. For example, with the previous update at 1000 ms, a new one at 1050 ms (50
                // ms later) is dropped, and one at 1100 ms passes. A negative duration (an
                // out-of-order, older timestamp) is not throttled.
                if (durationInMilliseconds >= 0 && durationInMilliseconds < MinimumRefreshMilliseconds)
                {
                    return false; // update comes too early
                }
            }

            // The update is stored before the best-update comparison, so it becomes the throttle
            // baseline and shows in ToString even if it does not become the best.
            this.updatesBySensor[newUpdate.Source] = newUpdate;

            if(this.BestUpdate.Source == newUpdate.Source )
            {
                // if this update came from the previous best,
                // accept it regardless
                this.BestUpdate = newUpdate;
                return true;
            } else if( (double)newUpdate.Error < (double)this.BestUpdate.Error 
                || newUpdate.Timestamp > this.BestUpdate.Timestamp.AddMilliseconds(TrustedSensorGracePeriodMilliseconds) )
            {
                // if this update has an error better than the last update
                // OR the last update is beyond the trusted-sensor grace period
                // accept this update
                this.BestUpdate = newUpdate;
                return true;
            } else
            {
                return false;
            }
        }

        public override string ToString()
        {
            // Produces "[best < each sensor's latest update]", with the per-sensor entries
            // separated by spaces in dictionary order.
            return $"[{this.BestUpdate.ToShortString()} < {string.Join(" ", (from kv in this.updatesBySensor.ToArray() select kv.Value.ToShortString()))}]";
        }
    }
}
