/*
 * Group ride device item with selection state, an enabled flag, a location-sharing flag and an
 * icon source.
 */
using DalleVik.Portable.PageModels.GroupRide;

namespace DalleVik.Portable.PageModels
{
    public interface ISelectableGroupRideDeviceItemViewModel : IGroupRideDeviceItemViewModel
    {
        string IconSource { get; set; }

        bool IsEnabled { get; set; }

        bool IsSelected { get; set; }

        bool IsSharingLocation { get; set; }
    }
}
