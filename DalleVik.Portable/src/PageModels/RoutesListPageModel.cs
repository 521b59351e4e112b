/*
 * Shows the list of planned rides, filling the hooks of the generic item list base for this tab.
 * It sets the analytics tag and a floating action button, shown when ride planning is enabled,
 * that starts planning and opens the trails layer. It also picks empty-state text per app SKU,
 * selects tapped items on the map, refreshes by syncing, deletes items, and loads items from the
 * planned ride service. The constructor forwards every service except ride planning to the base.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Models.V2;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.V2;
using IPlannedRideService = DalleVik.Portable.Services.V2.IPlannedRideService;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.PageModels
{
    public class RoutesListPageModel : ItemListPageModelBase<PlannedRide>
    {
        private readonly IRidePlanningService ridePlanningService;
        /// <summary>
        /// These two portal host strings are placed inside the empty-state text for the IND and SLG
        /// SKUs.
        /// </summary>
        private readonly string portalUrlInd = "routes-portal-one.example";
        private readonly string portalUrlSlg = "routes-portal-two.example";

        public RoutesListPageModel(IAuthenticationService authenticationStateMachine, IConfigurationService configService,
            IFeatureService featureService, IPlannedRideService plannedRideService, IRideService rideService, IWaypointService waypointService,
            ISynchronizer synchronizer2, IVehicleDisplayService vehicleDisplayService, Acr.UserDialogs.IUserDialogs dialogService,
            IThreadInvocationHelper mainThread,
            INetworkConnectivityService networkConnectivityService, Common.Events.IEventHub eventHub, IMultiSelectService multiSelectService,
            INavigationService navigationService, IRidePlanningService ridePlanningService, Controllers.IMainMapController mapController)
            : base(authenticationStateMachine, configService, featureService, plannedRideService, rideService, waypointService, synchronizer2, vehicleDisplayService,
                dialogService,
                mainThread, networkConnectivityService, eventHub, multiSelectService, navigationService, mapController)
        {
            this.ridePlanningService = ridePlanningService;
        }

        protected override string GetAnalyticsTag()
        {
            // The enum member's name is used as the tag string.
            return RidesTabs.PlannedRides.ToString();
        }

        protected override bool GetFloatingActionButtonVisibility()
        {
            return FeatureService.IsRidePlanningEnabled();
        }

        protected override string GetFloatingActionButtonText()
        {
            return StringResources.PlanText;
        }

        protected override async Task HandleFloatingActionButtonTapped()
        {
            // Planning mode is started with a null argument before the event is tagged and before
            // the trails layer opens with PlanRide arguments.
            await ridePlanningService.StartRidePlanningMode(null);
            App.Localytics.TagEvent(AnalyticsEventTags.RoutesListPage.PlanRide);
            await navigationService.NavigateToModal<TrailsLayerPageModel>(new SportVehiclePageModelArguments(RidePlanningType.PlanRide), true);
        }

        protected override string GetFloatingActionButtonIcon()
        {
            return "IconPlannedRideWhite.png";
        }

        protected override string GetPlaceholderIcon()
        {
            return "IconRouteEmptyState.png";
        }

        protected override string GetPlaceholderText()
        {
            if (AppConfig.AppSku == AppSku.IND)
            {
                // For IND this reads Line1, a space, the first portal host, a space, then Line2;
                // SLG does the same with the second host.
                return StringResources.EmptyPageRoutesDescriptionLine1 + " " + portalUrlInd + " " + StringResources.EmptyPageRoutesDescriptionLine2;
            }
            else if (AppConfig.AppSku == AppSku.SLG)
            {
                return StringResources.EmptyPageRoutesDescriptionLine1 + " " + portalUrlSlg + " " + StringResources.EmptyPageRoutesDescriptionLine2;
            }
            else if (AppConfig.AppSku == AppSku.ORV)
            {
                // ORV uses a single description with no portal host; any other SKU falls through
                // to an empty string.
                return StringResources.EmptyPageRoutesDescription;
            }

            return string.Empty;
        }

        protected override void HandleItemTapped(ModelBase item)
        {
            // The tapped item is handed to the main map controller held by the base class.
            mapController.SelectOnMap(item);
        }

        protected override async Task HandleRefresh()
        {
            if (FeatureService.DoesPullToRefreshForcesFullResync())
            {
                // Type.ToString gives the namespace-qualified name, and that name keys the stored
                // last-synchronized date being reset.
                var typeName = typeof(PlannedRide).ToString();
                // The reset happens before both sync calls, so the forced full resync applies to
                // this refresh.
                await configService.ResetLastSynchronizedIndividualDates(new List<string> { typeName });
            }

            // New content is pushed to the vehicle display before planned rides are synchronized.
            await vehicleDisplayService.SyncAllNewContentToPhone();
            await synchronizer.Synchronize<PlannedRide>(Synchronizer2.SyncType.CVC);
        }

        protected override async Task DeleteItem(PlannedRide item)
        {
            if (item == null)
            {
                // A null item is ignored, with no analytics event and no delete call.
                return;
            }

            App.Localytics.TagEvent(AnalyticsEventTags.RoutesListPage.DeleteRoute);
            await plannedRideService.Delete(item);
        }

        protected override async Task<IEnumerable<PlannedRide>> GetItemsFromSource()
        {
            // Items come straight from the planned ride service, with no filtering or sorting
            // here.
            return await plannedRideService.Get();
        }
    }
}
