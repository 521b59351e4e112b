/*
 * Change-tracked, synchronizable profile for a group ride device, holding its display handle and
 * phone number and whether the number is shared. Setters follow the same pattern throughout: an
 * equal value is ignored; otherwise the field is stored, IsChanged is set and OnChanged is raised.
 * ToDto maps the profile, plus the inherited Guid, dates and Color, into the server DTO.
 * GroupRideDeviceProfileList is a List of profiles that converts all its entries at once.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DalleVik.Portable.Attributes;
using DalleVik.Portable.Models.DTOs.TrailApi.GroupRide;

namespace DalleVik.Portable.Models.GroupRide
{
    /// <summary>
    /// Group ride device.
    /// Matches UF 14.1.0 GroupRideDeviceProfile model
    /// </summary>
    public class GroupRideDeviceProfile : ModelBase, Synchronizer2.ISynchronizable
    {
        private string deviceId;
        private string deviceType;
        private string handle;
        private string phoneNumber;
        private bool? isPhoneShared;
        private IDictionary<string, JToken> extensionData;

        /// <summary>
        /// Device id
        /// </summary>
        public string DeviceId
        {
            get { return deviceId; }
            set
            {
                // Ordinal, case-sensitive comparison; two nulls count as equal, so assigning null
                // over null raises nothing.
                if (string.Equals(deviceId, value)) return;
                deviceId = value;
                IsChanged = true;
                OnChanged();
            }
        }

        /// <summary>
        /// Device Type information
        /// </summary>
        public string DeviceType
        {
            get { return deviceType; }
            set
            {
                if (string.Equals(deviceType, value)) return;
                deviceType = value;
                IsChanged = true;
                OnChanged();
            }
        }

        public string Handle
        {
            get { return handle; }
            set
            {
                if (string.Equals(handle, value)) return;
                handle = value;
                IsChanged = true;
                OnChanged();
            }
        }

        /// <summary>
        /// Phone number.
        /// This can be private
        /// </summary>
        public string PhoneNumber
        {
            get { return phoneNumber; }
            set
            {
                if (string.Equals(phoneNumber, value)) return;
                phoneNumber = value;
                IsChanged = true;
                OnChanged();
            }
        }

        /// <summary>
        /// Is the PhoneNumber shared?
        /// Can only be false for a Daylist related entity
        /// </summary>
        public bool? IsPhoneShared
        {
            get { return isPhoneShared; }
            set
            {
                // Nullable bool comparison treats null as different from false, so setting false
                // on an unset value is recorded as a change.
                if (isPhoneShared == value) return;
                isPhoneShared = value;
                IsChanged = true;
                OnChanged();
            }
        }

        /// <summary>
        /// Gets or sets the extension data.
        /// </summary>
        /// <value>The extension data.</value>
        public IDictionary<string, JToken> ExtensionData
        {
            get { return extensionData; }
            set
            {
                if (Equals(extensionData, value)) return;
                extensionData = value;
                IsChanged = true;
                OnChanged();
            }
        }

        /// <summary>
        /// The attribute applies to ToDto below; the blank line between them does not detach it.
        /// </summary>
        [OmitFromInstrumentation]

        public GroupRideDeviceProfileDto ToDto()
        {
            // Id is the inherited Guid. A null LastModifiedDate becomes default(DateTime), that is
            // DateTime.MinValue, while DeletionDate stays nullable. ExtensionData is shared by
            // reference with the DTO.
            var retVal = new GroupRideDeviceProfileDto
                {
                    Id = Guid,
                    ModificationDate = LastModifiedDate.GetValueOrDefault(),
                    DeletionDate = DeletionDate,
                    DeviceId = DeviceId,
                    DeviceType = DeviceType,
                    Color = Color,
                    Handle = Handle,
                    PhoneNumber = PhoneNumber,
                    IsPhoneShared = IsPhoneShared,
                    ExtensionData = ExtensionData
                };

            return retVal;
        }
    }

    public class GroupRideDeviceProfileList : List<GroupRideDeviceProfile>
    {
        public GroupRideDeviceProfileList()
        {
        }

        /// <summary>
        /// Copies the given profiles into the new list; later changes to the source sequence do not
        /// affect it.
        /// </summary>
        public GroupRideDeviceProfileList(IEnumerable<GroupRideDeviceProfile> groupRideDeviceProfiles) : base(groupRideDeviceProfiles)
        {
        }

        [OmitFromInstrumentation]

        public GroupRideDeviceProfileListDto ToDto()
        {
            // The null-conditional call turns a null entry into a null DTO entry instead of
            // throwing.
            return new GroupRideDeviceProfileListDto(this.Select(x => x?.ToDto()));
        }
    }
}
