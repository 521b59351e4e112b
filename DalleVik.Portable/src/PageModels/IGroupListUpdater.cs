/*
 * Exposes joined, nearby and recent group sections plus an asynchronous UpdateGroups call that
 * takes the current device id, the selected device and a toggle command.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace DalleVik.Portable.PageModels
{
    public interface IGroupListUpdater
    {
        JoinedGroupSection JoinedGroups { get; }

        NearbyGroupSection NearbyGroups { get; }

        RecentGroupSection RecentGroups { get; }

        Task UpdateGroups(string currentDeviceId, ISelectableGroupRideDeviceItemViewModel selectedDevice, ICommand groupToggledCommand);
    }
}
