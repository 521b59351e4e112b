/*
 * Shows the user's collections in the shared item-list page by supplying the base class with
 * collection-specific hooks. These hooks cover the analytics tag, the empty-state icon and text,
 * tap handling, refresh, deletion and the data source. The base class receives all constructor
 * dependencies except the collection service, which this class keeps for loading, syncing and
 * deleting collections. The floating action button is always hidden on this page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Collections;
using DalleVik.Portable.Services.V2;
using IPlannedRideService = DalleVik.Portable.Services.V2.IPlannedRideService;
using DalleVik.Portable.Synchronizer2;
using Acr.UserDialogs;
namespace DalleVik.Portable.PageModels
{
    public class CollectionsListPageModel : ItemListPageModelBase<Collection>
    {
        readonly ICollectionService collectionService;

        public CollectionsListPageModel(IAuthenticationService authenticationStateMachine,
            IConfigurationService configService,
            IFeatureService featureService,
            IPlannedRideService plannedRideService,
            IRideService rideService,
            IWaypointService waypointService,
            ICollectionService collectionService,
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
            this.collectionService = collectionService;
        }

        protected override string GetAnalyticsTag()
        {
            return RidesTabs.Collections.ToString();
        }

        protected override bool GetFloatingActionButtonVisibility()
        {
            // No floating action button on this list.
            return false;
        }

        protected override string GetPlaceholderIcon()
        {
            return "IconCollectionEmptyState.png";
        }

        protected override string GetPlaceholderText()
        {
            return StringResources.EmptyPageCollectionDescription;
        }

        /// <summary>
        /// The word inserted into the second empty-state line depends on the motorcycle feature.
        /// For example, with it enabled the lowercased saved-places text goes into
        /// EmptyPageCollectionDescriptionPart2.
        /// </summary>
        protected override string GetAdditionalDetailPlaceholderText()
        {
            string waypoints = FeatureService.IsMotorcycleEnabled() ? StringResources.SavedPlacesText.ToLower() : StringResources.WaypointsText.ToLower();
            return string.Format(StringResources.EmptyPageCollectionDescriptionPart2, waypoints);
        }

        /// <summary>
        /// Tapping a collection selects it on the main map through the IMapController view of the
        /// controller.
        /// </summary>
        protected override void HandleItemTapped(ModelBase item)
        {
            ((IMapController)mapController).SelectOnMap(item, false);
        }

        protected override async Task HandleRefresh()
        {
            // When pull-to-refresh is configured to force a full resync, the stored
            // last-synchronized date for collections is reset before syncing. The date is keyed by
            // the Collection type's full name, from Type.ToString().
            if (FeatureService.DoesPullToRefreshForcesFullResync())
            {
                var collectionObjectName = typeof(Collection).ToString();
                await configService.ResetLastSynchronizedIndividualDates(new List<string>() { collectionObjectName });
            }

            // Runs on every refresh, whether or not the date was reset.
            await collectionService.SynchronizeCollections();
        }

        protected override async Task DeleteItem(Collection item)
        {
            // Null items are ignored without tagging analytics.
            if (item == null)
                return;

            // The event is tagged before the delete is awaited, so it is recorded even if deletion
            // fails.
            App.Localytics.TagEvent(AnalyticsEventTags.CollectionsListPage.DeleteCollection);
            await collectionService.DeleteCollection(item);
        }

        protected override async Task<IEnumerable<Collection>> GetItemsFromSource()
        {
            return await collectionService.GetCollections();
        }
    }
}
