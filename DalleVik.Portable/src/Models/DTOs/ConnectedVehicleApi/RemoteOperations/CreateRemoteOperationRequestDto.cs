/*
 * Request body for creating a remote operation on a vehicle, identified by VIN and operation code.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.RemoteOperations
{
    public class CreateRemoteOperationRequestDto
    {
        [JsonProperty("vin")]
        public string VIN { get; set; }
      
        [JsonProperty("code")]
        public string Code { get; set; }

        /// <summary>
        /// A null start date is left out of the serialized JSON rather than written as null.
        /// </summary>
        [JsonProperty("startDate", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// JSON members with no matching property are gathered here when reading, and written back
        /// as top-level members when writing.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties { get; set; }
    }
}
