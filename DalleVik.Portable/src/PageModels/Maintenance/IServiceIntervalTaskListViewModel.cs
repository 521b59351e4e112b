/*
 * Names list view model contracts for service tasks: a generic one for any ServiceTask item view
 * model, and a plain one fixed to IServiceIntervalTaskItemViewModel. Neither adds members.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels.Maintenance
{
    public interface IServiceIntervalTaskListViewModel<TItemViewModel> : IListViewModel<ServiceTask, TItemViewModel>
        where TItemViewModel : IItemViewModel<ServiceTask>
    {
    }

    public interface IServiceIntervalTaskListViewModel : IServiceIntervalTaskListViewModel<IServiceIntervalTaskItemViewModel>
    {
    }
}
