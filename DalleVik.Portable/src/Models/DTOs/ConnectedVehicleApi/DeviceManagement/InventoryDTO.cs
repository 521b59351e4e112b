/*
 * Wraps one list of ComponentDTO read from the "components" key of an inventory entry.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.DeviceManagement
{
    public class InventoryDTO
    {
        [JsonProperty("components")]
        public List<ComponentDTO> Components { get; set; }
    }
}
