/*
 * Map plugin that draws waypoints as point features gathered from three sources. These are
 * externally shared waypoints, waypoints of the current activity-feed item, and the repository
 * feed, all merged in Models. Initialize enables selection over Models on the "waypoints" layer
 * and restores the persisted show-on-map setting. It then makes the overlay visible and subscribes
 * to event-hub messages; CleanUp unsubscribes with the stored tokens. Tapping a waypoint opens a
 * drawer chosen by ride-planning mode and by whether the waypoint belongs to the current
 * activity-feed item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.PageModels.MapTab.MapPlugins;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.PageModels
{
    public class WaypointMapPlugin : SwitchableSelectableMapPlugin<Waypoint>, IMapPluginWithShowOnMapSwitch,
        ISharableContentMapPlugin<Waypoint>,
        IActivityFeedItemMapPlugin<Waypoint>
    {
        public const string RootLayerName = "waypoints";

        /// <summary>
        /// Filled by ShowSharedContent and emptied by HideSharedContent; changes flow into Models.
        /// </summary>
        protected ObservableCollectionEx<Waypoint> externalSharedWaypoints;
        /// <summary>
        /// Filled by ShowActivityFeedItemContent; ShowDrawer checks membership here to choose the
        /// activity drawer.
        /// </summary>
        protected ObservableCollectionEx<Waypoint> activityFeedWaypoints;
        /// <summary>
        /// The feed item whose waypoints are in activityFeedWaypoints; null when no feed item is
        /// shown.
        /// </summary>
        protected ActivityFeedItem activityFeedItem;

        private const string EntityColorValue = "#0099cc";
        private const string EntityColorField = "color";

        /// <summary>
        /// Both attribute pairs are written onto every feature built by EntityToFeatures.
        /// </summary>
        private const string EntityTypeValue = "\uE94A";
        private const string EntityTypeField = "type";
        
        private readonly IFeatureService featureService;
        private readonly IConfigurationService configurationService;
        /// <summary>
        /// Tokens returned by the event-hub subscriptions; CleanUp needs them to unsubscribe.
        /// </summary>
        private object showEntitiesMessageToken;
        private object showActivityFeedItemMessageToken;
        private object hideExternalContentMessageToken;

        public WaypointMapPlugin(IFeatureService featureService, IRepositoryFeed<Waypoint> repositoryFeed, IConfigurationService configurationService,
            IEventHub eventHub, Func<IRepository<Waypoint>> repositoryGetter, IRidePlanningService ridePlanningService, IThreadInvocationHelper threadHelper)
            : base(eventHub, repositoryGetter, ridePlanningService, threadHelper)
        {
            this.featureService = featureService;
            this.configurationService = configurationService;
            externalSharedWaypoints = new ObservableCollectionEx<Waypoint>();
            activityFeedWaypoints = new ObservableCollectionEx<Waypoint>();
            // Merges the two local collections with the repository's live entities, so features
            // update as any source changes.
            Models = new MultiSourceObservableCollection<Waypoint>(externalSharedWaypoints, activityFeedWaypoints, repositoryFeed.Entities);
        }

        public MultiSourceObservableCollection<Waypoint> Models { get; }

        #region IMapMenuItemPlugin Implementation

        public string MenuItemID => "btnPlacesToggle";

        public bool IsMenuItemWithNavigation => false;

        public string MenuItemDescription => StringResources.SavedPlacesText;

        public string MenuItemIcon => "DalleVik.Portable.Resources.ShowWaypoint.png";

        #endregion

        #region IMapPluginWithSwitch Implementation

        public MapOverlay SwitchableOverlay => SelectableOverlay;

        public int GroupSection => 2;

        #endregion

        public override async Task Initialize(MapViewModel map)
        {
            await base.Initialize(map);
            // Selection is bound to the merged collection before the persisted switch state and
            // the share subscriptions are set up.
            await EnableSelection(Models, RootLayerName);
            await this.EnablePersistedShowOnMap(configurationService, "IsWaypointsLayerEnabled");
            SwitchableOverlay.IsVisible = true;
            SubscribeToShareEvents();
        }

        public override Task ShowDrawer(object parameter)
        {
            // In ride-planning mode every tapped item, waypoint or not, is wrapped for the
            // ride-planning drawer.
            if (RidePlanningService.IsInRidePlanningMode)
            {
                PlannedRideDrawerArguments args = new PlannedRideDrawerArguments
                {
                    Model = parameter
                };
                ShowDrawer<RidePlanningDrawerViewModel>(args);
            }
            else
            {
                Waypoint waypoint = parameter as Waypoint;
                // Membership uses ModelBaseEqualityComparer rather than reference equality, and it
                // also requires a current feed item; otherwise the waypoint drawer opens.
                bool isInActivityFeedItem = waypoint != null
                    && activityFeedWaypoints.Contains<ModelBase>(waypoint, ModelBaseEqualityComparer.Default)
                    && activityFeedItem != null;
                if (isInActivityFeedItem)
                    ShowDrawer<ActivityItemDrawerViewModel>(new ActivityItemDrawerViewModelArguments(new ActivityListItem(activityFeedItem)));
                else
                    ShowDrawer<WaypointDrawerViewModel>(parameter);
            }

            return Task.CompletedTask;
        }

        #region ISharableContentMapPlugin implementation
        public Task ShowSharedContent(IEnumerable<IShareableModel> models)
        {
            // Non-waypoint shared models are dropped; Set replaces any earlier shared waypoints.
            var waypoints = models.Where(arg => arg is Waypoint).Cast<Waypoint>();
            externalSharedWaypoints.Set(waypoints.ToList());
            // Only the first shared waypoint is selected, by its GuidKey.
            if (waypoints.FirstOrDefault() != null) // show waypoint in sharing
                OnEntitySelected(typeof(Waypoint).Name, false, waypoints.FirstOrDefault().GuidKey);
            return Task.CompletedTask;
        }

        public Task HideSharedContent()
        {
            // Removes items one by one from the front until the collection is empty.
            while (externalSharedWaypoints.Count > 0)
                externalSharedWaypoints.RemoveAt(0);
            return Task.CompletedTask;
        }
        #endregion

        #region IActivityFeedItemMapPlugin implementation
        public Task ShowActivityFeedItemContent(IEnumerable<Waypoint> models)
        {
            // A null list leaves the current feed waypoints unchanged; otherwise each waypoint in
            // it is selected in turn.
            if (models != null)
            {
                activityFeedWaypoints.Set(models.ToList());
                foreach (Waypoint waypoint in models)
                    OnEntitySelected(typeof(Waypoint).Name, false, waypoint.GuidKey);
            }
        
            return Task.CompletedTask;
        }

        public Task HideActivityFeedItemContent()
        {
            // Clearing activityFeedItem as well makes ShowDrawer fall back to the waypoint drawer.
            activityFeedWaypoints.Clear();
            activityFeedItem = null;
            return Task.CompletedTask;
        }

        public override void ShowActivityFeedItem(ActivityFeedItem feedItem, IEnumerable<ModelBase> models = null)
        {
            if (!AreMessagesEnabled)
                return;
            // With no models, OfType yields null and the earlier feed waypoints stay, yet the feed
            // item below is still replaced.
            ShowActivityFeedItemContent(models?.OfType<Waypoint>());
            activityFeedItem = feedItem;
        }
        #endregion

        public override void CleanUp() 
        {
            base.CleanUp();
            // Uses the tokens saved by SubscribeToShareEvents; each subscription is released once
            // here.
            EventHub.Unsubscribe<ShowEntitiesMessage>(showEntitiesMessageToken);
            EventHub.Unsubscribe<ShowActivityFeedItemMessage>(showActivityFeedItemMessageToken);
            EventHub.Unsubscribe<HideExternalContentMessage>(hideExternalContentMessageToken);
        }

        protected override bool IsThisPluginOverlay(string overlayName)
        {
            // Also claims the "WaypointSearch" overlay, so its events are treated as this
            // plugin's.
            return base.IsThisPluginOverlay(overlayName) || overlayName == "WaypointSearch";
        }

        /// <summary>
        /// Selecting a waypoint needs no extra work here; the drawer is opened through ShowDrawer.
        /// </summary>
        protected override void OnMyEntitySelected(Waypoint entity)
        {
        }

        protected override void LocateMyEntity(Waypoint entity)
        {
            // Waypoints without a valid coordinate do not move the camera; valid ones are centred
            // at zoom 12.
            if (entity.GeoCoordinate.IsValid())
                Mapbox.KeyTargetCamera = CameraUpdate.LookAt(entity.GeoCoordinate, 12);
        }

        protected override Task<IEnumerable<MapFeature>> EntityToFeatures(Waypoint waypoint)
        {
            // One point feature per waypoint, keyed by its GuidKey so selection can map back to
            // the entity.
            PointFeature pointFeature = new PointFeature(waypoint.GuidKey, null)
            {
                Coordinate = waypoint.GeoCoordinate
            };
            pointFeature.StringAttributes.Add(EntityTypeField, EntityTypeValue);
            pointFeature.StringAttributes.Add(EntityColorField, EntityColorValue);

            return Task.FromResult<IEnumerable<MapFeature>>(new[] { pointFeature });
        }

        private void SubscribeToShareEvents()
        {
            showEntitiesMessageToken = EventHub.SubscribeOnUiThread<ShowEntitiesMessage>(async (message) =>
            {
                // Shared-content messages are ignored while messages are disabled; the
                // activity-feed handler relies on the same check inside ShowActivityFeedItem.
                if (!AreMessagesEnabled)
                    return;
                
                await ShowSharedContent(message.Entities);
            });
            
            showActivityFeedItemMessageToken = EventHub.SubscribeOnUiThread<ShowActivityFeedItemMessage>(message =>
                ShowActivityFeedItem(message.FeedItem, message.Models));

            hideExternalContentMessageToken = EventHub.SubscribeOnUiThread<HideExternalContentMessage>(async message =>
            {
                if (!AreMessagesEnabled)
                    return;

                // Hiding external content clears both shared and activity-feed waypoints.
                await HideSharedContent();
                await HideActivityFeedItemContent();
            });
        }
    }
}
