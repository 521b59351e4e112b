/*
 * Holds one vehicle command's update as a JSON document for Newtonsoft.Json, with each property
 * bound to a fixed key. Dates and the execution limit are nullable, so a missing value is written
 * as JSON null rather than a default.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DalleVik.RemoteOperations.Contracts
{
    public class VehicleCommandUpdateContract : IVehicleRemoteOpsContract
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("vin")]
        public string Vin { get; set; }

        /// <summary>
        /// Not nullable, so a payload without "code" deserializes to 0 and a new instance always
        /// writes a number.
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("failureReason")]
        public string FailureReason { get; set; }

        /// <summary>
        /// A missing "enabled" key deserializes as false.
        /// </summary>
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("priority")]
        public string Priority { get; set; }

        [JsonProperty("startDate")]
        public Nullable<DateTime> StartDate { get; set; }

        [JsonProperty("expirationDate")]
        public Nullable<DateTime> ExpirationDate { get; set; }

        [JsonProperty("maxExecutionSeconds")]
        public Nullable<int> MaxExecutionSeconds { get; set; }

        [JsonProperty("creationDate")]
        public Nullable<DateTime> CreationDate { get; set; }

        [JsonProperty("modificationDate")]
        public Nullable<DateTime> ModificationDate { get; set; }

        [JsonProperty("deletionDate")]
        public Nullable<DateTime> DeletionDate { get; set; }

        [JsonProperty("externalId")]
        public string ExternalId { get; set; }

        [JsonProperty("externalIdSource")]
        public string ExternalIdSource { get; set; }

        [JsonProperty("issuedBy")]
        public string IssuedBy { get; set; }

        /// <summary>
        /// Ignore drops the key when the dictionary is null on output, and skips a JSON null on
        /// input, which keeps the initialized empty dictionary.
        /// </summary>
        [JsonProperty("properties", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, string> AdditionalProperties { get; set; } = new Dictionary<string, string>();
    }
}
