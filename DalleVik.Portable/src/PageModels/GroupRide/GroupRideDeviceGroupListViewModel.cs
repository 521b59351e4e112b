/*
 * Binds a list of group summaries to item view models, and creates each item through the injected
 * factory delegate rather than a fixed concrete type.
 */
using System;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.GroupRide
{
    public class GroupRideDeviceGroupListViewModel : ListViewModelBase<GroupSummary, IGroupRideDeviceGroupItemViewModel>,
                                                     IGroupRideDeviceGroupListViewModel
    {
        protected Func<IGroupRideDeviceGroupItemViewModel> ItemViewModelFactory { get; }
        public GroupRideDeviceGroupListViewModel(Func<IGroupRideDeviceGroupItemViewModel> itemViewModelFactory)
            => ItemViewModelFactory = itemViewModelFactory;
        /// <summary>
        /// The factory is invoked once per requested item, so it should return a fresh instance
        /// each time.
        /// </summary>
        protected override IGroupRideDeviceGroupItemViewModel CreateItemViewModel() => ItemViewModelFactory.Invoke();
    }
}
