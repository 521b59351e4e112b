/*
 * Backs a page where the user claims ownership of the currently selected garage vehicle. On
 * navigation it copies the selected vehicle's year/make/model text, name and model id into
 * bindable properties, and reads an optional modal flag. While the page is visible it tracks
 * network connectivity by subscribing on appear and unsubscribing on disappear. The claim command
 * opens the RideCommandPlusPopupPageModel popup and passes along the model id. Display strings are
 * built by formatting string resources with a noun chosen by the app SKU.
 */
using System;
using System.Threading.Tasks;
using DalleVik.Portable.Services;
using DalleVik.Portable.Models;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.PageModels;

public class RideCommandPlusActivationClaimOwnerPageModel : PageModelBase
{
    private readonly INetworkConnectivityService networkConnectivityService;
    private readonly INavigationService navigationService;
    private readonly IGarageService garageService;
    private readonly IFeatureService featureService;

    /// <summary>
    /// Both commands are created on first read of their public property and then cached, so every
    /// binding gets the same instance.
    /// </summary>
    private CommandEx claimOwnerCommand;
    private CommandEx backCommand;

    private string vehicleYearMakeModelCombined;
    private string vehicleName;
    private string vehicleModelId;
    private bool isModal;

    public string VehicleYearMakeModelCombined
    {
        get => vehicleYearMakeModelCombined;
        set
        {
            // Ordinal comparison makes an identical value, including null replacing null, return
            // early without raising PropertyChanged.
            if (string.Equals(vehicleYearMakeModelCombined, value, StringComparison.Ordinal))
                return;

            vehicleYearMakeModelCombined = value;

            RaisePropertyChanged();
        }
    }

    public string VehicleName
    {
        get => vehicleName;
        set
        {
            if (string.Equals(vehicleName, value, StringComparison.Ordinal))
                return;

            vehicleName = value;

            RaisePropertyChanged();
        }
    }

    public string VehicleModelId
    {
        get => vehicleModelId;
        set
        {
            if (string.Equals(vehicleModelId, value, StringComparison.Ordinal))
                return;

            vehicleModelId = value;

            RaisePropertyChanged();
        }
    }

    public string VehicleType
    {
        get
        {
            // Every SKU except IND gets the lowercased vehicle word, and IND gets the lowercased
            // bike word. The result depends only on AppConfig.AppSku.
            if (AppConfig.AppSku != AppSku.IND) return StringResources.Vehicle.ToLower();

            return StringResources.Bike.ToLower();
        }
    }

    /// <summary>
    /// The formatted properties are recomputed on each read and never raise PropertyChanged.
    /// Bindings pick them up once, which is enough because VehicleType depends only on the SKU.
    /// </summary>
    public string ClaimVehicleOwnership => string.Format(StringResources.ClaimVehicleOwnership, VehicleType);

    public string RCPVehicleOwnerFeatureAvailableText => string.Format(StringResources.RCPVehicleOwnerFeatureAvailableText, VehicleType);

    public string RCPlusHeader => string.Format(StringResources.RCPlusHeader, VehicleType);

    public string RCPlusLocationAlert => string.Format(StringResources.RCPlusLocationAlert, VehicleType);

    public string RCPlusMaintenanceReminders => string.Format(StringResources.RCPlusMaintenanceReminders, VehicleType);

    public string RCPlusVehicleLocator => string.Format(StringResources.RCPlusVehicleLocator, VehicleType);

    /// <summary>
    /// The two title properties pass the same noun through ToTitleCase, for use in headings rather
    /// than in running text.
    /// </summary>
    public string RCPlusVehicleHealthTitle => string.Format(StringResources.RCPlusVehicleHealthTitle, VehicleType.ToTitleCase());

    public string RCPlusVehicleLocatorTitle => string.Format(StringResources.RCPlusVehicleLocatorTitle, VehicleType.ToTitleCase());

