/*
 * Adds single selection to the group ride device list. SetItems loads the items and, when nothing
 * is selected, picks the current device or else the first item. SelectItem moves the IsSelected
 * flag from the old item to the new one and sets SelectedItem. The SelectedItem setter notifies
 * the index and command bindings, fires SelectedItemChanged, and then notifies SelectedItem
 * itself. Assigning SelectedItem directly does not touch any item's IsSelected flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DalleVik.Portable.Models.GroupRide;
using ISGroupRideDeviceListViewModel =
    DalleVik.Portable.PageModels.ISelectableGroupRideDeviceListViewModel;
using ISGroupRideDeviceItemViewModel =
    DalleVik.Portable.PageModels.ISelectableGroupRideDeviceItemViewModel;


namespace DalleVik.Portable.PageModels.GroupRide
{
    /// <inheritdoc cref="ISGroupRideDeviceListViewModel" />
    public class SelectableGroupRideDeviceListViewModel :
        GroupRideDeviceListViewModel<ISGroupRideDeviceItemViewModel>,
        ISGroupRideDeviceListViewModel
    {
        /// <summary>
        /// Null means nothing is selected.
        /// </summary>
        private ISelectableGroupRideDeviceItemViewModel selectedItem;

        /// <summary>
        /// Occurs when the selected item changes.
        /// </summary>
        public event EventHandler SelectedItemChanged;

        /// <inheritdoc cref="ISGroupRideDeviceListViewModel.SelectedItem" />
        public ISGroupRideDeviceItemViewModel SelectedItem
        {
            get => selectedItem;
            set
            {
                // Reassigning the item that is already selected is a no-op and raises no events.
                if (Equals(selectedItem, value)) return;

                selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItemIndex));
                RaisePropertyChanged(nameof(SelectItemCommand));
                OnSelectedItemChanged();
                RaisePropertyChanged();
            }
        }

        /// <inheritdoc cref="ISGroupRideDeviceListViewModel.SelectedItemIndex" />
        public int SelectedItemIndex => IndexOf(SelectedItem);

        /// <summary>
        /// Gets the command that's called when an item in the list is selected
        /// </summary>
        public ICommand SelectItemCommand => new CommandEx(arg => SelectItem(arg as ISGroupRideDeviceItemViewModel), nameof(SelectItemCommand));

        /// <inheritdoc cref="ISGroupRideDeviceListViewModel" />
        public SelectableGroupRideDeviceListViewModel(
            Func<ISGroupRideDeviceItemViewModel> itemViewModelFactory) : base(
            itemViewModelFactory)
        {
        }

        /// <inheritdoc cref="ISGroupRideDeviceListViewModel.SetItems" />
        public override void SetItems(IEnumerable<GroupRideDeviceWithProfile> itemCollection)
        {
            // The items are replaced first, so the default selection below is looked up among the
            // new items.
            base.SetItems(itemCollection);

            // An existing selection is kept as is; a default is chosen only when none is set.
            if (SelectedItem == null)
            {
                var selectedItem = this.FirstOrDefault();
                // Example: for items A, B (the current device) and C, B is selected; with no
                // current device, A is selected; an empty list leaves the selection null.
                var currentDeviceItem = this.FirstOrDefault(d => d.IsCurrentDevice);

                if (currentDeviceItem != null)
                    selectedItem = currentDeviceItem;

                SelectItem(selectedItem);
            }
        }

        /// <summary>
        /// Notifies observers that the selected item has changed.
        /// </summary>
        private void OnSelectedItemChanged()
        {
            // Raised from the SelectedItem setter after the index and command notifications and
            // before the SelectedItem notification.
            SelectedItemChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Select or deselect the list item.
        /// </summary>
        /// <param name="selectItem">The item to select</param>
        private void SelectItem(ISGroupRideDeviceItemViewModel selectItem)
        {
            // Passing null clears the selection: the old item is deselected and SelectedItem
            // becomes null. Selecting the item that is already selected does nothing.
            if (SelectedItem == null || !Equals(selectItem, SelectedItem))
            {
                // The old flag is cleared before SelectedItem changes, so SelectedItemChanged
                // listeners already see the old item deselected. The new item's flag is set only
                // after those events run.
                if (SelectedItem != null)
                    SelectedItem.IsSelected = false;

                SelectedItem = selectItem;

                if (SelectedItem != null)
                    SelectedItem.IsSelected = true;
            }
        }

        /// <summary>
        /// resets the selected state of the items
        /// </summary>
        private void ResetItemsSelectedState()
        {
            if (Items?.Any() != true)
                return;

            foreach (var item in Items)
                item.IsSelected = false;
        }
    }
}
