/*
 * A JSON data object for a service type linked to a vehicle category by id, with a deletion flag
 * taken from the JSON.
 */
using Newtonsoft.Json;
using System;
namespace DalleVik.Portable.Models
{
    public class MaintenanceServiceType
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("serviceTypeName")]
        public string ServiceTypeName { get; set; }
        [JsonProperty("vehicleCategoryId")]
        public Guid VehicleCategoryId { get; set; }
        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }
    }
}
