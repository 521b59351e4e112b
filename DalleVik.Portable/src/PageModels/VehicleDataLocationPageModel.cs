/*
 * Page model for a vehicle data location screen that tracks network connectivity and routes the
 * user toward requesting access or claiming ownership. Navigation parameters record whether the
 * page was shown modally, and that decides whether the back command does anything. Connectivity is
 * sampled when the page appears, then followed through the service's change event until the page
 * disappears. Both action commands tag an analytics event first, then choose their destination
 * from the rider-access feature flag.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Extensions;
using System;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    public class VehicleDataLocationPageModel : PageModelBase
    {
        readonly INetworkConnectivityService networkConnectivityService;
        readonly INavigationService navigationService;
        readonly IFeatureService featureService;
        CommandEx backCommand;
        CommandEx requestAccessCommand;
        CommandEx claimVehicleOwnershipCommand;
        /// <summary>
        /// Starts true, so the page assumes connectivity until OnAppearing samples the service.
        /// </summary>
        bool hasConnectivity = true;

        bool isModal;

        public bool IsModal
        {
            get { return isModal; }
            set
            {
                if (isModal == value) { return; }

                isModal = value;
                RaisePropertyChanged(nameof(IsModal));
            }
        }

        // The page shows its web view only while this holds content; nothing loads any for this page.
        public Cms.IHtmlCmsContentViewModel HtmlContent { get; }

        /// <summary>
        /// Commands are created on first read and cached in the fields above.
        /// </summary>
        public CommandEx BackCommand => backCommand ?? (backCommand = new CommandEx(OnBackAsync));

        public CommandEx RequestAccessCommand => requestAccessCommand ?? (requestAccessCommand = new CommandEx(OnRequestAccessAsync));

        public CommandEx ClaimVehicleOwnershipCommand => claimVehicleOwnershipCommand ?? (claimVehicleOwnershipCommand = new CommandEx(OnClaimOwnershipAsync));

        public bool HasConnectivity
        {
            get { return hasConnectivity; }
            set
            {
                if (hasConnectivity == value)
                {
                    return;
                }

                hasConnectivity = value;
                RaisePropertyChanged(nameof(HasConnectivity));
            }
        }

        public VehicleDataLocationPageModel(INetworkConnectivityService networkConnectivityService, INavigationService navigationService, IFeatureService featureService)
        {
            this.networkConnectivityService = networkConnectivityService;
            this.navigationService = navigationService;
            this.featureService = featureService;
        }

        public override Task OnNavigatingTo(object parameter)
        {
            // Only an INavigationParameters holding a bool under "IsPresentedModally" changes
            // IsModal; any other parameter leaves it as it was, which is false on a fresh
            // instance.
            if (parameter is INavigationParameters parameters &&
                parameters.TryGetValue("IsPresentedModally", out bool isPresentedModally))
            {
                IsModal = isPresentedModally;
            }

            return base.OnNavigatingTo(parameter);
        }


        public override Task OnAppearing()
        {
            HasConnectivity = networkConnectivityService.CanMakeNetworkCall();
            // Subscribed here and removed in OnDisappearing; the two must stay paired, or each
            // appearance adds another handler.
            networkConnectivityService.InternetAccessChanged += InternetAccessChangedHandler;

            return base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            networkConnectivityService.InternetAccessChanged -= InternetAccessChangedHandler;
            return base.OnDisappearing();
        }

        void InternetAccessChangedHandler(object sender, InternetAccess e)
        {
            HasConnectivity = e.CanMakeNetworkCall();
        }

        async Task OnBackAsync()
        {
            // When the page was pushed rather than presented modally, the back command does
            // nothing.
            if (IsModal)
            {
                await navigationService.PopModal();
            }
        }

        async Task OnRequestAccessAsync()
        {
            App.Localytics.TagEvent(AnalyticsEventTags.RideCommandPlus.RequestAccessTapped);

            // With rider access on, the claim-owner page is presented modally and told so through
            // the same "IsPresentedModally" key this page reads; otherwise the activation page is
            // pushed.
            if (featureService.IsRiderAccessEnabled())
            {
                var parameters = new NavigationParameters();
                parameters.Add("IsPresentedModally", true);
                await navigationService.NavigateToModal<RideCommandPlusActivationClaimOwnerPageModel>(parameters, true);
            }
            else
            {
                await navigationService.NavigateTo<RideCommandPlusActivationPageModel>();
            }
        }

        async Task OnClaimOwnershipAsync()
        {
            App.Localytics.TagEvent(AnalyticsEventTags.RideCommandPlus.OwnThisVehicleTapped);
            
            // Uses the same flag as request access, but both destinations here are pushed rather
            // than presented modally.
            if (featureService.IsRiderAccessEnabled())
            {
                await navigationService.NavigateTo<RCPMyVehiclePageModel>();
            }
            else
            {
                await navigationService.NavigateTo<RideCommandPlusActivationPageModel>();
            }
        }

    }
}
