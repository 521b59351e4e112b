/*
 * A JSON data object for one service performed. MaintenanceServiceRecord joins the Name values
 * into its summary.
 */
using Newtonsoft.Json;
using System;
namespace DalleVik.Portable.Models
{
    public class MaintenanceService
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("maintenanceTypeId")]
        public Guid MaintenanceTypeId { get; set; }
        [JsonProperty("note")]
        public string Note { get; set; }
    }
}
