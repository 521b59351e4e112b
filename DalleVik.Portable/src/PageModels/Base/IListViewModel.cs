/*
 * A bindable, observable list of item view models. Each view model is IEquatable<TItem>, and the
 * *Item methods accept raw TItem values in place of view models.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace DalleVik.Portable.PageModels.Base
{
    public interface IListViewModel<TItem, TItemViewModel>
        : IList<TItemViewModel>,
            IBindableViewModel,
            INotifyCollectionChanged
        where TItem : class
        where TItemViewModel : IItemViewModel<TItem>
    {
        int IndexOfItem(TItem item);

        void InsertItem(int index, TItem item);

        void AddItem(TItem item);

        bool ContainsItem(TItem item);

        bool RemoveItem(TItem item);

        /// <summary>
        /// Takes a sequence of raw items, even though the parameter name is singular.
        /// </summary>
        void SetItems(IEnumerable<TItem> item);
    }
}
