/*
 * View model for a group ride device profile: its device id and type, its handle and an entity
 * color.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.GroupRide
{
    public interface IGroupRideDeviceProfileItemViewModel 
        : IItemViewModel<GroupRideDeviceProfile>
    {
        string DeviceId { get; set; }

        string DeviceType { get; set; }

        string Handle { get; set; }

        EntityColor Color { get; set; }
    }
}
