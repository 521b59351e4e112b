/*
 * A JSON data object for one page of a maintenance schedule. It carries the model number, language
 * and measurement system, the current interval key with odometer meters and hours, paging values,
 * and the ServiceInterval items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class MaintenanceSchedule
    {
        [JsonProperty("modelNumber")]
        public string ModelNumber { get; set; }
        [JsonProperty("languageCode")]
        public string LanguageCode { get; set; }
        [JsonProperty("systemOfMeasurement")]
        public string SystemOfMeasurement { get; set; }
        [JsonProperty("currentIntervalKey")]
        public string CurrentIntervalKey { get; set; }
        [JsonProperty("currentOdometerMeters")]
        public int CurrentOdometerMeters { get; set; }
        [JsonProperty("currentHours")]
        public int CurrentHours { get; set; }
        [JsonProperty("page")]
        public int Page { get; set; }
        [JsonProperty("pageSize")]
        public int PageSize { get; set; }
        /// <summary>
        /// No initializer, so Intervals is null unless the JSON supplies an intervals key.
        /// </summary>
        [JsonProperty("intervals")]
        public List<ServiceInterval> Intervals { get; set; }
    }
}
