/*
 * Reads a remote operation record from JSON and converts it to the RemoteOperation model through
 * ToModel. Declared keys map to typed properties. Every other top-level key lands in Properties
 * through JsonExtensionData, and Newtonsoft writes those entries back out as top-level keys when
 * serializing.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.RemoteOperations
{
    public class RemoteOperationLastDto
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
        /// A non-nullable Guid, so a missing id reads as Guid.Empty.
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

        /// <summary>
        /// Code is text here, unlike the int Code of VehicleCommandUpdateLastDto.
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("failureReason")]
        public string FailureReason { get; set; }

        [JsonProperty("priority")]
        public string Priority { get; set; }

        [JsonProperty("enable")]
        public bool? Enable { get; set; }

        /// <summary>
        /// Used to capture all additional properties
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, object> Properties { get; set; }

        /// <summary>
        /// Copies every field across, renaming Id to Guid and ModificationDate to LastModifiedDate,
        /// and hands the extension-data dictionary of unmatched keys to the model's Properties.
        /// </summary>
        public RemoteOperation ToModel() => new RemoteOperation
        {
            Guid = Id,
            StartDate = StartDate,
            ExpirationDate = ExpirationDate,
            CreationDate = CreationDate,
            LastModifiedDate = ModificationDate,
            DeletionDate = DeletionDate,
            ExternalId = ExternalId,
            ExternalIdSource = ExternalIdSource,
            Vin = Vin,
            IssuedBy = IssuedBy,
            Code = Code,
            Status = Status,
            FailureReason = FailureReason,
            Priority = Priority,
            Properties = Properties,
            Enable = Enable
        };

    }
}
