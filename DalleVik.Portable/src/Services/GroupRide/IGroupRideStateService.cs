/*
 * Exposes the selectable group ride device list and the current device profile as properties, with
 * async methods to refresh the devices, load the profile and fetch the current device id.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Services.GroupRide
{
    public interface IGroupRideStateService
    {
        ISelectableGroupRideDeviceListViewModel Devices { get; }
        bool HasMultipleDevices { get; }
        GroupRideDeviceWithProfile CurrentGroupRideDeviceProfile { get; }
        Task UpdateDevices();
        Task<string> GetCurrentDeviceId();
        Task GetCurrentDeviceProfile();
    }
}
