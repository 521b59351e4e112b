/*
 * Holds the bindable state of one device in a group ride and fills it from a
 * GroupRideDeviceWithProfile in SetItem. SetItem copies the device fields into properties whose
 * setters raise a change notification only when the value really differs. It also passes the
 * images and the profile on to the child view models supplied through the constructor. Identity is
 * the triple of VehicleId, DeviceId and DeviceType: both Equals overloads and GetHashCode look
 * only at these, so two items with the same triple match even if their names, privacy or sharing
 * state differ.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.PageModels.Base;
using DalleVik.Portable.PageModels.GroupRide;
using DalleVik.Portable.PageModels.Images;

namespace DalleVik.Portable.PageModels
{
    public class GroupRideDeviceItemViewModel : ItemViewModelBase<GroupRideDeviceWithProfile>, IGroupRideDeviceItemViewModel
    {
        private Guid? _VehicleId;
        private IStockImageListViewModel _StockImages;
        private string _Name;
        private string _DisplayName;
        private string _DeviceId;
        private string _DeviceType;
        private bool _IsCurrentDevice;
        private VehiclePrivacySettings _PrivacySettings;
        private IGroupRideDeviceProfileItemViewModel _Profile;
        private bool _IsSharingLocation;

        public Guid? VehicleId
        {
            get => _VehicleId;
            set
            {
                // Equals on Guid? treats two nulls as equal, so clearing an id that is already
                // empty raises no notification.
                if (Equals(VehicleId, value))
                    return;

                _VehicleId = value;
                RaisePropertyChanged();
            }
        }

        public IStockImageListViewModel StockImages
        {
            get => _StockImages;
            set
            {
                if (Equals(_StockImages, value))
                    return;

                _StockImages = value;
                RaisePropertyChanged();
            }
        }

        public string Name
        {
            get => _Name;
            set
            {
                // The comparison is ordinal and two nulls count as equal, so calling SetItem again
                // with unchanged text raises no PropertyChanged.
                if (string.Equals(_Name, value, StringComparison.Ordinal))
                    return;

                _Name = value;
                RaisePropertyChanged();
            }
        }

        public string DisplayName
        {
            get => _DisplayName;
            set
            {
                if (string.Equals(_DisplayName, value, StringComparison.Ordinal))
                    return;

                _DisplayName = value;
                RaisePropertyChanged();
            }
        }

        public string DeviceId
        {
            get => _DeviceId;
            set
            {
                if (string.Equals(_DeviceId, value, StringComparison.Ordinal))
                    return;

                _DeviceId = value;
                RaisePropertyChanged();
            }
        }

        public string DeviceType
        {
            get => _DeviceType;
            set
            {
                if (string.Equals(_DeviceType, value, StringComparison.Ordinal))
                    return;

                _DeviceType = value;
                RaisePropertyChanged();
            }
        }

        public bool IsCurrentDevice
        {
            get => _IsCurrentDevice;
            set
            {
                if (_IsCurrentDevice == value)
                    return;

                _IsCurrentDevice = value;
                RaisePropertyChanged();
            }
        }

        public VehiclePrivacySettings PrivacySettings
        {
            get => _PrivacySettings;
            set
            {
                if (Equals(_PrivacySettings, value))
                    return;

                _PrivacySettings = value;
                RaisePropertyChanged();
            }
        }

        public IGroupRideDeviceProfileItemViewModel Profile
        {
            get => _Profile;
            set
            {
                if (Equals(_Profile, value))
                    return;

                _Profile = value;
                RaisePropertyChanged();
            }
        }

        public bool IsSharingLocation
        {
            get => _IsSharingLocation;
            set
            {
                if (_IsSharingLocation == value)
                    return;

                _IsSharingLocation = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Neither child may be null, because SetItem calls StockImages.SetItems and
        /// Profile.SetItem without a null check.
        /// </summary>
        public GroupRideDeviceItemViewModel(
            IStockImageListViewModel stockImageItemViewModel,
            IGroupRideDeviceProfileItemViewModel groupRideDeviceProfileItemViewModel)
        {
            StockImages = stockImageItemViewModel;
            Profile = groupRideDeviceProfileItemViewModel;
        }

        public override void SetItem(GroupRideDeviceWithProfile item)
        {
            // item, item.Device and item.Profile are all dereferenced below without checks, so
            // none of them may be null.
            var device = item.Device;

            VehicleId = device.VehicleId;

            // A null or empty image list skips this call, which leaves StockImages holding
            // whatever it had before.
            if (device.StockImages?.Any() == true)
                StockImages.SetItems(device.StockImages);

            // Fallback order is the device name, then the profile handle, then DeviceType passed
            // through SplitCamelCase, where empty means null or "". Example: Name "" and Handle
            // "rider1" gives "rider1".
            Name = string.IsNullOrEmpty(device.Name)
                ? (string.IsNullOrEmpty(item.Profile.Handle)
                    ? device.DeviceType.SplitCamelCase()
                    : item.Profile.Handle)
                : device.Name;

            // This must run after Name is assigned because it reads that property. The current
            // device shows the fixed ThisPhoneText instead of its name.
            DisplayName = device.IsCurrentDevice ? StringResources.ThisPhoneText : Name;

            DeviceId = device.DeviceId;
            DeviceType = device.DeviceType;
            PrivacySettings = item.PrivacySettings;
            IsCurrentDevice = device.IsCurrentDevice;
            IsSharingLocation = item.IsSharingLocation;
            Profile.SetItem(item.Profile);
        }

        public override bool Equals(object obj)
        {
            // This result survives only when obj is neither a GroupRideDeviceWithProfile nor an
            // IGroupRideDeviceItemViewModel. Either of those types replaces it with the key
            // comparison below.
            var equality = base.Equals(obj);

            switch (obj)
            {
                case GroupRideDeviceWithProfile profile:
                    // String == is ordinal and Guid? == treats two nulls as equal, so devices
                    // without a vehicle are still told apart by DeviceId and DeviceType.
                    equality = VehicleId == profile.Device.VehicleId
                        && DeviceId == profile.Device.DeviceId
                        && DeviceType == profile.Device.DeviceType;
                    break;

                case IGroupRideDeviceItemViewModel deviceItemViewModel:
                    equality = VehicleId == deviceItemViewModel.VehicleId
                        && DeviceId == deviceItemViewModel.DeviceId
                        && DeviceType == deviceItemViewModel.DeviceType;
                    break;
            }

            return equality;
        }

        public override bool Equals(GroupRideDeviceWithProfile profile) =>
            VehicleId == profile.Device.VehicleId
                && DeviceId == profile.Device.DeviceId
                && DeviceType == profile.Device.DeviceType;

        /// <summary>
        /// Builds the same key that Equals compares, as text. Null parts render as empty, so
        /// VehicleId null, DeviceId "d1" and DeviceType "T" hash the string ".d1.T".
        /// </summary>
        public override int GetHashCode() => $"{VehicleId}.{DeviceId}.{DeviceType}".GetHashCode();
    }
}
