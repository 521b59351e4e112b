/*
 * Holds the group ride server's records and turns each into its app model with ToModel. Each
 * ToModel copies scalar fields one to one and hands the JsonExtensionData dictionary to the model
 * as the same instance, so JSON members the DTO does not declare travel along. Nested DTO
 * collections are converted element by element. A null nested collection becomes an empty list,
 * but null elements inside one stay as null entries. The profile list DTO derives from List, so
 * Json.NET reads it straight from a JSON array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models.GroupRide;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalleVik.Portable.Models.DTOs.TrailApi.GroupRide
{
    /// <summary>The group ride server's records; ToModel is the reverse of each model's ToDto.</summary>
    public class GroupSummaryDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsPrivate { get; set; }
        public int ReportingDeviceCount { get; set; }
        public int ReportingRiderCount { get; set; }
        public int JoinedDeviceCount { get; set; }
        public int JoinedRiderCount { get; set; }
        public int ActiveDeviceCount { get; set; }
        public int ActiveRiderCount { get; set; }
        public string InviteUrl { get; set; }
        public IEnumerable<GroupSummaryDeviceDto> Devices { get; set; }

        /// <summary>
        /// Json.NET puts every JSON member that matches no property into this dictionary; it stays
        /// null when there are none.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> ExtensionData { get; set; }

        public GroupSummary ToModel()
        {
            // Devices example: a server list of [d1, null] gives a model list of two entries, the
            // second null; a missing list gives an empty list.
            return new GroupSummary
            {
                Guid = Id,
                Name = Name,
                IsPrivate = IsPrivate,
                ReportingDeviceCount = ReportingDeviceCount,
                ReportingRiderCount = ReportingRiderCount,
                JoinedDeviceCount = JoinedDeviceCount,
                JoinedRiderCount = JoinedRiderCount,
                ActiveDeviceCount = ActiveDeviceCount,
                ActiveRiderCount = ActiveRiderCount,
                InviteUrl = InviteUrl,
                Devices = Devices?.Select(d => d?.ToModel()).ToList() ?? new List<GroupSummaryDevice>(),
                ExtensionData = ExtensionData
            };
        }
    }

    public class GroupSummaryDeviceDto
    {
        public Guid GroupId { get; set; }
        public string DeviceId { get; set; }
        public bool IsSharing { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> ExtensionData { get; set; }

        public GroupSummaryDevice ToModel()
        {
            // The model receives this DTO's ExtensionData dictionary itself, so changes through
            // either object show in both.
            return new GroupSummaryDevice { GroupId = GroupId, DeviceId = DeviceId, IsSharing = IsSharing, ExtensionData = ExtensionData };
        }
    }

    public class GroupRideDeviceDto
    {
        public Guid? VehicleId { get; set; }
        public IEnumerable<StockImageDto> StockImages { get; set; }
        public string Name { get; set; }
        public string DeviceId { get; set; }
        public string DeviceType { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> ExtensionData { get; set; }

        public GroupRideDevice ToModel()
        {
            // StockImages is converted like Devices in GroupSummaryDto: a missing list becomes
            // empty and null entries stay null.
            return new GroupRideDevice
            {
                VehicleId = VehicleId,
                StockImages = StockImages?.Select(s => s?.ToModel()).ToList() ?? new List<StockImage>(),
                Name = Name,
                DeviceId = DeviceId,
                DeviceType = DeviceType,
                ExtensionData = ExtensionData
            };
        }
    }

    /// <summary>The server's answer to a device list request.</summary>
    public class GroupRideDeviceResponseDto
    {
        /// <summary>
        /// The list is not converted here and stays null when the answer has no devices member.
        /// </summary>
        public List<GroupRideDeviceDto> Devices { get; set; }
    }

    public class GroupRideDeviceProfileDto
    {
        public Guid Id { get; set; }
        public DateTime ModificationDate { get; set; }
        public DateTime? DeletionDate { get; set; }
        public string DeviceId { get; set; }
        public string DeviceType { get; set; }
        public EntityColor? Color { get; set; }
        public string Handle { get; set; }
        public string PhoneNumber { get; set; }
        public bool? IsPhoneShared { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> ExtensionData { get; set; }

        public GroupRideDeviceProfile ToModel()
        {
            // Id becomes Guid and ModificationDate becomes LastModifiedDate; Color and
            // IsPhoneShared stay nullable, so an absent value stays distinct from a default one.
            return new GroupRideDeviceProfile
            {
                Guid = Id,
                LastModifiedDate = ModificationDate,
                DeletionDate = DeletionDate,
                DeviceId = DeviceId,
                DeviceType = DeviceType,
                Color = Color,
                Handle = Handle,
                PhoneNumber = PhoneNumber,
                IsPhoneShared = IsPhoneShared,
                ExtensionData = ExtensionData
            };
        }
    }

    public class GroupRideDeviceProfileListDto : List<GroupRideDeviceProfileDto>
    {
        public GroupRideDeviceProfileListDto()
        {
        }

        /// <summary>
        /// The given profiles are added to the new list in their order.
        /// </summary>
        public GroupRideDeviceProfileListDto(IEnumerable<GroupRideDeviceProfileDto> profiles) : base(profiles)
        {
        }

        public GroupRideDeviceProfileList ToModel()
        {
            // Profiles are converted in list order and null profiles stay null entries in the
            // model list.
            return new GroupRideDeviceProfileList(this.Select(p => p?.ToModel()));
        }
    }
}
