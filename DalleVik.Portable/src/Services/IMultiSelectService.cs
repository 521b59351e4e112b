/*
 * Contract for multi-select over ModelBase items: toggle the mode and options bar, keep selections
 * in an observable collection, and raise events on mode, bar and selection changes and on
 * deletion.
 */
using DalleVik.Portable.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalleVik.Portable.Services
{
    public interface IMultiSelectService
    {
        event EventHandler<bool> MultiSelectModeChanged;
        event EventHandler<bool> MultiSelectOptionsBarVisibilityChanged;
        event EventHandler SelectedItemsChanged;
        event EventHandler<IEnumerable<ModelBase>> DeleteSelectedItems;

        bool IsMultiSelectMode { get; }
        bool ShowMultiSelectOptionsBar { get; }
        ObservableCollection<ModelBase> SelectedItems { get; }

        /// <summary>
        /// Items can be deselected by instance or by Guid; both return a bool.
        /// </summary>
        bool DeselectItem(ModelBase item);
        bool DeselectItem(Guid itemId);
        void SelectItem(ModelBase item);
        void SetMultiSelectMode(bool isEnabled, bool showOptionsBar = true);
        void Delete();
    }
}
