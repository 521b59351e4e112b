using System.Threading.Tasks;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Modal that handles enabling and disabling the remote location services toggle.
    /// </summary>
    public class RemoteLocationServicesTogglePopupPageModel : RGPopupPageModelBase, IEnableLogger
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteLocationServicesTogglePopupPageModel"/> class.
        /// </summary>
        /// <param name="navigationService">Navigation service.</param>
        public RemoteLocationServicesTogglePopupPageModel(INavigationService navigationService)
            : base(navigationService)
        {
        }

        /// <summary>
        /// Gets a command to cancel the request to toggle the setting.
        /// </summary>
        public CommandEx CancelCommand => new CommandEx(HandleCancelAsync);

        /// <summary>
        /// Gets a command to confirm the setting toggle.
        /// </summary>
        public CommandEx ConfirmCommand => new CommandEx(HandleConfirmAsync);

        private async Task HandleCancelAsync()
        {
            // Closes the popup with false, the cancel outcome. The confirm handler passes true, so
            // the opener can tell the two choices apart.
            await NavigationService.PopPopupAsync(false);
        }

        private async Task HandleConfirmAsync()
        {
            // Closes the popup with true, the confirm outcome. Keep it opposite to the cancel
            // handler's false.
            await NavigationService.PopPopupAsync(true);
        }
    }
}
