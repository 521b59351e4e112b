/*
 * A list view model for group ride devices that produces each item view model by calling the
 * factory passed to the constructor, so the caller chooses the concrete item type.
 */
using System;
using DalleVik.Portable.Models.GroupRide;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels
{
    public class GroupRideDeviceListViewModel<TGroupRideDeviceItemViewModel> :
        ListViewModelBase<GroupRideDeviceWithProfile, TGroupRideDeviceItemViewModel>, IGroupRideDeviceListViewModel<TGroupRideDeviceItemViewModel>
        where TGroupRideDeviceItemViewModel : IGroupRideDeviceItemViewModel
    {
        protected Func<TGroupRideDeviceItemViewModel> ItemViewModelFactory { get; }

        public GroupRideDeviceListViewModel(Func<TGroupRideDeviceItemViewModel> itemViewModelFactory)
        {
            ItemViewModelFactory = itemViewModelFactory;
        }

        /// <summary>
        /// Each call invokes the factory again. A null factory is accepted by the constructor and
        /// only fails here.
        /// </summary>
        protected override TGroupRideDeviceItemViewModel CreateItemViewModel() => ItemViewModelFactory();
    }
}
