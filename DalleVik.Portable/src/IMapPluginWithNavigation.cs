/*
 * A map menu item plugin with a settable label and a navigation command.
 */
using System.Windows.Input;

namespace DalleVik.Portable
{
    public interface IMapPluginWithNavigation : IMapMenuItemPlugin
    {
        string LabelValue { get; set; }
        ICommand NavigationCommand { get; }
    }
}
