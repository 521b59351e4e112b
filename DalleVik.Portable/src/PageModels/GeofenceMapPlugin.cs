/*
 * Shows geofences on the map as coloured fill polygons and lets the user select them. Models
 * merges three sources into one collection for selection: geofences shared from outside, geofences
 * from an activity feed item, and the user's own repository feed. Event hub messages fill and
 * empty the first two lists. IsOwnedEntity tells the user's own geofences apart from the rest, so
 * per-geofence visibility flags apply only to owned ones. Initialize must run before anything uses
 * Mapbox, and CleanUp drops the three message subscriptions that Initialize creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.PageModels.MapTab.MapPlugins;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.PageModels
{
    public class GeofenceMapPlugin : SwitchableSelectableMapPlugin<Geofence>, IMapPluginWithShowOnMapSwitch,
        IMapMenuItemPlugin, ISharableContentMapPlugin<Geofence>, IActivityFeedItemMapPlugin<Geofence>
    {
        public const string RootLayerName = "geofences";
        protected readonly IGeofenceService geofenceService;
        /// <summary>
        /// Geofences from a shared-content message. ShowSharedContent refills this list and
        /// HideSharedContent empties it.
        /// </summary>
        protected ObservableCollectionEx<Geofence> externalShareGeofences;
        private const string EntityColorField = "color";
        private readonly IConfigurationService configurationService;
        private readonly IFeatureService featureService;

        private readonly IRepositoryFeed<Geofence> repositoryFeed;

        /// <summary>
        /// Second, non-baked overlay, added to the map in Initialize.
        /// </summary>
        private VectorMapOverlay overlay;

        /// <summary>
        /// Feeds the overlay: each model's GuidKey is its key and EntityToFeatures turns it into
        /// features.
        /// </summary>
        private readonly ObservableCollectionEx<ModelBase> drawingObjects = new ObservableCollectionEx<ModelBase>();
        private ObservableCollectionEx<Geofence> activityFeedGeofences;
        /// <summary>
        /// Feed item whose geofences are in activityFeedGeofences. ShowDrawer needs it to open the
        /// activity drawer instead of the geofence drawer.
        /// </summary>
        private ActivityFeedItem activityFeedItem;
        /// <summary>
        /// Subscription tokens kept so CleanUp can unsubscribe each message type.
        /// </summary>
        private object showEntitiesMessageToken;
        private object showActivityFeedItemMessageToken;
        private object hideExternalContentMessageToken;

        public GeofenceMapPlugin(IConfigurationService configurationService, IEventHub eventHub,
            IGeofenceService geofenceService, IRepositoryFeed<Geofence> repositoryFeed, IFeatureService featureService,
            Func<IRepository<Geofence>> repositoryGetter, IRidePlanningService ridePlanningService,
            IThreadInvocationHelper threadHelper) : base(eventHub, repositoryGetter,
            ridePlanningService, threadHelper)
        {
            this.configurationService = configurationService;
            this.geofenceService = geofenceService;
            this.repositoryFeed = repositoryFeed;
            this.featureService = featureService;
            externalShareGeofences = new ObservableCollectionEx<Geofence>();
            activityFeedGeofences = new ObservableCollectionEx<Geofence>();
            // Combines the shared, activity-feed and repository geofences, so selection and
            // drawing see all three through one collection.
            Models = new MultiSourceObservableCollection<Geofence>(externalShareGeofences, activityFeedGeofences,
                repositoryFeed.Entities);
        }

        #region IMapMenuItemPlugin

        public string MenuItemID => "btnAreasToggle";

        public bool IsMenuItemWithNavigation => false;

        public string MenuItemDescription => StringResources.AreasTabTitle;

        public string MenuItemIcon => "DalleVik.Portable.Resources.ShowArea.png";

        #endregion


        #region ISwitchableMapPluginWithShowOnMapSwitch

        public MapOverlay SwitchableOverlay => SelectableOverlay;

        public MultiSourceObservableCollection<Geofence> Models { get; }

        public override bool IsEnabled
        {
            get
            {
                // The plugin is off whenever the area feature is disabled, whatever the switch
                // state.
                if (!featureService.IsAreaFeatureEnabled())
                {
                    return false;
                }

                return true;
            }
        }

        #endregion


        public override async Task Initialize(MapViewModel map)
        {
            // base.Initialize must come first because it stores the map that Mapbox returns.
            // Mapbox throws until then.
            await base.Initialize(map);

            await EnableSelection(Models, RootLayerName);
            // Restores the show-on-map switch from the "IsAreasLayerEnabled" setting and saves it
            // back whenever it changes.
            await this.EnablePersistedShowOnMap(configurationService, "IsAreasLayerEnabled");
            SubscribeToSharedEntityMessages();
            overlay = new VectorMapOverlay
            {
                IsBaked = false,
            };
            map.Overlays.Add(overlay);
            // The overlay is added to the map before its features are bound.
            overlay.Features = await BoundCollection<MapFeature>.Create(drawingObjects,
                model => ((ModelBase) model).GuidKey, null,
                EntityToFeatures, null);
        }

        public int GroupSection => 2;

        public override Task ShowDrawer(object parameter)
        {
            if (parameter is Geofence geofence)
            {
                // A geofence that came from the current feed item opens that item's activity
                // drawer. Any other geofence opens the geofence drawer. Parameters that are not a
                // Geofence are ignored.
                if (activityFeedGeofences.Contains(geofence, ModelBaseEqualityComparer.Default) && activityFeedItem != null)
                {
                    ShowDrawer<ActivityItemDrawerViewModel>(
                        new ActivityItemDrawerViewModelArguments(new ActivityListItem(activityFeedItem)));
                }
                else
                {
                    ShowDrawer<GeofenceDrawerViewModel>(geofence);
                }
            }

            return Task.CompletedTask;
        }

        public Task ShowSharedContent(IEnumerable<IShareableModel> models)
        {
            var geofences = models.OfType<Geofence>();
            // Replaces any earlier shared set. If the new set holds geofences, the first one is
            // selected.
            externalShareGeofences.Set(geofences.ToList());
            if (geofences.Any())
            {
                OnEntitySelected(nameof(Geofence), false, geofences.FirstOrDefault().GuidKey,
                    null);
            }

            return Task.CompletedTask;
        }

        public Task HideSharedContent()
        {
            // Empties the shared list by removing the first item until none remain.
            while (externalShareGeofences.Any())
            {
                externalShareGeofences.RemoveAt(0);
            }

            return Task.CompletedTask;
        }

        public Task ShowActivityFeedItemContent(IEnumerable<Geofence> models)
        {
            // A null model list leaves the current feed geofences as they are. Otherwise every
            // geofence in the list is selected in turn.
            if (models != null)
            {
                activityFeedGeofences.Set(models.ToList());
                foreach (var item in models)
                {
                    OnEntitySelected(nameof(Geofence), false, item.GuidKey, null);
                }
            }

            return Task.CompletedTask;
        }

        public Task HideActivityFeedItemContent()
        {
            // Also forgets the feed item, so ShowDrawer afterwards falls back to the geofence
            // drawer.
            activityFeedGeofences.Clear();
            activityFeedItem = null;
            return Task.CompletedTask;
        }

        public void SubscribeToSharedEntityMessages()
        {
            showEntitiesMessageToken = EventHub.SubscribeOnUiThread<ShowEntitiesMessage>(async message =>
            {
                // When AreMessagesEnabled is false, show and hide messages are dropped. Feed-item
                // messages are checked inside ShowActivityFeedItem instead.
                if (!AreMessagesEnabled)
                {
                    return;
                }

                await ShowSharedContent(message.Entities);
            });

            showActivityFeedItemMessageToken =
                EventHub.SubscribeOnUiThread<ShowActivityFeedItemMessage>(message =>
                {
                    ShowActivityFeedItem(message.FeedItem, message.Models);
                }); 

            hideExternalContentMessageToken = EventHub.SubscribeOnUiThread<HideExternalContentMessage>(async _ =>
            {
                if (!AreMessagesEnabled)
                {
                    return;
                }

                // One hide message clears both the shared geofences and the feed geofences.
                await HideSharedContent();
                await HideActivityFeedItemContent();
            });
        }

        public override void ShowActivityFeedItem(ActivityFeedItem feedItem,
            IEnumerable<ModelBase> models = null)
        {
            if (!AreMessagesEnabled)
            {
                return;
            }

            // Non-geofence models are filtered out. The feed item is stored after the content, so
            // its geofences are already listed when ShowDrawer sees the item.
            ShowActivityFeedItemContent(models?.OfType<Geofence>());
            activityFeedItem = feedItem;
        }

        public override void CleanUp()
        {
            base.CleanUp();
            EventHub.Unsubscribe<ShowEntitiesMessage>(showEntitiesMessageToken);
            EventHub.Unsubscribe<ShowActivityFeedItemMessage>(showActivityFeedItemMessageToken);
            EventHub.Unsubscribe<HideExternalContentMessage>(hideExternalContentMessageToken);
        }

        protected override bool IsThisPluginOverlay(string overlayName)
        {
            // Also claims the "GeofenceSearch" overlay as this plugin's own.
            return base.IsThisPluginOverlay(overlayName) || overlayName == "GeofenceSearch";
        }

        protected override void OnMyEntitySelected(Geofence entity)
        {
            // Only the user's own geofences get the temporary show flag. The update message makes
            // listeners redraw it even when its show-on-map flag is off.
            if (entity != null && IsOwnedEntity(entity))
            {
                entity.ShouldTemporarilyShowOnMap = true;
                EventHub.Publish(new ModelUpdatedMessage<Geofence>(entity));
            }
        }

        protected override void LocateMyEntity(Geofence entity)
        {
            if (entity is null)
            {
                return;
            }

            // Centres the camera on the box around all points. An invalid box, such as one from an
            // empty point list, leaves the camera unchanged.
            var geofenceBounds =
                new Bounds(entity.Points.ConvertAll(input => (ILatLon) input));
            if (geofenceBounds.IsValid)
            {
                Mapbox.KeyTargetCamera =
                    Map.Mapbox.CameraUpdate.FitBounds(geofenceBounds, 0.3, 0.1, 0, 0);
            }
        }

        protected override Task<IEnumerable<MapFeature>>
            EntityToFeatures(Geofence entity)
        {
            var features = new List<MapFeature>();
            var points = entity.Points.ConvertAll(input => (ILatLon) input);
            // && binds tighter than ||. An owned geofence with both show flags off draws nothing,
            // and so does any geofence without points. Shared and feed geofences are drawn
            // whatever their flags say.
            if (!entity.ShouldShowOnMap && !entity.ShouldTemporarilyShowOnMap && IsOwnedEntity(entity) ||
                points == null || points.Count == 0)
            {
                return Task.FromResult(features.AsEnumerable());
            }

            var polygon = new PolygonFeature(entity.GuidKey, "fill") {Coordinates = new ObservableCollectionEx<ILatLon>(points)};
            // A geofence without a colour is drawn blue. The colour string goes in the "color"
            // attribute for the layer style.
            var color = entity.Color == null ? EntityColor.Blue.ToColorString() : entity.Color.Value.ToColorString();
            polygon.StringAttributes[EntityColorField] = color;
            features.Add(polygon);
            return Task.FromResult(features.AsEnumerable());
        }

        private Task<IEnumerable<MapFeature>>
            EntityToFeatures(object entity)
        {
            return EntityToFeatures((Geofence) entity);
        }

        private bool IsOwnedEntity(Geofence entity)
        {
            // A geofence is owned when it is in neither the shared list nor the feed list. The
            // check uses Contains with default equality.
            return !externalShareGeofences.Contains(entity) && !activityFeedGeofences.Contains(entity);
        }
    }
}
