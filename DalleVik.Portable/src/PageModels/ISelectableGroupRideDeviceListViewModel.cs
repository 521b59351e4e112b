/*
 * Device list that tracks one selected item and its index, with a command that selects an item and
 * an event raised when the selection changes.
 */
using System.Windows.Input;
using DalleVik.Portable.PageModels.Base;

namespace DalleVik.Portable.PageModels
{
    public interface ISelectableGroupRideDeviceListViewModel
        : IGroupRideDeviceListViewModel<ISelectableGroupRideDeviceItemViewModel>
    {
        event System.EventHandler SelectedItemChanged;

        ISelectableGroupRideDeviceItemViewModel SelectedItem { get; set; }

        int SelectedItemIndex { get; }

        ICommand SelectItemCommand { get; }
    }
}
