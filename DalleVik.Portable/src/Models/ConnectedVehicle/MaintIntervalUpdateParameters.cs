/*
 * A plain data carrier. Newtonsoft.Json maps each property to the camel-case name in its
 * JsonProperty attribute. Every property except IntervalState is nullable, so values the caller
 * never sets stay null rather than becoming zero or an empty Guid.
 */
using System;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.ConnectedVehicle
{
    public class MaintIntervalUpdateParameters
    {
        [JsonProperty("intervalState")]
        public string IntervalState { get; set; }

        [JsonProperty("dismissedDate")]
        public DateTime? DismissedDate { get; set; }

        [JsonProperty("dismissedAtOdometerMeters")]
        public int? DismissedAtOdometerMeters { get; set; }

        [JsonProperty("dismissedAtHours")]
        public int? DismissedAtHours { get; set; }
        
        [JsonProperty("rideReadyLogId")]
        public Guid? RideReadyLogId { get; set; }
    }
}
