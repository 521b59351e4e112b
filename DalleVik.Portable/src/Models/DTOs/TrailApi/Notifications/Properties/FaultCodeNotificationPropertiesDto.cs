/*
 * Fault-code payload. FaultCodeInformationDto holds the "spn", "fmi" and "sourceAddress" values,
 * and FaultCodeNotificationPropertiesDto nests that object under "faultCodeInformation" alongside
 * the vehicle-location fields.
 */
#region

using Newtonsoft.Json;

#endregion

namespace DalleVik.Portable.Models.DTOs.TrailApi.Notifications.Properties
{
    public class FaultCodeInformationDto
    {
        /// <summary>
        /// All three values are typed as strings, so they are kept as text and never parsed into
        /// numbers.
        /// </summary>
        [JsonProperty("spn", NullValueHandling = NullValueHandling.Include)]
        public string SPN { get; set; }

        [JsonProperty("fmi", NullValueHandling = NullValueHandling.Include)]
        public string FMI { get; set; }

        [JsonProperty("sourceAddress", NullValueHandling = NullValueHandling.Include)]
        public string SourceAddress { get; set; }
    }

    public class FaultCodeNotificationPropertiesDto : VehicleLocationNotificationPropertiesDto
    {
        [JsonProperty("faultCodeInformation", NullValueHandling = NullValueHandling.Include)]
        public FaultCodeInformationDto FaultCodeInformation { get; set; }
    }
}
