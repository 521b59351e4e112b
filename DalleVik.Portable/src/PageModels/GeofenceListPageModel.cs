/*
 * Lists geofence "areas" using the shared item-list base page model. It supplies the base's hooks:
 * loading through the geofence service, deletion, floating-button and empty-state text and icons,
 * selecting a tapped item on the map, and pull-to-refresh. Adding an area requires a signed-in
 * user and opens the geofence selection page modally. A refresh can first reset the stored sync
 * date for geofences, so the following synchronization pulls everything again.
 */
namespace DalleVik.Portable.PageModels
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Acr.UserDialogs;

    using DalleVik.Portable.Common.Events;
    using DalleVik.Portable.Controllers;
    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Models.Parameters;
    using DalleVik.Portable.Services;
    using DalleVik.Portable.Services.V2;
    using IPlannedRideService = DalleVik.Portable.Services.V2.IPlannedRideService;
    using DalleVik.Portable.Synchronizer2;

    public class GeofenceListPageModel : ItemListPageModelBase<Geofence>
    {
        private readonly IGeofenceService geofenceService;

        public GeofenceListPageModel(
            IAuthenticationService authenticationStateMachine, 
            IConfigurationService configService, 
            IFeatureService featureService, 
            IPlannedRideService plannedRideService,                 
            IGeofenceService geofenceService, 
            IRideService rideService, 
            IWaypointService waypointService,
            ISynchronizer synchronizer2, 
            IVehicleDisplayService vehicleDisplayService, 
            IUserDialogs dialogService, 
            IThreadInvocationHelper mainThread,
            INetworkConnectivityService networkConnectivityService, 
            IEventHub eventHub,
            IMultiSelectService multiSelectService, 
            INavigationService navigationService, 
            IMainMapController mapController)
                : base(authenticationStateMachine, configService, featureService, plannedRideService, rideService, waypointService, synchronizer2, vehicleDisplayService, dialogService, mainThread, networkConnectivityService, eventHub, multiSelectService, navigationService, mapController)
        {
            this.geofenceService = geofenceService;
        }

        /// <summary>
        /// EnsureLoggedIn gets the guest prompt text; when it returns false nothing is navigated or
        /// tagged. Navigation is started before the analytics tag and awaited after it.
        /// </summary>
        public CommandEx AddGeofenceCommand => new CommandEx(
            async () =>
            {
                if (await this.EnsureLoggedIn(StringResources.GuestLoginToAddAreas))
                {
                    var navigateTask = this.NavigateToModal<GeofenceSelectionPageModel>(new GeofenceSelectionArguments(true));
                    App.Localytics.TagEvent(AnalyticsEventTags.AreasListPage.TapAddArea);
                    await navigateTask;
                }
            });


        /// <summary>
        /// The delete event is tagged before the service call, so it is recorded even if deletion
        /// then throws.
        /// </summary>
        protected override async Task DeleteItem(Geofence item)
        {
            App.Localytics.TagEvent(AnalyticsEventTags.AreasListPage.DeleteArea);
            await this.geofenceService.DeleteGeofence(item);
        }

        /// <summary>
        /// Returns an empty tag, so this list supplies no analytics tag of its own to the base.
        /// </summary>
        protected override string GetAnalyticsTag()
        {
            return string.Empty;
        }

        protected override string GetFloatingActionButtonIcon()
        {
            return "IconCreateArea.png";
        }

        protected override string GetFloatingActionButtonText()
        {
            return StringResources.ItemListCreateButton;
        }

        protected override string GetPlaceholderIcon()
        {
            return "IconAreasEmptyState.png";
        }

        protected override string GetPlaceholderText()
        {
            return StringResources.AreasListPlaceholderText;
        }

        /// <summary>
        /// The floating button runs the same command as AddGeofenceCommand, so it goes through the
        /// same login check.
        /// </summary>
        protected override Task HandleFloatingActionButtonTapped()
        {
            return AddGeofenceCommand.ExecuteAsync();
        }

        protected override void HandleItemTapped(ModelBase item)
        {
            mapController.SelectOnMap(item);
        }

        /// <summary>
        /// When the feature flag is on, the last sync date for the full type name of Geofence is
        /// cleared before syncing. The CVC synchronization then runs in either case.
        /// </summary>
        protected override async Task HandleRefresh()
        {
            if (this.FeatureService.DoesPullToRefreshForcesFullResync())
            {
                var modelType = typeof(Geofence).ToString();
                await this.configService.ResetLastSynchronizedIndividualDates(new List<string>() { modelType });
            }
            
            await this.synchronizer.Synchronize<Geofence>(SyncType.CVC);          
        }

        /// <summary>
        /// Whatever the geofence service returns is passed to the base unchanged.
        /// </summary>
        protected override async Task<IEnumerable<Geofence>> GetItemsFromSource()
        {
            return await this.geofenceService.GetGeofences();
        }
    }
}
