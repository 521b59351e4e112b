/*
 * Names list view model contracts for service intervals: a generic one for any ServiceInterval
 * item view model, and a plain one fixed to IServiceIntervalItemViewModel. Neither adds members.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.Maintenance
{
    public interface IServiceIntervalListViewModel<TItemViewModel> : IListViewModel<ServiceInterval, TItemViewModel>
        where TItemViewModel : IItemViewModel<ServiceInterval>
    {
    }

    public interface IServiceIntervalListViewModel : IServiceIntervalListViewModel<IServiceIntervalItemViewModel>
    {
    }
}
