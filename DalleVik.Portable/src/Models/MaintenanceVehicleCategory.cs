/*
 * A JSON data object for a vehicle category, with an IsVehicle flag and two flags for hour-based
 * and mile-based maintenance intervals, bound to camelCase keys.
 */
using Newtonsoft.Json;
using System;
namespace DalleVik.Portable.Models
{
    public class MaintenanceVehicleCategory
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("isVehicle")]
        public bool IsVehicle { get; set; }
        [JsonProperty("isMaintenanceHourInterval")]
        public bool IsMaintenanceHourInterval { get; set; }
        [JsonProperty("isMaintenanceMileInterval")]
        public bool IsMaintenanceMileInterval { get; set; }
    }
}
