/*
 * Holds item view models built from raw items. Wrap asks the subclass's CreateItemViewModel for a
 * new view model and hands it its item through SetItem, and AddItem, the interface's InsertItem
 * and SetItems all add through Wrap. As an ObservableCollection, each single add, insert, removal
 * or clear raises its own change event.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DalleVik.Portable.PageModels.Base
{
    /// <summary>
    /// A list of item view models, each made by CreateItemViewModel and given its raw item.
    /// </summary>
    public abstract class ListViewModelBase<TItem, TItemViewModel> : ObservableCollection<TItemViewModel>, IListViewModel<TItem, TItemViewModel>
        where TItem : class
        where TItemViewModel : IItemViewModel<TItem>
    {
        /// <summary>
        /// Must return a new view model on each call, because one shared instance would sit in
        /// several rows and each SetItem would overwrite the last.
        /// </summary>
        protected abstract TItemViewModel CreateItemViewModel();

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        private TItemViewModel Wrap(TItem item)
        {
            var viewModel = CreateItemViewModel();
            viewModel.SetItem(item);
            return viewModel;
        }

        public int IndexOfItem(TItem item)
        {
            for (var i = 0; i < Count; i++)
                if (this[i].Equals(item))
                    return i;
            return -1;
        }

        void IListViewModel<TItem, TItemViewModel>.InsertItem(int index, TItem item) => Insert(index, Wrap(item));

        public void AddItem(TItem item) => Add(Wrap(item));

        public bool ContainsItem(TItem item) => IndexOfItem(item) >= 0;

        bool IListViewModel<TItem, TItemViewModel>.RemoveItem(TItem item)
        {
            var index = IndexOfItem(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Clears first, so a null list leaves the collection empty. After that it raises one Add
        /// event per item, not a single Reset.
        /// </summary>
        public virtual void SetItems(IEnumerable<TItem> items)
        {
            Clear();
            if (items == null)
                return;
            foreach (var item in items)
                Add(Wrap(item));
        }
    }
}
