/*
 * Describes one component entry in a device inventory: its identity, current version fields and a
 * nested UpdateContentDTO. Every member maps to a camel-case JSON key.
 */
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.DeviceManagement
{
    public class ComponentDTO
    {
        [JsonProperty("scomoId")]
        public string ScomoId { get; set; }
        [JsonProperty("componentId")]
        public string ComponentId { get; set; }
        [JsonProperty("componentVendor")]
        public string ComponentVendor { get; set; }
        [JsonProperty("componentName")]
        public string ComponentName { get; set; }
        [JsonProperty("componentStatus")]
        public string ComponentStatus { get; set; }
        [JsonProperty("installerType")]
        public string InstallerType { get; set; }
        [JsonProperty("componentVersionId")]
        public string ComponentVersionId { get; set; }
        /// <summary>
        /// An int, so a missing key reads as 0 rather than null, unlike the string fields.
        /// </summary>
        [JsonProperty("componentVersionNumber")]
        public int ComponentVersionNumber { get; set; }
        [JsonProperty("componentVersionName")]
        public string ComponentVersionName { get; set; }
        [JsonProperty("componentVersionStatus")]
        public string ComponentVersionStatus { get; set; }
        [JsonProperty("updateContent")]
        public UpdateContentDTO UpdateContent { get; set; }
    }
}
