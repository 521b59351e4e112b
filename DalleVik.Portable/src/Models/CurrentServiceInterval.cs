/*
 * A JSON data object describing one service interval measured against current odometer and hour
 * readings. Each property is bound to a camelCase key by JsonProperty, so renaming a C# property
 * leaves the wire format alone, while editing a key string changes it. Distances appear in meters
 * for the current reading, the due-in value and the dismissal point, and in miles and kilometers
 * for the interval's start and end. Every numeric and date property is non-nullable, so a key
 * absent from the JSON leaves 0 or default(DateTime).
 */
using Newtonsoft.Json;
using System;
namespace DalleVik.Portable.Models
{
    public class CurrentServiceInterval
    {
        [JsonProperty("intervalKey")]
        public string IntervalKey { get; set; }
        [JsonProperty("languageCode")]
        public string LanguageCode { get; set; }
        [JsonProperty("systemOfMeasurement")]
        public string SystemOfMeasurement { get; set; }
        [JsonProperty("currentOdometerMeters")]
        public int CurrentOdometerMeters { get; set; }
        [JsonProperty("currentHours")]
        public int CurrentHours { get; set; }
        [JsonProperty("startingMiles")]
        public int StartingMiles { get; set; }
        [JsonProperty("startingKilometers")]
        public int StartingKilometers { get; set; }
        [JsonProperty("startingHours")]
        public int StartingHours { get; set; }
        [JsonProperty("endingMiles")]
        public int EndingMiles { get; set; }
        [JsonProperty("endingKilometers")]
        public int EndingKilometers { get; set; }
        [JsonProperty("endingHours")]
        public int EndingHours { get; set; }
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
        /// Non-nullable here, unlike ServiceInterval.DismissedDate. An interval with no
        /// dismissedDate key reads as DateTime.MinValue rather than null.
        /// </summary>
        [JsonProperty("dismissedDate")]
        public DateTime DismissedDate { get; set; }
        [JsonProperty("dismissedAtOdometerMeters")]
        public int DismissedAtOdometerMeters { get; set; }
        [JsonProperty("dismissedAtHours")]
        public int DismissedAtHours { get; set; }
    }
}
