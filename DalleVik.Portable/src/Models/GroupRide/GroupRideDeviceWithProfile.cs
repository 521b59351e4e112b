/*
 * Pairs a group ride device with its profile, plus privacy settings and a location-sharing flag
 * for display. Equality against a device item view model compares only the device's vehicle id,
 * device id and device type, and the hash is built from the same three values.
 */
using System;
using DalleVik.Portable.Models.DTOs.TrailApi.GroupRide;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Models.GroupRide
{
    public class GroupRideDeviceWithProfile
    {
        public GroupRideDevice Device { get; }

        public GroupRideDeviceProfile Profile { get; set; }

        public VehiclePrivacySettings PrivacySettings { get; set; }

        public bool IsSharingLocation { get; set; }

        public GroupRideDeviceWithProfile(GroupRideDevice device, GroupRideDeviceProfile profile)
        {
            Device = device;
            Profile = profile;
        }

        public override bool Equals(object obj)
        {
            var retVal = base.Equals(obj);
            // For any other object, the result stays the inherited reference equality from
            // base.Equals.
            if (obj is IGroupRideDeviceItemViewModel otherVm)
            {
                retVal = Device.VehicleId == otherVm.VehicleId &&
                         Device.DeviceId == otherVm.DeviceId &&
                         Device.DeviceType == otherVm.DeviceType;
            }

            return retVal;
        }

        public override int GetHashCode()
        {
            // A missing device hashes to 0. Otherwise the three identity values are joined with
            // dots, such as "{vehicleId}.{deviceId}.{deviceType}", and that string's hash is used.
            return Device == null
                ? 0
                : $"{Device.VehicleId}.{Device.DeviceId}.{Device.DeviceType}".GetHashCode();
        }
    }
}
