using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.VehicleLocation
{
    /// <summary>One page of a vehicle's location history; Records above Size means more follow.</summary>
    public class VehicleLocationHistoryResponseDto
    {
        [JsonProperty("records")]
        public int Records { get; set; }

        [JsonProperty("size")]
        public int Size { get; set; }

        [JsonProperty("locations")]
        public List<ConnectedVehicleLocationDto> Locations { get; set; }
    }

    /// <summary>The latest locations of several vehicles, one response per VIN.</summary>
    public class MultipleVehicleLocationResponseDto
    {
        [JsonProperty("responses")]
        public List<VehicleLocationResponseDto> Responses { get; set; }
    }
}
