/*
 * Builds the list view model for service tasks, with the same shape as the interval list. The
 * generic class plugs a required factory into the base list, and the non-generic class fixes the
 * item type to IServiceIntervalTaskItemViewModel.
 */
using System;

using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels.Maintenance
{
    public class ServiceIntervalTaskListViewModel : ServiceIntervalTaskListViewModel<IServiceIntervalTaskItemViewModel>, IServiceIntervalTaskListViewModel
    {
        public ServiceIntervalTaskListViewModel(Func<IServiceIntervalTaskItemViewModel> itemViewModelFactory) : base(itemViewModelFactory)
        {
        }
    }

    public class ServiceIntervalTaskListViewModel<TItemViewModel> : Base.ListViewModelBase<ServiceTask, TItemViewModel>, IServiceIntervalTaskListViewModel<TItemViewModel> where TItemViewModel : Base.IItemViewModel<ServiceTask>
    {
        /// <summary>
        /// Unlike the interval list's factory, this factory is public, so callers can create item
        /// view models outside the list.
        /// </summary>
        public Func<TItemViewModel> ItemViewModelFactory { get; }

        public ServiceIntervalTaskListViewModel(Func<TItemViewModel> itemViewModelFactory)
        {
            ItemViewModelFactory = itemViewModelFactory ?? throw new ArgumentNullException(nameof(itemViewModelFactory));
        }

        /// <summary>
        /// The base list calls this for each row it needs, and every row comes from the injected
        /// factory.
        /// </summary>
        protected override TItemViewModel CreateItemViewModel()
        {
            return ItemViewModelFactory();
        }
    }
}
