/*
 * Backs the selected vehicle's extended warranty page, whose one action, ShowLearnMore, hands
 * AppConfig.ExtendedWarrantyUrl to NavigateToExternalUri.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class VehicleExtendedWarrantyPageModel : SelectedVehiclePageModel
    {
        public VehicleExtendedWarrantyPageModel(
            IThreadInvocationHelper uIThreadInvocation,
            IAuthenticationService authenticationService,
            IGarageService garageService,
            IEventHub eventHub)
            : base(uIThreadInvocation, authenticationService, garageService, eventHub)
        {
        }

        public CommandEx ShowLearnMore
        {
            get
            {
                // Each read builds a new command, which returns the task from
                // NavigateToExternalUri.
                return new CommandEx(() =>
                {
                    return this.NavigateToExternalUri(AppConfig.ExtendedWarrantyUrl);
                });
            }
        }
    }
}
