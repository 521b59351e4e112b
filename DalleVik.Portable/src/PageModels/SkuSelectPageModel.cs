/*
 * Lets the user pick an app SKU and returns to the previous page. The ride-type update for the
 * chosen SKU runs on a background thread, and the page does not wait for it. That work first waits
 * for the ride-type service to be ready.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class SkuSelectPageModel : PageModelBase
    {
        private readonly IRideTypeService rideTypeService;
        private readonly IEventHub eventHub;
        private readonly IAuthenticationService authenticationService;
        private readonly INavigationService navigationService;
        private readonly IThreadInvocationHelper threadHelper;

        public SkuSelectPageModel(IRideTypeService rideTypeService, IEventHub eventHub, IAuthenticationService authenticationService, INavigationService navigationService, IThreadInvocationHelper threadHelper)
        {
            this.rideTypeService = rideTypeService;
            this.eventHub = eventHub;
            this.authenticationService = authenticationService;
            this.navigationService = navigationService;
            this.threadHelper = threadHelper;
        }

        /// <summary>
        /// A new CommandEx is created on every access; nothing is cached here, unlike lazily stored
        /// commands.
        /// </summary>
        public CommandEx SelectAppSkuCommand =>
            new CommandEx(async sku =>
            {
                // The command parameter must be an AppSku for this cast to succeed.
                var appSku = (AppSku)sku;

                // The work is fire-and-forget, so navigation back starts without waiting for the
                // ride type to change.
                this.threadHelper.InvokeOnBackgroundThread(async () =>
                {
                    // OnReady is awaited first so the update is never applied before the service
                    // has finished starting up.
                    await this.rideTypeService.OnReady;
                    await this.rideTypeService.UpdateCurrentRideType(appSku);
                }).Forget();

                await HandleDone();
            });

        private async Task HandleDone()
        {
            // Leaves the page through the base GoBack with false as its argument.
            await GoBack(false);
        }
    }
}
