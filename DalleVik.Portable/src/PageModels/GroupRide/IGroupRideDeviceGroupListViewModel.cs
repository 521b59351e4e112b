/*
 * Names the list view model contract for group summaries shown as
 * IGroupRideDeviceGroupItemViewModel rows, and adds no members.
 */
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.GroupRide
{
    public interface IGroupRideDeviceGroupListViewModel : IListViewModel<GroupSummary, IGroupRideDeviceGroupItemViewModel>
    {
    }
}
