/*
 * Base popup page that lets its binding context handle the hardware back button by exposing a
 * command.
 */
using Rg.Plugins.Popup.Pages;

namespace DalleVik.Portable.Pages
{
    public abstract class RGPopupPageBase : PopupPage
    {
        public RGPopupPageBase()
        {
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is Models.Popup.IHardwareBackButtonAware c && c?.HardwareBackCommand != null)
            {
                c.HardwareBackCommand.Execute(null);
                // Returning true marks the press as handled, so the base back-button handling is
                // skipped.
                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
