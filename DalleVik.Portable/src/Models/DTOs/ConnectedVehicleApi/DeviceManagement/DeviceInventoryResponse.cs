/*
 * Top-level device inventory reply: each InventoryDTO in Inventories holds ComponentDTOs, and each
 * of those may carry an UpdateContentDTO.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.DeviceManagement
{
    public class DeviceInventoryResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("operationStatus")]
        public string OperationStatus { get; set; }

        [JsonProperty("inventoryType")]
        public string InventoryType { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("inventories")]
        public List<InventoryDTO> Inventories { get; set; }

        /// <summary>
        /// Kept as the raw JSON string; no date parsing happens here.
        /// </summary>
        [JsonProperty("updateTime")]
        public string UpdateTime { get; set; }
    }
}
