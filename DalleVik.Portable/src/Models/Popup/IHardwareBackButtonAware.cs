/*
 * Exposes a command for handling the device's hardware back button.
 */
using System.Windows.Input;

namespace DalleVik.Portable.Models.Popup
{
    public interface IHardwareBackButtonAware
    {
        ICommand HardwareBackCommand { get; }
    }
}
