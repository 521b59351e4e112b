/*
 * Backs the RideCommand+ activation page for the selected garage vehicle. On navigation it copies
 * the vehicle's year/make/model text and name, loads CMS HTML content by the vehicle's CMS id, and
 * then reads an optional modal flag. While the page is visible it tracks connectivity by
 * subscribing to the connectivity service on appear and unsubscribing on disappear. The activate
 * command opens the RideCommandPlusPopupPageModel popup as a modal, required step.
 */
using System;
using System.Threading.Tasks;
using Splat;
using Acr.UserDialogs;
using DalleVik.Portable.PageModels.Cms;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Services;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels;

public class RideCommandPlusActivationPageModel : PageModelBase
{
    private readonly INetworkConnectivityService networkConnectivityService;
    private readonly INavigationService navigationService;
    private readonly IGarageService garageService;
    private readonly IFeatureService featureService;

    /// <summary>
    /// Both commands are created on first access of BackCommand or ActivateCommand and then reused.
    /// </summary>
    private CommandEx activateCommand = null;
    private CommandEx backCommand = null;

    private string vehicleYearMakeModelCombined;
    
    public string VehicleYearMakeModelCombined
    {
        get => vehicleYearMakeModelCombined;
        set
        {
            if (string.Equals(vehicleYearMakeModelCombined, value, StringComparison.Ordinal))
                return;

            vehicleYearMakeModelCombined = value;

            RaisePropertyChanged();
        }
    }

    private string vehicleName;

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

    private bool isModal;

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

    public CommandEx BackCommand => backCommand ?? (backCommand = new CommandEx(OnBackAsync));

    public CommandEx ActivateCommand => activateCommand ?? (activateCommand = new CommandEx(OnActivateCommandAsync));

    private IHtmlCmsContentViewModel htmlContent;

    public IHtmlCmsContentViewModel HtmlContent
    {
        get => htmlContent;
        set
        {
            // object.Equals is used, so assigning the same view-model instance again, or null over
            // null, raises no notification.
            if (Equals(htmlContent, value))
                return;

            htmlContent = value;

            RaisePropertyChanged();
        }
    }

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

    /// <summary>
    /// The content view model is injected as IRideCommandPlusActivationSuccessCmsContentViewModel,
    /// the same interface the success page takes. It is stored through the HtmlContent setter.
    /// </summary>
    public RideCommandPlusActivationPageModel(INetworkConnectivityService networkConnectivityService,
                                              INavigationService navigationService,
                                              IGarageService garageService,
                                              IFeatureService featureService,
                                              IRideCommandPlusActivationSuccessCmsContentViewModel htmlContent)
    {
        this.networkConnectivityService = networkConnectivityService;
        this.navigationService = navigationService;
        this.garageService = garageService;
        this.featureService = featureService;

        this.HtmlContent = htmlContent;
    }

    public override async Task OnNavigatingTo(object parameter)
    {       
        if (garageService.SelectedGarageMember is Vehicle vehicle)
        {
            VehicleYearMakeModelCombined = vehicle.YearMakeModelCombined;
            VehicleName = vehicle.Name;

            // The CMS load is awaited before the modal flag is read. If it throws, the exception
            // propagates out of OnNavigatingTo and IsModal is not set on this navigation.
            await this.HtmlContent.LoadByCmsIdAsync(vehicle.CmsIdToDisplay);
        }

        // IsModal changes only when the parameter carries an "IsPresentedModally" bool. Otherwise
        // it keeps its prior value.
        if (parameter is INavigationParameters navParams
            && navParams.TryGetValue("IsPresentedModally", out bool isModal))
        {
            IsModal = isModal;
        }
    }

    public override Task OnAppearing()
    {
        // The current state is taken first so HasConnectivity is right before any event arrives.
        // The paired removal in OnDisappearing keeps handlers from piling up across appearances.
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

    private async Task OnActivateCommandAsync()
    {
        // Unlike the claim-owner page, this passes no vehicle model id to the popup, only the
        // modal and required flags.
        var navParams = new NavigationParameters
        {
            { "IsNavigationModal", true },
            { "IsNavigationRequired", true },
        };

        await navigationService.NavigateToPopup<RideCommandPlusPopupPageModel>(navParams);
    }
    
    private async Task OnBackAsync()
    {
        // Back only pops when the page was presented modally. Otherwise the command is a no-op.
        if (IsModal)
            await navigationService.PopModal();
    }
}
