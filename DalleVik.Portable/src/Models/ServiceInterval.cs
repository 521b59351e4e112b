/*
 * A JSON data object for one interval in a maintenance schedule. It holds thresholds in miles,
 * kilometers and hours, due-in values, progress display values, optional dismissal data and the
 * interval's tasks.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
namespace DalleVik.Portable.Models
{
    public class ServiceInterval
    {
        [JsonProperty("id")]
        public Guid ServiceIntervalId { get; set; }
        [JsonProperty("intervalKey")]
        public string IntervalKey { get; set; }
        /// <summary>
        /// NullValueHandling.Ignore makes a JSON null here get skipped instead of failing to
        /// convert to bool, leaving false.
        /// </summary>
        [JsonProperty("isExpanded", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsExpanded { get; set; }
        [JsonProperty("miles")]
        public int Miles { get; set; }
        [JsonProperty("kilometers")]
        public int Kilometers { get; set; }
        [JsonProperty("hours")]
        public int Hours { get; set; }
        [JsonProperty("dueInMeters")]
        public int DueInMeters { get; set; }
        [JsonProperty("dueInHours")]
        public int DueInHours { get; set; }
        [JsonProperty("progressPercent")]
        public int ProgressPercent { get; set; }
        [JsonProperty("progressColor")]
        public string ProgressColor { get; set; }
        [JsonProperty("intervalState")]
        public string IntervalState { get; set; }
        /// <summary>
        /// Nullable, unlike CurrentServiceInterval.DismissedDate. A never-dismissed interval stays
        /// null, and Ignore drops the key from serialized output.
        /// </summary>
        [JsonProperty("dismissedDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DismissedDate { get; set; }
        [JsonProperty("dismissedAtOdometerMeters", NullValueHandling = NullValueHandling.Ignore)]
        public int? DismissedAtOdometerMeters { get; set; }
        [JsonProperty("dismissedAtHours", NullValueHandling = NullValueHandling.Ignore)]
        public int? DismissedAtHours { get; set; }
        /// <summary>
        /// No initializer, so Tasks is null unless the JSON carries a tasks key.
        /// </summary>
        [JsonProperty("tasks")]
        public List<ServiceTask> Tasks { get; set; }
    }
}
