/*
 * Backs a popup telling the user that no passcode is set; its OK command only closes the popup.
 * OnNavigatingTo keeps the parameter as an IGarageable and then defers to the base class.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DalleVik.Portable.PageModels
{
    public class NoPasscodeSetPopupPageModel : PageModelBase
    {
        private readonly INavigationService navigationService;
        private IGarageable garageMember;

        public NoPasscodeSetPopupPageModel(INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        public ICommand OkCommand
            => new CommandEx(
                async () =>
                {
                    await navigationService.PopPopupAsync();
                });

        public override Task OnNavigatingTo(object parameter)
        {
            // The as cast yields null for any parameter that is not an IGarageable, including
            // null, and does not throw.
            garageMember = parameter as IGarageable;
            return base.OnNavigatingTo(parameter);
        }
    }
}