    public bool IsModal
    {
        get => isModal;
        set
        {
            if (isModal == value)
                return;

            isModal = value;

            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Both feature flags are read from the feature service on every get, with no caching and no
    /// change notification.
    /// </summary>
    public bool IsCheckinContactsEnabled
    {
        get => featureService.IsCheckInContactsEnabled();
    }

    public bool IsLocationAlertsEnabled
    {
        get => featureService.IsLocationAlertsEnabled();
    }

    public bool IsFeatureAvailable
    {
        get
        {
            // Only the ORV SKU reports the feature as available. Every other SKU gets false.
            if (AppConfig.AppSku == AppSku.ORV) return true;
            return false;
        }
    }

    public CommandEx BackCommand => backCommand ?? (backCommand = new CommandEx(OnBackAsync));

    public CommandEx ClaimOwnerCommand => claimOwnerCommand ?? (claimOwnerCommand = new CommandEx(OnClaimOwnerCommandAsync));

    /// <summary>
    /// This starts as true so the page does not show an offline state before OnAppearing performs
    /// the first real check.
    /// </summary>
    private bool hasConnectivity = true;

    public bool HasConnectivity
    {
        get => hasConnectivity;
        set
        {
            if (hasConnectivity == value)
                return;

            hasConnectivity = value;

            RaisePropertyChanged();
        }
    }

    public RideCommandPlusActivationClaimOwnerPageModel(INetworkConnectivityService networkConnectivityService,
                                                        INavigationService navigationService,
                                                        IGarageService garageService,
                                                        IFeatureService featureService)
    {
        this.networkConnectivityService = networkConnectivityService;
        this.navigationService = navigationService;
        this.garageService = garageService;
        this.featureService = featureService;
    }

    public override Task OnNavigatingTo(object parameter)
    {
        // The vehicle fields change only when the selected garage member is a Vehicle. Otherwise
        // they keep their previous values, which are null on a first visit.
        if (garageService.SelectedGarageMember is Vehicle vehicle)
        {
            VehicleYearMakeModelCombined = vehicle.YearMakeModelCombined;
            VehicleName = vehicle.Name;
            VehicleModelId = vehicle.ModelId;
        }

        // IsModal is set only when the parameter is an INavigationParameters holding an
        // "IsPresentedModally" bool. Otherwise it stays false, or keeps its earlier value.
        if (parameter is INavigationParameters navParams
            && navParams.TryGetValue("IsPresentedModally", out bool isModal))
        {
            IsModal = isModal;
        }

        return Task.CompletedTask;
    }

    public override Task OnAppearing()
    {
        // The current state is read before subscribing, so the flag is correct even if no change
        // event ever fires. OnDisappearing removes the handler, so repeated appearances do not
        // stack up duplicate subscriptions.
        HasConnectivity = networkConnectivityService.CanMakeNetworkCall();
        networkConnectivityService.InternetAccessChanged += InternetAccessChangedHandler;

        return base.OnAppearing();
    }

    public override Task OnDisappearing()
    {
        networkConnectivityService.InternetAccessChanged -= InternetAccessChangedHandler;

        return base.OnDisappearing();
    }

    private void InternetAccessChangedHandler(object sender, InternetAccess e)
    {
        HasConnectivity = e.CanMakeNetworkCall();
    }

    private async Task OnClaimOwnerCommandAsync()
    {
        // The popup is told to be modal and required, and it receives the model id under the key
        // "VehicleModelId", which comes from nameof.
        var navParams = new NavigationParameters
       {
           { "IsNavigationModal", true },
           { "IsNavigationRequired", true },
           { nameof(VehicleModelId), VehicleModelId },
       };

        await navigationService.NavigateToPopup<RideCommandPlusPopupPageModel>(navParams);

    }

    private async Task OnBackAsync()
    {
        // Back does nothing unless the page was presented modally, because only then is there a
        // modal to pop.
        if (IsModal)
            await navigationService.PopModal();
    }
}
