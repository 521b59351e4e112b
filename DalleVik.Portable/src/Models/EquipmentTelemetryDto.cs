/*
 * Copies a connected telemetry object's identity and readings into a record that can be
 * serialized.
 */
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models.ConnectedVehicle.Telemetry;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models
{
    /// <summary>Telemetry published for an equipment, in the shape the latest-telemetry request reads back.</summary>
    public class EquipmentTelemetryDto
    {
        /// <summary>
        /// telemetry must not be null. ToList reads Values once into a list of its own, so later
        /// changes to the source sequence do not reach this DTO; null Values stays null.
        /// </summary>
        public EquipmentTelemetryDto(IConnectedTelemetry telemetry)
        {
            EquipmentId = telemetry.EquipmentId;
            SerialNumber = telemetry.SerialNumber;
            AppSku = telemetry.AppSku;
            Values = telemetry.Values?.ToList();
        }

        [JsonProperty("equipmentId")]
        public string EquipmentId { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("appSku")]
        public AppSku AppSku { get; set; }

        [JsonProperty("values")]
        public List<TelemetryReading> Values { get; set; }
    }
}
