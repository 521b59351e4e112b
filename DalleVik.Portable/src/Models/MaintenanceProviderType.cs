/*
 * A JSON data object that maps a provider type's id and name from camelCase keys.
 */
using Newtonsoft.Json;
using System;
namespace DalleVik.Portable.Models
{
    public class MaintenanceProviderType
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("typeName")]
        public string TypeName { get; set; }
    }
}
