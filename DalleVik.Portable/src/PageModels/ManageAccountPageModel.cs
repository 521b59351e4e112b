/*
 * Offers a command that starts account deletion by opening the reauthentication page as a normal
 * navigation. It passes the page title and the delete-confirmation popup model as the page to show
 * next, and passes a failed navigation's exception to the base class error handler.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class ManageAccountPageModel : PageModelBase
    {
        private INavigationService navigationService;

        private CommandEx deleteAccountCommand;

        public CommandEx DeleteAccountCommand => deleteAccountCommand ?? (deleteAccountCommand = new CommandEx(async () => await DeleteAccountNavigationAsync()));

        public ManageAccountPageModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        public async Task DeleteAccountNavigationAsync()
        {
            // NavigationType carries the popup page model type as a value; it is not navigated to
            // directly here.
            INavigationResult navResult = await navigationService.NavigateTo<ReauthPageModel>(new NavigationParameters
            {
                { "PageTitle", StringResources.DeleteAccountConfirmTitle },
                { "NavigationType", typeof(DeleteAccountConfirmPopupPageModel) },
                { "IsNavigationModal", true },
                { "IsNavigationRequired", false }
            });

            // Only failure needs handling; a successful navigation leaves nothing more to do.
            if (!navResult.Success)
            {
                await HandleNavigationError(null, null, navResult.Exception);
            }
        }
    }
}
