/*
 * Lets a page choose the look of its back button, default, cancel or dark, and the command the
 * button runs.
 */
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    public interface INavigationPageConfig
    {
        BackButtonStyle BackButtonStyle { get; }

        CommandEx BackButtonCommand { get; }
    }

    public enum BackButtonStyle
    {
        Default,
        Cancel,
        Dark
    }
}
