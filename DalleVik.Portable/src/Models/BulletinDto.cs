/*
 * Describes a vehicle's service bulletins and campaigns as JSON and turns the bulletins into
 * VehicleNotification items. ConvertToVehicleNotificationCollection walks Bulletins. For each one,
 * it maps the type code through GetVehicleNotificationType and the disposition code through
 * GetIsServiceCompleted, then copies the dates and texts across. Campaigns and the envelope's
 * header fields are read but not used in the conversion.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models
{

    /// <summary>
    /// One bulletin entry. CampaignDispositionCode is nullable, so a missing code stays distinct
    /// from every enum value.
    /// </summary>
    public class BulletinDto
    {
        [JsonProperty(PropertyName = "bulletinId")]
        public string BulletinId { get; set; }
        [JsonProperty(PropertyName = "bulletinDescription")]
        public string BulletinDescription { get; set; }

        [JsonProperty(PropertyName = "bulletinTypeCode")]
        public BulletinTypeCodeDto BulletinTypeCode { get; set; }
        /// <summary>
        /// Non-nullable, so an absent date deserialises to DateTime.MinValue; the same holds for
        /// CompletionDateTime.
        /// </summary>
        [JsonProperty(PropertyName = "bulletinPostingDate")]
        public DateTime BulletinPostingDate { get; set; }
        [JsonProperty(PropertyName = "serviceBulletinUri")]
        public string  ServiceBulletinUri { get; set; }
        [JsonProperty(PropertyName = "campaignBulletinId")]
        public string CampaignBulletinId { get; set; }
        [JsonProperty(PropertyName = "completionDateTime")]
        public DateTime CompletionDateTime { get; set; }
        [JsonProperty(PropertyName = "campaignDispositionCode")]
        public CampaignDispositionCodeDto? CampaignDispositionCode { get; set; }
    }

    /// <summary>
    /// A campaign entry with the same URI, ID and completion fields as a bulletin.
    /// </summary>
    public class CampaignDto
    {
        [JsonProperty(PropertyName = "serviceBulletinUri")]
        public string ServiceBulletinUri { get; set; }
        [JsonProperty(PropertyName = "campaignBulletinId")]
        public string CampaignBulletinId { get; set; }
        [JsonProperty(PropertyName = "completionDateTime")]
        public DateTime CompletionDateTime { get; set; }

    }

    /// <summary>
    /// The response envelope for one vehicle: header fields plus the bulletin and campaign lists,
    /// either of which may be null.
    /// </summary>
    public class ServiceBulletinDto
    {
        [JsonProperty(PropertyName = "creationDateTime")]
        public DateTime CreationDate { get; set; }
        [JsonProperty(PropertyName = "bodid")]
        public string Bodid { get; set; }
        [JsonProperty(PropertyName = "destinationNameCode")]
        public string DestinationNameCode { get; set; }
        [JsonProperty(PropertyName = "agencyRoleCode")]
        public string AgencyRoleCode { get; set; }
        [JsonProperty(PropertyName = "documentId")]
        public string DocumentId { get; set; }
        [JsonProperty(PropertyName = "vehicleId")]
        public string VehicleId { get; set; }
        [JsonProperty(PropertyName = "errorProcessMessage")]
        public string ErrorProcessMessage { get; set; }
        [JsonProperty(PropertyName = "bulletins")]
        public List<BulletinDto> Bulletins { get; set; }
        [JsonProperty(PropertyName = "campaigns")]
        public List<CampaignDto> Campaigns { get; set; }

        /// <summary>
        /// Returns an empty collection, not null, when Bulletins is null.
        /// </summary>
        public ObservableCollection<VehicleNotification> ConvertToVehicleNotificationCollection()
        {
            var notifications = new ObservableCollection<VehicleNotification>();

            if (Bulletins is null)
            {
                return notifications;
            }
            else
            {
                foreach (var bulletin in Bulletins)
                {
                    var type = GetVehicleNotificationType(bulletin.BulletinTypeCode);
                    // A bulletin with no disposition code counts as not completed.
                    var isServiceComplete = bulletin.CampaignDispositionCode.HasValue ? GetIsServiceCompleted(bulletin.CampaignDispositionCode.Value) : false;

                    // Each notification gets a fresh Guid, so converting the same response twice
                    // gives different IDs. CompletionDateTime becomes the expiration date, and the
                    // notification's description comes from its type rather than from the bulletin
                    // text.
                    var vehicleNotification = new VehicleNotification
                    {
                        Guid = Guid.NewGuid(),
                        Description = VehicleNotificationHelper.GetDescription(type),
                        ExpirationDate = bulletin.CompletionDateTime,
                        IsServiceCompleted = isServiceComplete,
                        Type = type,
                        PostedDate = bulletin.BulletinPostingDate,
                        Title = bulletin.BulletinDescription,
                        VehicleNotificationId = bulletin.BulletinId,
                    };
                    notifications.Add(vehicleNotification);
                }
            }

            return notifications;

        }

        /// <summary>
        /// Only C, plus any value outside the named members, counts as completed. S, R, U, E,
        /// Unknown and PC return false; e.g. an integer cast to this enum that matches no member
        /// falls to default and returns true.
        /// </summary>
        public bool GetIsServiceCompleted(CampaignDispositionCodeDto dispositionCode)
        {
            switch (dispositionCode)
            {
                case CampaignDispositionCodeDto.C:
                    {
                        return true;
                    }
                case CampaignDispositionCodeDto.S:
                    {
                        return false;
                    }
                case CampaignDispositionCodeDto.R:
                    {
                        return false;
                    }
                case CampaignDispositionCodeDto.U:
                    {
                        return false;
                    }
                case CampaignDispositionCodeDto.E:
                    {
                        return false;
                    }
                case CampaignDispositionCodeDto.Unknown:
                    {
                        return false;
                    }
                case CampaignDispositionCodeDto.PC:
                    {
                        return false;
                    }
                default:
                    {
                        return true;
                    }
            }
        }



        /// <summary>
        /// Maps the five known type codes; any other code becomes Regular. The dictionary is
        /// rebuilt on every call.
        /// </summary>
        public VehicleNotificationType GetVehicleNotificationType(BulletinTypeCodeDto typeCode)
        {
            var mapping = new Dictionary<BulletinTypeCodeDto, VehicleNotificationType>()
            {
                { BulletinTypeCodeDto.A, VehicleNotificationType.Advisory},
                { BulletinTypeCodeDto.E, VehicleNotificationType.Emissions},
                { BulletinTypeCodeDto.PC, VehicleNotificationType.ProductCompliance},
                { BulletinTypeCodeDto.R, VehicleNotificationType.Regular},
                { BulletinTypeCodeDto.S, VehicleNotificationType.Safety},
            };

            if (mapping.ContainsKey(typeCode))
                return mapping[typeCode];

            return VehicleNotificationType.Regular;
        }
    }
}
