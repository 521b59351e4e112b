/*
 * Names the list view model contract for group ride devices with their profiles, for any
 * IGroupRideDeviceItemViewModel item type, and adds no members.
 */
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels
{
    public interface IGroupRideDeviceListViewModel<TItemViewModel> : IListViewModel<GroupRideDeviceWithProfile, TItemViewModel>
        where TItemViewModel : IGroupRideDeviceItemViewModel
    {
    }
}
