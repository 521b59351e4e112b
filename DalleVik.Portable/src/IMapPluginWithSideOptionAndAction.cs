/*
 * A map menu item plugin with a switch state, a side option visibility flag and its command.
 */
using System.Windows.Input;

namespace DalleVik.Portable
{
    public interface IMapPluginWithSideOptionAndAction : IMapMenuItemPlugin
    {
        bool SwitchOn { get; set; }
        bool ShouldShowSideOption { get; set; }
        ICommand SideOptionCommand { get; }
    }
}
