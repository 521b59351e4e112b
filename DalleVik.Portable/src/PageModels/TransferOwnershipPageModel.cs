/*
 * Page model for a transfer-ownership screen whose only behavior is a back command that returns to
 * the previous page.
 */
using DalleVik.Portable.Services;
using DalleVik.Portable.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class TransferOwnershipPageModel : PageModelBase
    {
        readonly INavigationService navigationService;

        CommandEx backButtonCommand;

        /// <summary>
        /// The command is created on first read and reused afterward.
        /// </summary>
        public CommandEx BackButtonCommand => backButtonCommand ?? (backButtonCommand = new CommandEx(OnBackAsync));

        public TransferOwnershipPageModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        async Task OnBackAsync()
        {
            await navigationService.GoBack();
        }
    }
}
