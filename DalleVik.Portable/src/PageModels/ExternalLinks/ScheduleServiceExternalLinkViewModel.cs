/*
 * Link item that opens the service scheduling site and tailors the address to the signed-in user's
 * garage. It overrides the tap so that the appointment path is chosen at tap time from the current
 * vehicle count. The base address itself is built once from the configured URL and cached.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.ExternalLinks
{
    public class ScheduleServiceExternalLinkViewModel : BaseExternalLinkViewModel
    {
        private string displayText;
        public override string DisplayText => displayText ??
                                              (displayText = StringResources.SideDrawerPageListItemScheduleService
                                                  .ToTitleCase());

        private Uri uri;
        protected override Uri Uri => uri ?? (uri = new Uri(AppConfig.RideReadyUrl));

        protected IGarageService GarageService { get; }

        protected IAuthenticationService AuthenticationService { get; }

        /// <inheritdoc />
        public ScheduleServiceExternalLinkViewModel(
            IGarageService garageService,
            IAuthenticationService authenticationService,
            INavigationService navigationService) : base(navigationService)
        {
            GarageService = garageService ?? throw new ArgumentNullException(nameof(garageService));
            AuthenticationService =
                authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
        }

        protected override async Task OnTappedAsync(object arg)
        {
            // Uri is used here without a null check, so the configured address must be present and
            // valid.
            var uriString = Uri.ToString();

            // Signed-out users get the base address unchanged.
            if (AuthenticationService.IsUserAuthenticated)
            {
                // Only garage members of type Vehicle are counted.
                var vehicles = GarageService.GarageMembers.OfType<Vehicle>().ToList();
                var vehicleCount = vehicles.Count;

                // Zero or several vehicles open the generic create page at
                // base/appointment/create/. Exactly one vehicle with Guid G gives
                // base/appointment/create?vehicleid=G&skipVehicleSelection=true.
                if (vehicleCount == 0)
                    uriString += "/appointment/create/";
                else if (vehicleCount == 1)
                {
                    var vehicle = vehicles[0];
                    uriString = $"{uriString}/appointment/create?vehicleid={vehicle.Guid}&skipVehicleSelection=true";
                }
                else if (vehicleCount > 1)
                    uriString += "/appointment/create/";
            }

            // Navigates with the built string rather than with a Uri object.
            await NavigationService.NavigateToExternalUri(uriString);
        }
    }
}
