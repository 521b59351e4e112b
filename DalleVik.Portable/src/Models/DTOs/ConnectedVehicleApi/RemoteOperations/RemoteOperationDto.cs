/*
 * Holds one remote operation as read from JSON: its dates, identifiers, vehicle, code, status and
 * properties. ToModel copies it into a RemoteOperation model. Status, priority and failure reason
 * stay plain strings and are neither parsed nor checked here.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using System;

namespace DalleVik.Portable.Models.DTOs.ConnectedVehicleApi.RemoteOperations
{
    public class RemoteOperationDto
    {
        /// <summary>
        /// All five dates are nullable, so a missing or null JSON value leaves them null instead of
        /// giving a default DateTime.
        /// </summary>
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
        /// Unlike the dates, this is not nullable; ToModel copies it into the model's Guid
        /// property.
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
        public string Code { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("failureReason")]
        public string FailureReason { get; set; }

        [JsonProperty("priority")]
        public string Priority { get; set; }

        [JsonProperty("properties")]
        public RemoteOperationPropertiesDto Properties { get; set; }

        /// <summary>
        /// Two names change in the mapping: Id becomes Guid, and ModificationDate becomes
        /// LastModifiedDate. Enable is read through Properties?., so it is null when the JSON has
        /// no properties object.
        /// </summary>
        public RemoteOperation ToModel()
        {
            return new RemoteOperation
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
                Enable = Properties?.Enable
            };
        }
    }
}
