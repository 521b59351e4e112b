/*
 * JSON shape of one gauge reading for a vehicle, read by TelemetryUpdate; the value is a plain
 * number and the creation date may be absent, leaving it null.
 */
using System;
using Newtonsoft.Json;

namespace DalleVik.RemoteOperations.Contracts
{
    public class TelemetryUpdateContract
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("vin")]
        public string Vin { get; set; }
        [JsonProperty("gaugeName")]
        public string GaugeName { get; set; }
        [JsonProperty("gaugeValue")]
        public double GaugeValue { get; set; }
        [JsonProperty("logicalEventId")]
        public string LogicalEventId { get; set; }
        [JsonProperty("creationDate")]
        public DateTime? CreationDate { get; set; }
    }
}
