/*
 * Main-map plugin for tracked rides. Models merges externally shared rides, rides from an activity
 * feed item and the repository feed. In ride-planning mode, Models instead holds a snapshot of
 * saved rides flagged ShouldShowOnMap. Initialize enables selection on Models, restores persisted
 * show-on-map and switch states, and subscribes to event hub messages. Those messages route to the
 * show and hide methods for shared and activity content, and CleanUp unsubscribes them with the
 * stored tokens. The snap-to-ride sub switch reports analytics and updates ride planning only
 * after the first initialization has restored its value.
 */
using DalleVik.Portable.Map.Mapbox;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.PageModels.MapTab.MapPlugins;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.PageModels
{
    public class TrackedRideMapPlugin : TrackedRideMapPluginBase, Splat.IEnableLogger, IMapPluginWithShowOnMapSwitch, IMapPluginWithSwitch, IMapMenuItemPlugin, IMapPluginWithDetailOptionAndAction,
        ISharableContentMapPlugin<RideRecording>, IActivityFeedItemMapPlugin<RideRecording>
    {
        /// <summary>
        /// Rides received through ShowEntitiesMessage; emptied by HideSharedContent.
        /// </summary>
        protected ObservableCollectionEx<RideRecording> externalShareTrackedRides;

        /// <summary>
        /// Rides of the current activity feed item; ShowDrawer checks membership here to choose the
        /// activity drawer.
        /// </summary>
        protected ObservableCollectionEx<RideRecording> activityFeedTrackedRides;

        /// <summary>
        /// Paired with activityFeedTrackedRides; set after its rides are shown and cleared on hide.
        /// </summary>
        protected ActivityFeedItem activityFeedItem;

        private readonly IConfigurationService configurationService;

        private readonly IFeatureService featureService;

        /// <summary>
        /// Tokens returned by SubscribeOnUiThread, kept so CleanUp can unsubscribe each handler.
        /// </summary>
        private object showEntitiesMessageToken;
        private object showActivityFeedItemMessageToken;
        private object hideExternalContentMessageToken;

        public TrackedRideMapPlugin(
            IRepositoryFeed<RideRecording> repositoryFeed,
            Func<Storage.IRideRecordingRepository> repositoryGetter,
            IConfigurationService configurationService,
            IFeatureService featureService,
            Common.Events.IEventHub eventHub,
            IRidePlanningService ridePlanningService,
            Extensions.IThreadInvocationHelper threadHelper)
                : base(repositoryGetter, eventHub, ridePlanningService, threadHelper)
        {
            this.configurationService = configurationService;
            this.featureService = featureService;
            // These must exist before SetModelsForDisplay, which passes these same instances into
            // Models in normal mode.
            externalShareTrackedRides = new ObservableCollectionEx<RideRecording>();
            activityFeedTrackedRides = new ObservableCollectionEx<RideRecording>();

            // Models is chosen only here, once per instance, from the ride-planning mode at
            // construction time.
            SetModelsForDisplay(repositoryFeed);
        }

        public string MenuItemID => "btnTrackedRidesToggle";

        public bool IsMenuItemWithNavigation => false;

        public string MenuItemDescription => StringResources.TrackedRides;

        public string MenuItemIcon => @"DalleVik.Portable.Resources.ShowRide.png";

        /// <summary>
        /// The switch controls the same overlay used for selection, so hiding it also hides the
        /// selectable rides.
        /// </summary>
        public MapOverlay SwitchableOverlay => this.SelectableOverlay;

        MultiSourceObservableCollection<RideRecording> models;
        public MultiSourceObservableCollection<RideRecording> Models
        {
            get => models;
            private set
            {
                // Assigning the same collection again returns early, so no change notification is
                // raised.
                if (object.Equals(this.Models, value))
                {
                    return;
                }

                models = value;
                this.RaisePropertyChanged();
            }
        }

        public string MenuItemTitle => string.Format(StringResources.SnapToGenericFormat, StringResources.TrackedRides);

        /// <summary>
        /// Starts true and is cleared only after the persisted sub switch value is restored in
        /// ride-planning mode; until then, sub switch changes do nothing beyond notifying.
        /// </summary>
        bool isFirstInitialize = true;
        public bool IsFirstInitialize
        {
            get => this.isFirstInitialize;
            set
            {
                if (this.isFirstInitialize == value)
                {
                    return;
                }

                this.isFirstInitialize = value;
                this.RaisePropertyChanged();
            }
        }

        bool subSwitchOn;
        public bool SubSwitchOn
        {
            get => this.subSwitchOn;
            set
            {
                if (this.subSwitchOn == value)
                {
                    return;
                }

                this.subSwitchOn = value;
                // The change handler runs before the property notification.
                this.OnSubSwitchOnChanged();
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The sub view needs all three conditions: the ride-planning feature, ride-planning mode
        /// and a visible overlay.
        /// </summary>
        public bool ShouldShowSubView => this.featureService.IsRidePlanningEnabled() && this.RidePlanningService.IsInRidePlanningMode && this.SwitchOn;

        public int GroupSection => 2;

        public override async Task Initialize(Map.Mapbox.MapViewModel map)
        {
            await base.Initialize(map);

            // Selection is enabled on Models before persisted visibility is applied, and messages
            // are subscribed before the switch values are restored.
            await this.EnableSelection(this.Models, new string[] { RootLayerName });
            await this.EnablePersistedShowOnMap(this.configurationService, "IsTrackedRidesLayerEnabled");
            this.SubscribeToEvents();
            await this.FetchAndSetPersistedSnapToRidePreference();
        }

        public override Task ShowDrawer(object parameter)
        {
            // The activity drawer opens only if the tapped ride belongs to the current feed item
            // (compared with ModelBaseEqualityComparer) and that item is still set.
            if (parameter is RideRecording rr && this.activityFeedTrackedRides.Contains(rr, ModelBaseEqualityComparer.Default) && this.activityFeedItem != null)
            {
                this.ShowDrawer<ActivityItemDrawerViewModel>(new ActivityItemDrawerViewModelArguments(new ActivityListItem(this.activityFeedItem), null));
            }
            else
            {
                // Every other parameter, of any type, opens the ride drawer.
                this.ShowDrawer<RideDrawerViewModel>(parameter);
            }

            return Task.CompletedTask;
        }

        public void ShowActiveRideDrawer(RideRecording activeRide)
        {
            this.ShowDrawer<ActiveRideDrawerViewModel>(activeRide);
        }

        public Task ShowSharedContent(IEnumerable<IShareableModel> models)
        {
            // Non-ride models are dropped; an empty result clears the shared rides and selects
            // nothing.
            var rides = from m in models where m is RideRecording select (RideRecording)m;
            this.externalShareTrackedRides.Set(rides.ToList());

            var selectRide = rides.FirstOrDefault();
            if (selectRide != null)
            {
                // Only the first shared ride is selected.
                this.OnEntitySelected(typeof(RideRecording).Name, false, selectRide.GuidKey);
            }

            return Task.CompletedTask;
        }

        public Task HideSharedContent()
        {
            this.externalShareTrackedRides.Clear();
            return Task.CompletedTask;
        }

        public Task ShowActivityFeedItemContent(IEnumerable<RideRecording> models)
        {
            // A null argument changes nothing, so any rides already shown stay in place.
            if (models != null)
            {
                foreach (var m in models)
                {
                    // Set before the rides enter the collection, so the base EntityToFeatures
                    // draws them even when ShouldShowOnMap is false.
                    m.ShouldTemporarilyShowOnMap = true;
                }

                this.activityFeedTrackedRides.Set(models.ToList());

                foreach (var m in models)
                {
                    // Each ride is selected in turn, in the order given.
                    this.OnEntitySelected(typeof(RideRecording).Name, false, m.GuidKey);
                }
            }

            return Task.CompletedTask;
        }

        public Task HideActivityFeedItemContent()
        {
            this.activityFeedTrackedRides.Clear();
            this.activityFeedItem = null;
            return Task.CompletedTask;
        }

        public override void ShowActivityFeedItem(ActivityFeedItem feedItem, IEnumerable<ModelBase> models = null)
        {
            if (!AreMessagesEnabled)
            {
                return;
            }

            // Non-ride models are filtered out; with null models, no rides change, but the feed
            // item is still recorded.
            this.ShowActivityFeedItemContent(models?.OfType<RideRecording>());

            // Stored after the content is shown; ShowDrawer needs it to open the activity drawer.
            this.activityFeedItem = feedItem;
        }

        public override void CleanUp()
        {
            base.CleanUp();
            // Uses the tokens stored in SubscribeToEvents; the preview color subscription belongs
            // to the preview plugin and is not involved here.
            this.EventHub.Unsubscribe<ShowEntitiesMessage>(this.showEntitiesMessageToken);
            this.EventHub.Unsubscribe<ShowActivityFeedItemMessage>(this.showActivityFeedItemMessageToken);
            this.EventHub.Unsubscribe<HideExternalContentMessage>(this.hideExternalContentMessageToken);
        }

        protected virtual void OnSubSwitchOnChanged()
        {
            // Skipped while the persisted value is being restored, so restoring it is not tagged
            // as a tap or sent to ride planning.
            if (!this.IsFirstInitialize)
            {
                var tags = new Dictionary<string, string>
                {
                    ["value"] = this.SubSwitchOn ? "ON" : "OFF"
                };
                App.Localytics.TagEvent(AnalyticsEventTags.RidePlanning.TapSnapToTrackedItem, tags);
                this.RidePlanningService.SetSnapToTrackedRides(this.SubSwitchOn);
            }
        }

        protected override void OnSelectableOverlayVisibilityChanged(bool visible)
        {
            base.OnSelectableOverlayVisibilityChanged(visible);
            // ShouldShowSubView depends on SwitchOn, which is this overlay's visibility.
            this.RaisePropertyChanged(nameof(this.ShouldShowSubView));
        }

        private void SubscribeToEvents()
        {
            this.showEntitiesMessageToken = this.EventHub.SubscribeOnUiThread<ShowEntitiesMessage>(message =>
            {
                // Shared-content and hide messages are ignored while messages are disabled; the
                // activity feed message is checked inside ShowActivityFeedItem.
                if (!AreMessagesEnabled)
                {
                    return;
                }

                this.ShowSharedContent(message.Entities);
            });

            this.showActivityFeedItemMessageToken = this.EventHub.SubscribeOnUiThread<ShowActivityFeedItemMessage>(message =>
            {
                this.ShowActivityFeedItem(message.FeedItem, message.Models);
            });

            this.hideExternalContentMessageToken = this.EventHub.SubscribeOnUiThread<HideExternalContentMessage>(message =>
            {
                if (!AreMessagesEnabled)
                {
                    return;
                }

                this.HideSharedContent();
                // A hide message clears both shared rides and activity feed rides, including the
                // stored feed item.
                this.HideActivityFeedItemContent();
            });
        }

        private async Task FetchAndSetPersistedSnapToRidePreference()
        {
            // Setting SwitchOn changes overlay visibility, which raises SwitchOnChanged through
            // the base hook.
            this.SwitchOn = (await this.configurationService.GetPersistedProperty<bool>("IsTrackedRidesLayerEnabled")).Value;

            // Outside ride-planning mode, IsFirstInitialize stays true, so later sub switch
            // changes neither tag analytics nor set snapping.
            if (this.featureService.IsRidePlanningEnabled() && this.RidePlanningService.IsInRidePlanningMode)
            {
                var persisted = await this.configurationService.GetPersistedProperty<bool>("SnappingToRidesEnabled");
                this.SubSwitchOn = persisted.Value;
                this.IsFirstInitialize = false;
            }
        }

        private void SetModelsForDisplay(IRepositoryFeed<RideRecording> repositoryFeed)
        {
            if (RidePlanningService.IsInRidePlanningMode)
            {
                // The ObservableCollection constructor copies the filtered rides, so later
                // repository feed changes are not reflected in this mode.
                var savedRides = repositoryFeed.Entities.Where(tr => tr.ShouldShowOnMap);
                Models = new MultiSourceObservableCollection<RideRecording>(new System.Collections.ObjectModel.ObservableCollection<RideRecording>(savedRides));
            }
            else
            {
                // Normal mode keeps the live collections, so later Set and Clear calls on them
                // show up in Models.
                Models = new MultiSourceObservableCollection<RideRecording>(externalShareTrackedRides, activityFeedTrackedRides, repositoryFeed.Entities);
            }
        }
    }
}
