/*
 * Base for popup page models: it keeps the required navigation service and routes the hardware
 * back button through the virtual NavigateBackAsync, which by default pops the current popup.
 * Subclasses override NavigateBackAsync to change what back does, and the command runs the
 * override.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Popup;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Popup PageModel Base
    /// </summary>
    public abstract class RGPopupPageModelBase : PageModelBase, IHardwareBackButtonAware
    {
        protected INavigationService NavigationService { get; }

        public RGPopupPageModelBase(INavigationService navigationService)
        {
            NavigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
        }


        #region Commands

        /// <summary>
        /// Gets the command that handles the page's back button.
        /// </summary>
        public System.Windows.Input.ICommand HardwareBackCommand => hardwareBackCommand ?? (hardwareBackCommand = new CommandEx(NavigateBackAsync, null, "HardwareBackCommand"));
        private System.Windows.Input.ICommand hardwareBackCommand;

        protected virtual async Task NavigateBackAsync(object arg)
        {
            // A second back press while a pop is still awaited is ignored, and finally clears the
            // flag even if the pop throws.
            if (isBusy)
                return;

            try
            {
                isBusy = true;
                await NavigationService.PopPopupAsync();
            }
            finally
            {
                isBusy = false;
            }
        }

        #endregion Commands

        bool isBusy;
    }
}
