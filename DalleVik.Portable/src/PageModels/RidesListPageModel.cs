/*
 * Supplies the tracked-rides tab's behaviour to the shared item list base: where items come from,
 * how a tap, a pull-to-refresh and a delete are handled, and the empty-list placeholder. Items are
 * all rides from the ride service. Refresh synchronizes only ride recordings. Delete goes through
 * the ride service after an analytics event.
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
    /// Tracked rides tab list. Loading, refreshing and deleting go through the ride service.
    /// </summary>
    public class RidesListPageModel : ItemListPageModelBase<RideRecording>
    {
        public RidesListPageModel(IAuthenticationService authenticationStateMachine, IConfigurationService configService,
            IFeatureService featureService, IPlannedRideService plannedRideService, IRideService rideService, IWaypointService waypointService,
            ISynchronizer synchronizer2, IVehicleDisplayService vehicleDisplayService, IUserDialogs dialogService, IThreadInvocationHelper mainThread,
            INetworkConnectivityService networkConnectivityService, IEventHub eventHub, IMultiSelectService multiSelectService,
            INavigationService navigationService, IMainMapController mapController)
            : base(authenticationStateMachine, configService, featureService, plannedRideService, rideService, waypointService, synchronizer2, vehicleDisplayService, dialogService, mainThread, networkConnectivityService, eventHub, multiSelectService, navigationService, mapController)
        {
        }

        protected override string GetAnalyticsTag() => RidesTabs.RideRecordings.ToString();

        protected override bool GetFloatingActionButtonVisibility() => false;

        protected override string GetPlaceholderIcon() => "IconTabsRides.png";

        /// <summary>
        /// The resource strings carry a literal backslash-n, which is replaced here with a real
        /// line break; the motorcycle feature picks its own wording.
        /// </summary>
        protected override string GetPlaceholderText() => (FeatureService.IsMotorcycleEnabled() ? StringResources.EmptyRidesViewDescriptionMotorcycle : StringResources.EmptyRidesViewDescription).Replace(@"\n", "\n");

        /// <summary>
        /// A tapped ride is selected on the main map.
        /// </summary>
        protected override void HandleItemTapped(ModelBase item)
        {
            mapController.SelectOnMap(item);
        }

        /// <summary>
        /// When the feature service asks for it, the ride type's last-synchronized date is reset
        /// before the ride synchronize runs. The reset has to come first for the synchronize to see
        /// it.
        /// </summary>
        protected override async Task HandleRefresh()
        {
            if (FeatureService.DoesPullToRefreshForcesFullResync())
            {
                await configService.ResetLastSynchronizedIndividualDates(new List<string> { typeof(RideRecording).ToString() });
            }

            await synchronizer.Synchronize<RideRecording>(SyncType.CVC);
        }

        protected override async Task DeleteItem(RideRecording item)
        {
            // A null item is ignored without tagging an analytics event.
            if (item == null)
                return;

            App.Localytics.TagEvent(AnalyticsEventTags.TrackedRidesListPage.DeleteTrackedRide);
            await rideService.DeleteRide(item);
        }

        protected override async Task<IEnumerable<RideRecording>> GetItemsFromSource()
        {
            // Returns every ride the service holds, unfiltered, unlike the Rides tab totals, which
            // keep only stopped rides.
            return await rideService.Get();
        }
    }
}
