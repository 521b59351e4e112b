/*
 * Shows a popup described by the page's popup request arguments, asynchronously.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable
{
    public interface IPopupLauncher
    {
        Task ShowPopup(PageBase.DisplayPopupRequestedEventArgs args);
    }
}
