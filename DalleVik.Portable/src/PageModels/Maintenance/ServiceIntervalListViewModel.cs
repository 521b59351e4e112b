/*
 * Builds the list view model for service intervals. The generic class plugs a caller-supplied
 * factory into the base list, so each row view model is created by that factory. The non-generic
 * class fixes the item type to IServiceIntervalItemViewModel.
 */
using System;

using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels.Maintenance
{
    public class ServiceIntervalListViewModel : ServiceIntervalListViewModel<IServiceIntervalItemViewModel>, IServiceIntervalListViewModel
    {
        public ServiceIntervalListViewModel(Func<IServiceIntervalItemViewModel> itemViewModelFactory) : base(itemViewModelFactory)
        {
        }
    }

    public class ServiceIntervalListViewModel<TItemViewModel> : Base.ListViewModelBase<ServiceInterval, TItemViewModel>, IServiceIntervalListViewModel<TItemViewModel> where TItemViewModel : Base.IItemViewModel<ServiceInterval>
    {
        protected Func<TItemViewModel> ItemViewModelFactory { get; }

        public ServiceIntervalListViewModel(Func<TItemViewModel> itemViewModelFactory)
        {
            ItemViewModelFactory = itemViewModelFactory ?? throw new ArgumentNullException(nameof(itemViewModelFactory));
        }

        /// <summary>
        /// The base list calls this for each row it needs. A new instance per call depends on what
        /// the injected factory returns.
        /// </summary>
        protected override TItemViewModel CreateItemViewModel()
        {
            return ItemViewModelFactory();
        }
    }
}
