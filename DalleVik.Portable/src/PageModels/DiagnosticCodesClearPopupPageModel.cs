/*
 * Confirmation popup for clearing diagnostic codes. Cancel closes it with false and Confirm closes
 * it with true, and DiagnosticCodesListPageModel.OnNavigatingBackTo reads that value to decide
 * whether to clear.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class DiagnosticCodesClearPopupPageModel : RGPopupPageModelBase
    {
        public DiagnosticCodesClearPopupPageModel(INavigationService navService) : base(navService)
        {
        }

        public CommandEx CancelCommand => new CommandEx(HandleCancelAsync);
        public CommandEx ConfirmCommand => new CommandEx(HandleConfirmAsync);

        async Task HandleCancelAsync()
		{
            await NavigationService.PopPopupAsync(false);
        }

        async Task HandleConfirmAsync()
        {
            await NavigationService.PopPopupAsync(true);
        }
    }
}
