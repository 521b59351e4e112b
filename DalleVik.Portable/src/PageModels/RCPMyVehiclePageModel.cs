/*
 * Backs a step in the pairing flow. It shows network availability to the view and, on Continue,
 * takes the model id of the selected garage vehicle. It then opens a reauthentication page that is
 * told to open the rider information page modally next. Connectivity tracking starts in
 * OnAppearing and stops in OnDisappearing, so the two calls must stay paired.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Remote Control Pairing My Vehicle Page Model.
    /// </summary>
    public class RCPMyVehiclePageModel : PageModelBase
    {
        private readonly INetworkConnectivityService networkConnectivityService;
        private readonly IUserDialogs userDialogs;
        private readonly INavigationService navigationService;
        private readonly IGarageService garageService;
        /// <summary>
        /// Starts true so the view shows a connected state until OnAppearing reads the real value.
        /// </summary>
        private bool hasConnectivity = true;
        private CommandEx continueCommand;
        /// <summary>
        /// Starts empty. It keeps its last value whenever the selected garage member is not a
        /// Vehicle, and that value is still forwarded.
        /// </summary>
        private string _vehicleModelId = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="RCPMyVehiclePageModel"/> class.
        /// </summary>
        /// <param name="networkConnectivityService">The network connectivity service.</param>
        /// <param name="userDialogs">User dialog service.</param>
        /// <param name="garageService">Garage service.</param>
        /// <param name="navigationService">Navigation service.</param>
        public RCPMyVehiclePageModel(
            INetworkConnectivityService networkConnectivityService,
            IUserDialogs userDialogs,
            IGarageService garageService,
            INavigationService navigationService)
        {
            this.networkConnectivityService = networkConnectivityService;
            this.userDialogs = userDialogs;
            this.navigationService = navigationService;
            this.garageService = garageService;
        }

        /// <summary>
        /// Continue command.
        /// </summary>
        public CommandEx ContinueCommand => continueCommand ?? (continueCommand = new CommandEx(OnContinueCommandAsync));

        public bool HasConnectivity
        {
            get => hasConnectivity;
            set
            {
                // Notifies only when the value actually flips, so repeated connectivity events
                // with the same state cause no rebinding.
                if (hasConnectivity != value)
                {
                    hasConnectivity = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string VehicleModelId
        {
            get => _vehicleModelId;
            set
            {
                if (string.Equals(_vehicleModelId, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _vehicleModelId = value;
                RaisePropertyChanged();
            }
        }

        /// <inheritdoc/>
        public override Task OnAppearing()
        {
            // Reads the current state before subscribing, so the view is correct even if no change
            // event ever fires. OnDisappearing removes this handler, so an appearance without a
            // matching disappearance would add it twice.
            HasConnectivity = networkConnectivityService.CanMakeNetworkCall();
            networkConnectivityService.InternetAccessChanged += InternetAccessChangedHandler;
            return base.OnAppearing();
        }

        /// <inheritdoc/>
        public override Task OnDisappearing()
        {
            networkConnectivityService.InternetAccessChanged -= InternetAccessChangedHandler;
            return base.OnDisappearing();
        }

        private void InternetAccessChangedHandler(object sender, InternetAccess e)
        {
            HasConnectivity = e.CanMakeNetworkCall();
        }

        private async Task OnContinueCommandAsync()
        {
            try
            {
                App.Localytics.TagEvent(AnalyticsEventTags.RideCommandPlus.VerifyOwnershipContinueTapped);

                // The loading indicator stays up across the awaited navigation. The finally block
                // removes it even when navigation throws, and the exception still propagates.
                userDialogs.ShowLoading(StringResources.LoadingWithDots);

                // Only a Vehicle carries a model id; for any other selected member the previous
                // VehicleModelId is reused.
                if (garageService.SelectedGarageMember is Vehicle vehicle)
                {
                    VehicleModelId = vehicle.ModelId;
                }

                // NavigationType and the modal flags let the reauthentication page open the rider
                // information page as a required modal once it succeeds, with the vehicle model id
                // passed along.
                var navigationResult = await navigationService.NavigateTo<ReauthPageModel>(new NavigationParameters
                {
                    { "PageTitle", StringResources.RCPInformationPageTitle },
                    { "NavigationType", typeof(RCPRiderInformationPageModel) },
                    { "IsNavigationModal", true },
                    { "IsNavigationRequired", true },
                    { "VehicleModelId", VehicleModelId },
                });

                // A failed navigation result only produces a generic alert; nothing is retried.
                if (!navigationResult.Success)
                {
                    userDialogs.Alert(StringResources.GenericNavigationError, StringResources.GenericErrorTitle, StringResources.OkString);
                }
            }
            finally
            {
                userDialogs.HideLoading();
            }
        }
    }
}
