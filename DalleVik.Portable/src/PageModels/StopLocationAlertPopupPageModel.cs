/*
 * Confirms stopping location alerts for a garage member passed in as the navigation parameter,
 * using the popup plugin's navigation directly instead of the app's navigation service. Cancel
 * just pops the popup, while confirm calls ToggleLocationAlerts on the alert state service and
 * then pops.
 */
using Rg.Plugins.Popup.Contracts;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;

namespace DalleVik.Portable.PageModels
{
    public class StopLocationAlertPopupPageModel: PageModelBase, IEnableLogger
    {
        private readonly IPopupNavigation popupNavigation;
        private readonly IActiveAlertStateService activeAlertStateService;
        IGarageable garageMember;

        public StopLocationAlertPopupPageModel(IPopupNavigation popupNavigation, IActiveAlertStateService activeAlertStateService)
        {
            this.popupNavigation = popupNavigation;
            this.activeAlertStateService = activeAlertStateService;
        }

        public ICommand CancelCommand => new CommandEx(async () =>
        {
            await popupNavigation.PopAsync(true);
        });

        public ICommand StopLocationAlertCommand => new Xamarin.Forms.Command(async () =>
        {
            await StopLocationAlertAsync();
        });


        public override Task OnNavigatingTo(object parameter)
        {
            // A parameter that is not IGarageable leaves garageMember null, and that null is still
            // passed to the toggle.
            garageMember = parameter as IGarageable;

            return base.OnNavigatingTo(parameter);
        }


        private async Task StopLocationAlertAsync()
        {
            try
            {
                await activeAlertStateService.ToggleLocationAlerts(garageMember);
                // Popped only after the toggle completes; if it throws, a warning is logged and
                // the popup stays open.
                await popupNavigation.PopAsync(true);
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "Failed to stop location alerts.");
            }
        }
    }
}
