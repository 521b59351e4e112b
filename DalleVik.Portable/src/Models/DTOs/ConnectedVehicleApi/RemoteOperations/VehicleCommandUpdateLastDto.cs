/*
 * Reads a vehicle command update from JSON and turns it into a VehicleCommandUpdateContract with
 * ToModel. Unlike RemoteOperationLastDto, extra values come from an explicit "properties" object
 * of string values rather than from extension data, and Code is an int.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DalleVik.RemoteOperations.Contracts;

namespace DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.RemoteOperations
 {
    public class VehicleCommandUpdateLastDto
    {
        [JsonProperty("startDate")]
        public DateTime? StartDate { get; set; }
           
        [JsonProperty("expirationDate")]
        public DateTime? ExpirationDate { get; set; }
           
        [JsonProperty("creationDate")]
        public DateTime? CreationDate { get; set; }
           
        [JsonProperty("modificationDate")]
        public DateTime? ModificationDate { get; set; }
           
        [JsonProperty("deletionDate")]
        public DateTime? DeletionDate { get; set; }
       
        /// <summary>
        /// A missing id reads as Guid.Empty because the Guid is non-nullable.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }
           
        [JsonProperty("externalId")]
        public string ExternalId { get; set; }
           
        [JsonProperty("externalIdSource")]
        public string ExternalIdSource { get; set; }
           
        [JsonProperty("vin")]
        public string Vin { get; set; }
           
        [JsonProperty("issuedBy")]
        public string IssuedBy { get; set; }
           
        [JsonProperty("code")]
        public int Code { get; set; }
           
        [JsonProperty("status")]
        public string Status { get; set; }
           
        [JsonProperty("failureReason")]
        public string FailureReason { get; set; }
           
        [JsonProperty("priority")]
        public string Priority { get; set; }
           
        [JsonProperty("enable")]
        public bool? Enable { get; set; }

        /// <summary>
        /// Bound to the "properties" key only; other unknown top-level keys are dropped on reading,
        /// since this class has no extension-data member.
        /// </summary>
        [JsonProperty("properties")]
        public IDictionary<string, string> Properties { get; set; }

        /// <summary>
        /// Maps fields by name. Properties reaches AdditionalProperties through a cast to
        /// Dictionary&lt;string, string&gt;. The cast succeeds for null and for the Dictionary that
        /// Newtonsoft creates for an IDictionary&lt;string, string&gt; property, but throws
        /// InvalidCastException if code assigned some other IDictionary implementation.
        /// </summary>
        public VehicleCommandUpdateContract ToModel() => new VehicleCommandUpdateContract
        {
            StartDate = StartDate,
            ExpirationDate = ExpirationDate,
            CreationDate = CreationDate,
            DeletionDate = DeletionDate,
            ExternalId = ExternalId,
            ExternalIdSource = ExternalIdSource,
            Vin = Vin,
            IssuedBy = IssuedBy,
            Code = Code,
            Status = Status,
            FailureReason = FailureReason,
            Priority = Priority,
            AdditionalProperties = (Dictionary<string, string>)Properties,
        };

    }
}
