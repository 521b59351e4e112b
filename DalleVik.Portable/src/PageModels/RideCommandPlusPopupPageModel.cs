/*
 * Drives the RideCommand+ activation prompt: its texts adapt to the app SKU, "later" just closes
 * the popup, and "continue" closes it and opens the reauthentication page aimed at the rider
 * information page. Navigation flags arrive as parameters, and the selected vehicle's model id is
 * read from the garage service when continue is pressed. A failed navigation shows a generic
 * alert.
 */
using System.Threading.Tasks;

using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

using Acr.UserDialogs;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// RideCommand+ Popup PageModel
    /// </summary>
    public class RideCommandPlusPopupPageModel : RGPopupPageModelBase
    {
        private readonly IUserDialogs userDialogs;
        private readonly IGarageService garageService;
        /// <summary>
        /// Read from the IsNavigationModal parameter and passed on unchanged to the next page.
        /// </summary>
        private bool isNavigationModal = false;
        private bool isNavigationRequired;
        /// <summary>
        /// Sent as VehicleModelId; it stays empty unless a Vehicle is selected when continue runs.
        /// </summary>
        private string vehicleModelId = string.Empty;
        private CommandEx rideCommandPlusContinue;
        private CommandEx rideCommandPlusLater;

        public CommandEx RideCommandPlusContinue => rideCommandPlusContinue ?? (rideCommandPlusContinue = new CommandEx(OnRideCommandPlusContinueAsync, null, "RideCommandPlusContinue"));
        public CommandEx RideCommandPlusLater => rideCommandPlusLater ?? (rideCommandPlusLater = new CommandEx(NavigateBackAsync, null, "RideCommandPlusLater"));

        /// <summary>
        /// Any SKU other than IND uses the lowercase vehicle word, while IND uses lowercased Bike.
        /// </summary>
        public string VehicleType => AppConfig.AppSku != AppSku.IND ? StringResources.VehicleLowercase : StringResources.Bike.ToLower();

        public string ActivateRideCommandPlusInfo1 => string.Format(StringResources.ActivateRideCommandPlusInfo1, VehicleType);

        /// <summary>
        /// The comparison is true on the IND branch of VehicleType, so IND gets its own Info2
        /// format; both formats receive VehicleType for two placeholders.
        /// </summary>
        public string ActivateRideCommandPlusInfo2 => VehicleType.Equals(StringResources.Bike.ToLower()) ? string.Format(StringResources.ActivateRideCommandPlusINDInfo2, VehicleType, VehicleType) :
                                                                                                           string.Format(StringResources.ActivateRideCommandPlusInfo2, VehicleType, VehicleType);
        public RideCommandPlusPopupPageModel(IUserDialogs userDialogs, INavigationService navigationService, IGarageService garageService) : base(navigationService)
        {
            this.userDialogs = userDialogs ?? throw new System.ArgumentNullException(nameof(userDialogs));
            this.garageService = garageService;
        }

        public override Task OnNavigatingTo(object parameter)
        {
            if (parameter is INavigationParameters navParams)
            {
                // Update navigation state
                navParams.TryGetValue("IsNavigationModal", out isNavigationModal);
                navParams.TryGetValue("IsNavigationRequired", out isNavigationRequired);
            }

            return base.OnNavigatingTo(parameter);
        }

        private async Task OnRideCommandPlusContinueAsync()
        {
            // Pops the popup first, through the base, before the next page is opened.
            await NavigateBackAsync(null);
            Vehicle vehicle = garageService.SelectedGarageMember as Vehicle;
            // A selected garage member that is not a Vehicle leaves vehicleModelId as it was.
            if (vehicle != null)
            {
                vehicleModelId = vehicle.ModelId;
            }

            //Go to the Rider Info Page first
            var navResult = await NavigationService.NavigateTo<ReauthPageModel>(new NavigationParameters
            {
                {"PageTitle", StringResources.RCPInformationPageTitle },
                {"NavigationType", typeof(RCPRiderInformationPageModel) },
                { "IsNavigationModal", isNavigationModal },
                { "IsNavigationRequired", true },
                { "VehicleModelId", vehicleModelId }
            });

            // The popup is already closed by this point, so a failure here only shows an alert.
            await HandleFailedNavigation(navResult);
        }

        private async Task HandleFailedNavigation(INavigationResult navigationResult)
        {
            // Alerts only on an explicit false; a null result or a success returns silently.
            if (navigationResult?.Success != false)
                return;

            var title = StringResources.GenericErrorTitle;
            var message = StringResources.GenericNavigationError;
            await userDialogs.AlertAsync(message, title, StringResources.OkString);
        }
    }
}
