/*
 * Exposes an observable collection of model entities, so bindings see additions and removals.
 */
using System.Collections.ObjectModel;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels
{
    public interface IRepositoryFeed<T> where T : ModelBase
    {
        ObservableCollection<T> Entities { get; }
    }
}
