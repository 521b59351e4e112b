/*
 * Tracks a list-mode selection of models and tells listeners when the mode, the options bar or the
 * selected set changes. SetMultiSelectMode turns the mode on or off, but only for an authenticated
 * user and only on a real change. Switching clears the selection and publishes a message to hide
 * or show the tab bar. Items are added and removed one at a time, and Delete hands subscribers a
 * snapshot of the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Services
{
    public class MultiSelectService : IMultiSelectService
    {
        private IEventHub eventHub;
        private IAuthenticationService authenticationService;

        public event EventHandler<bool> MultiSelectModeChanged;
        public event EventHandler<bool> MultiSelectOptionsBarVisibilityChanged;
        public event EventHandler SelectedItemsChanged;
        public event EventHandler<IEnumerable<ModelBase>> DeleteSelectedItems;

        public bool IsMultiSelectMode { get; private set; }
        public ObservableCollection<ModelBase> SelectedItems { get; }

        public bool ShowMultiSelectOptionsBar { get; private set; } = true;

        public MultiSelectService(IEventHub eventHub, IAuthenticationService authenticationService)
        {
            this.eventHub = eventHub;
            this.authenticationService = authenticationService;

            SelectedItems = new ObservableCollection<ModelBase>();
        }

        /// <summary>
        /// Adds without checking for duplicates, so selecting an item twice stores it twice, and
        /// each add raises SelectedItemsChanged.
        /// </summary>
        public void SelectItem(ModelBase item)
        {
            SelectedItems.Add(item);
            OnSelectedItemsChangedChanged();
        }

        /// <summary>
        /// Removes only the first matching entry. SelectedItemsChanged fires only when something
        /// was actually removed.
        /// </summary>
        public bool DeselectItem(ModelBase item)
        {
            var removed = SelectedItems.Remove(item);

            if (removed)
            {
                OnSelectedItemsChangedChanged();
            }

            return removed;
        }

        public bool DeselectItem(Guid itemId)
        {
            // If no selected item has this Guid, item is null and the remove below normally finds
            // nothing, so the method returns false and raises no event.
            var item = SelectedItems.FirstOrDefault(item => item.Guid == itemId);
            var removed = SelectedItems.Remove(item);

            if (removed)
            {
                OnSelectedItemsChangedChanged();
            }

            return removed;
        }

        /// <summary>
        /// Calls that do not change the mode, or that come while the user is not authenticated, are
        /// ignored completely. Listeners hear the mode change first, then the bar visibility, and
        /// the selection is emptied after both.
        /// </summary>
        public void SetMultiSelectMode(bool isEnabled, bool showOptionsBar = true)
        {
            if (IsMultiSelectMode != isEnabled && authenticationService.IsUserAuthenticated)
            {
                IsMultiSelectMode = isEnabled;
                // The options bar can be visible only while the mode is on. Disabling the mode
                // always reports the bar as hidden, whatever showOptionsBar says.
                ShowMultiSelectOptionsBar = showOptionsBar && isEnabled;
                OnMultiSelectModeChanged(isEnabled);
                OnMultiSelectOptionsBarVisiblityChanged(showOptionsBar && isEnabled);
                // Clear does not raise SelectedItemsChanged, so only observers of the collection
                // itself see this reset.
                SelectedItems.Clear();

                if (isEnabled)
                {
                    eventHub.Publish(new TabBarMessage(TabBarMessageType.HideTabBar));
                }
                else
                {
                    eventHub.Publish(new TabBarMessage(TabBarMessageType.ShowTabBar));
                }
            }
        }

        /// <summary>
        /// Passes a new list copied from the selection, so handlers can change SelectedItems while
        /// working through the items. The selection itself is left as it is.
        /// </summary>
        public void Delete()
        {
            DeleteSelectedItems?.Invoke(this, new List<ModelBase>(SelectedItems));
        }

        private void OnMultiSelectModeChanged(bool e)
        {
            MultiSelectModeChanged?.Invoke(this, e);
        }

        private void OnMultiSelectOptionsBarVisiblityChanged(bool e)
        {
            MultiSelectOptionsBarVisibilityChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raised with null event args, so handlers must not read them.
        /// </summary>
        private void OnSelectedItemsChangedChanged()
        {
            SelectedItemsChanged?.Invoke(this, null);
        }
    }
}
