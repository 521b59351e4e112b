/*
 * Supplies the waypoint-specific hooks of ItemListPageModelBase<Waypoint>. The list is read from
 * the local waypoint store, and pull-to-refresh runs the synchronizer for waypoints. A tap selects
 * the waypoint on the main map, and a delete goes to the waypoint service. The floating button
 * opens the set-location map drawers, but only for a signed-in user.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.V2;
using IPlannedRideService = DalleVik.Portable.Services.V2.IPlannedRideService;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Waypoints (saved places) tab list. Loading, refreshing and deleting go through the waypoint
    /// service; the floating button sets a new waypoint on the map.
    /// </summary>
    public class WaypointsListPageModel : ItemListPageModelBase<Waypoint>
    {
        public WaypointsListPageModel(IAuthenticationService authenticationStateMachine, IConfigurationService configService,
            IFeatureService featureService, IPlannedRideService plannedRideService, IRideService rideService, IWaypointService waypointService,
            ISynchronizer synchronizer2, IVehicleDisplayService vehicleDisplayService, IUserDialogs dialogService, IThreadInvocationHelper mainThread,
            INetworkConnectivityService networkConnectivityService, IEventHub eventHub, IMultiSelectService multiSelectService,
            INavigationService navigationService, IMainMapController mapController)
            : base(authenticationStateMachine, configService, featureService, plannedRideService, rideService, waypointService, synchronizer2, vehicleDisplayService, dialogService, mainThread, networkConnectivityService, eventHub, multiSelectService, navigationService, mapController)
        {
        }

        /// <summary>
        /// The analytics tag is the enum member's name, the same string that the SavedPlaces tab
        /// reports.
        /// </summary>
        protected override string GetAnalyticsTag() => RidesTabs.SavedPlaces.ToString();

        protected override string GetFloatingActionButtonText() => StringResources.ItemListCreateButton;

        protected override string GetFloatingActionButtonIcon() => "IconAddWaypoint.png";

        protected override async Task HandleFloatingActionButtonTapped()
        {
            // Nothing is tagged or opened when EnsureLoggedIn returns false, as it does for a
            // guest who does not sign in.
            if (await EnsureLoggedIn(StringResources.GuestLoginToAddWaypoints))
            {
                App.Localytics.TagEvent(AnalyticsEventTags.WaypointsListPage.TapAddWaypoint);
                // Opens a map with a top and a bottom drawer, each driven by its own view model,
                // where the new waypoint's location is chosen.
                PageNavigationHelper.NavigateToTopBottomMapDrawer<SetWaypointLocationTopDrawerViewModel, SetWaypointLocationBottomDrawerViewModel>(eventHub);
            }
        }

        protected override string GetPlaceholderIcon() => "IconTabsPlaces.png";

        /// <summary>
        /// The empty placeholder shows only its icon, with no text.
        /// </summary>
        protected override string GetPlaceholderText() => string.Empty;

        protected override void HandleItemTapped(ModelBase item)
        {
            // Tapping a row selects the waypoint on the main map and opens no details page.
            mapController.SelectOnMap(item);
        }

        protected override async Task HandleRefresh()
        {
            // With this feature on, the stored last-sync date for the Waypoint type is cleared
            // before synchronizing, so the next sync is not limited by that date. The reset has to
            // come first, because the Synchronize call below reads the sync state.
            if (FeatureService.DoesPullToRefreshForcesFullResync())
            {
                await configService.ResetLastSynchronizedIndividualDates(new List<string> { typeof(Waypoint).ToString() });
            }

            await synchronizer.Synchronize<Waypoint>(SyncType.CVC);
        }

        protected override async Task DeleteItem(Waypoint item)
        {
            // A null item is ignored, so no analytics event is tagged and the service is not
            // called.
            if (item == null)
                return;

            // The event is tagged before the delete is awaited, so it is logged even when the
            // delete then throws.
            App.Localytics.TagEvent(AnalyticsEventTags.WaypointsListPage.DeleteWaypoint);
            await waypointService.Delete(item);
        }

        protected override async Task<IEnumerable<Waypoint>> GetItemsFromSource()
        {
            // Reads only the local store; HandleRefresh is the path that runs the synchronizer.
            return await waypointService.GetLocalWaypoints();
        }
    }
}
