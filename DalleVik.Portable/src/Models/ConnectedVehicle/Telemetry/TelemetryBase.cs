/*
 * Base for every telemetry value, keeping a UTC timestamp that is either set directly or derived
 * from a numeric epoch value through DateTimeUtilities.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Utilities;
using System;

namespace DalleVik.Portable.Models.ConnectedVehicle.Telemetry
{
    public abstract class TelemetryBase
    {
        #region Private Fields

        private long? timestampSeconds;

        #endregion

        [JsonIgnore]
        public long? TimestampSeconds
        {
            get => timestampSeconds;
            // Setting a number also overwrites TimestampUTCDateTime, while setting null leaves the
            // existing date in place. Only the date is serialized, as "timestamp".
            set
            {
                timestampSeconds = value;

                if (timestampSeconds.HasValue)
                {
                    TimestampUTCDateTime = DateTimeUtilities.DateTimeFromUnixMillisecondsOrSeconds(timestampSeconds.Value);
                }
            }
        }

        [JsonProperty("timestamp")]
        public DateTime? TimestampUTCDateTime { get; set; }
    }
}
