/*
 * Presents one device profile as bindable properties, and each setter notifies only on a real
 * change. SetItem copies the profile's fields but overwrites Color only when the profile carries
 * one. Equals matches profiles by DeviceId alone.
 */
using System;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.GroupRide
{
    public class GroupRideDeviceProfileItemViewModel : ItemViewModelBase<GroupRideDeviceProfile>,
                                                       IGroupRideDeviceProfileItemViewModel
    {
        private string deviceId = null;
        public string DeviceId
        {
            get => deviceId;
            set
            {
                if (String.Equals(deviceId, value, StringComparison.Ordinal))
                    return;
                deviceId = value;
                RaisePropertyChanged();
            }
        }
        private string deviceType = null;
        public string DeviceType
        {
            get => deviceType;
            set
            {
                if (String.Equals(deviceType, value, StringComparison.Ordinal))
                    return;
                deviceType = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Starts as an empty string, not null like the other text fields, so a binding shows blank
        /// text before any profile is set.
        /// </summary>
        private string handle = String.Empty;
        public string Handle
        {
            get => handle;
            set
            {
                if (String.Equals(handle, value, StringComparison.Ordinal))
                    return;
                handle = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Stays Blue until a profile with a color arrives, and it keeps the last applied color
        /// when a later profile has none.
        /// </summary>
        private EntityColor color = EntityColor.Blue;
        public EntityColor Color
        {
            get => color;
            set
            {
                if (color == value)
                    return;
                color = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Uses string equality on DeviceId, which is ordinal and case-sensitive. Two null ids
        /// count as equal.
        /// </summary>
        public override bool Equals(GroupRideDeviceProfile item)
            => DeviceId == item.DeviceId;

        public override void SetItem(GroupRideDeviceProfile item)
        {
            if(item is null)
                return;
            DeviceId = item.DeviceId;
            DeviceType = item.DeviceType;
            Handle = item.Handle;
            // A profile whose Color is null leaves the current color in place instead of resetting
            // it.
            if (item.Color.HasValue)
                Color = item.Color.Value;
        }
    }
}
