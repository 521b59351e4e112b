/*
 * Nested under ComponentDTO, it holds target-version and result fields as camel-case JSON keys.
 */
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.DeviceManagement
{
    public class UpdateContentDTO
    {
        [JsonProperty("targetComponentVersionId")]
        public string TargetComponentVersionId { get; set; }
        [JsonProperty("targetComponentVersionNumber")]
        public int TargetComponentVersionNumber { get; set; }
        [JsonProperty("targetComponentVersionName")]
        public string TargetComponentVersionName { get; set; }
        [JsonProperty("result")]
        public string Result { get; set; }
        /// <summary>
        /// ResultCode is an int while ExtendedResultCode is a string, so a missing resultCode reads
        /// as 0 but a missing extendedResultCode stays null.
        /// </summary>
        [JsonProperty("resultCode")]
        public int ResultCode { get; set; }
        [JsonProperty("extendedResultCode")]
        public string ExtendedResultCode { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("toolVersion")]
        public string ToolVersion { get; set; }
        [JsonProperty("deviceDetails")]
        public string DeviceDetails { get; set; }
    }
}
