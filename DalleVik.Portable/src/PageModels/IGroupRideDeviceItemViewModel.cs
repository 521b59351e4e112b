/*
 * View model for one device in a group ride, paired with its profile. It links an optional vehicle
 * and its stock images, and holds names, privacy settings and a flag marking the current device.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.PageModels.Base;
using DalleVik.Portable.PageModels.GroupRide;
using DalleVik.Portable.PageModels.Images;
using System;

namespace DalleVik.Portable.PageModels
{
    public interface IGroupRideDeviceItemViewModel : IItemViewModel<GroupRideDeviceWithProfile>
    {
        /// <summary>
        /// Nullable, so null means no vehicle is linked.
        /// </summary>
        Guid? VehicleId { get; set; }

        IStockImageListViewModel StockImages { get; set; }

        string Name { get; set; }

        string DisplayName { get; set; }
        
        string DeviceId { get; set; }

        string DeviceType { get; set; }

        bool IsCurrentDevice { get; set; }

        VehiclePrivacySettings PrivacySettings { get; set; }

        IGroupRideDeviceProfileItemViewModel Profile { get; set; }
    }
}
