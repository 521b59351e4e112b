/*
 * Controls the main map tab: every entry point that shows something on the map first switches to
 * the map tab and waits until both the map page and its page model report loaded, then hands off
 * to a map plugin or to BaseMapController. Readiness arrives through two TaskCompletionSources
 * that the PropertyChanged handlers complete once. ShowAndInitializeMap runs these steps one
 * caller at a time under a SafeMutex. SetMapPage and SetMapPageModel must be called before the map
 * can initialize, and MainTabsPageModel must be set before any call that switches tabs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Splat;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.PageModels.MapTab.MapPlugins;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Pages.MapTab;

namespace DalleVik.Portable.Controllers
{
    public class MainMapController : BaseMapController, IMainMapController
    {
        /// <summary>
        /// Used as the lock in ShowAndInitializeMap, so concurrent callers switch tabs and wait for
        /// initialization one at a time.
        /// </summary>
        private readonly IThreadInvocationHelper threadHelper;
        private readonly SafeMutex safeMutex = new SafeMutex();

        public MainTabsPageModel MainTabsPageModel { private get; set; }

        /// <summary>
        /// Each plugin accessor finds the first plugin of its type in MapPlugins and caches it; a
        /// null result is not cached, so a later access searches again.
        /// </summary>
        protected VehicleMapPlugin VehicleMapPlugin { get => vehicleMapPlugin ?? (vehicleMapPlugin = MapPlugins?.OfType<VehicleMapPlugin>().FirstOrDefault()); }
        protected GroupRideZoomToGroupMapPlugin GroupRideZoomToGroupMapPlugin { get => groupRideZoomToGroupMapPlugin ?? (groupRideZoomToGroupMapPlugin = MapPlugins?.OfType<GroupRideZoomToGroupMapPlugin>().FirstOrDefault()); }
        protected CheckInMessageMapPlugin CheckInMessageMapPlugin { get => checkInMessageMapPlugin ?? (checkInMessageMapPlugin = MapPlugins?.OfType<CheckInMessageMapPlugin>().FirstOrDefault()); }
        protected TrackedRideMapPlugin TrackedRideMapPlugin { get => trackedRideMapPlugin ?? (trackedRideMapPlugin = MapPlugins?.OfType<TrackedRideMapPlugin>().FirstOrDefault()); }
        protected FollowModeMapPlugin FollowModeMapPlugin { get => followModeMapPlugin ?? (followModeMapPlugin = MapPlugins?.OfType<FollowModeMapPlugin>().FirstOrDefault()); }

        /// <summary>
        /// Completed by the page and page-model PropertyChanged handlers; once complete they stay
        /// complete, so later waits in ShowAndInitializeMap finish at once.
        /// </summary>
        protected TaskCompletionSource<bool> mapPageInitializationCompletionSource = new TaskCompletionSource<bool>();
        protected TaskCompletionSource<bool> mapPageModelInitializationCompletionSource = new TaskCompletionSource<bool>();

        private VehicleMapPlugin vehicleMapPlugin;
        private GroupRideZoomToGroupMapPlugin groupRideZoomToGroupMapPlugin;
        private CheckInMessageMapPlugin checkInMessageMapPlugin;
        private TrackedRideMapPlugin trackedRideMapPlugin;
        private FollowModeMapPlugin followModeMapPlugin;

        private IMapPage mapPage;
        private MapPageModel mapPageModel;
        /// <summary>
        /// Set after both completion sources finish, so later ShowAndInitializeMap calls skip the
        /// wait.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Gates the Debug log lines written by ShowAndInitializeMap and both PropertyChanged
        /// handlers.
        /// </summary>
        private bool showDebugInfo;

        public MainMapController(
            IEntityTypeProcessorService entityTypeProcessorService,
            IEventHub eventHub,
            IThreadInvocationHelper threadHelper)
            : base(entityTypeProcessorService, eventHub)
        {
            this.threadHelper = threadHelper;
        }

        #region Base Map Controller overrides

        /// <summary>
        /// Each SelectOnMap and ShowActivityFeedItemOnMap override stops group zoom, then waits for
        /// the map tab to be active and initialized before the base class does the selection.
        /// </summary>
        public override async Task SelectOnMap(Event @event, IEnumerable<ModelBase> eventContent)
        {
            GroupRideZoomToGroupMapPlugin.StopZoomToGroup();

            await ShowAndInitializeMap();
            await base.SelectOnMap(@event, eventContent);
        }

        public override async Task SelectOnMap(ModelBase model, bool addDrawerAsChild = false)
        {
            GroupRideZoomToGroupMapPlugin.StopZoomToGroup();

            await ShowAndInitializeMap();
            await base.SelectOnMap(model, addDrawerAsChild);
        }

        public override async Task SelectOnMap(Type drawerType, object drawerArgs, string entityGuid, string overlayName, bool locateEntityOnMap = false, bool addDrawerAsChild = false)
        {
            GroupRideZoomToGroupMapPlugin.StopZoomToGroup();

            await ShowAndInitializeMap();
            await base.SelectOnMap(drawerType, drawerArgs, entityGuid, overlayName, locateEntityOnMap, addDrawerAsChild);
        }

        public override async Task ShowActivityFeedItemOnMap(ActivityFeedItem feedItem, IEnumerable<ModelBase> models = null)
        {
            GroupRideZoomToGroupMapPlugin.StopZoomToGroup();

            await ShowAndInitializeMap();
            await base.ShowActivityFeedItemOnMap(feedItem, models);
        }

        public override async Task ShowActivityFeedItemOnMap(ActivityItemDrawerViewModelArguments drawerArgs, bool addAsChild, ActivityFeedItem feedItem, IEnumerable<ModelBase> models = null)
        {
            GroupRideZoomToGroupMapPlugin.StopZoomToGroup();

            await ShowAndInitializeMap();
            await base.ShowActivityFeedItemOnMap(drawerArgs, addAsChild, feedItem, models);
        }

        #endregion

        #region IMapController implementation

        /// <summary>
        /// The handler unsubscribes after the first loaded notification; without this call the page
        /// completion source is never set and ShowAndInitializeMap waits indefinitely.
        /// </summary>
        public void SetMapPage(IMapPage mapPage)
        {
            this.mapPage = mapPage;
            mapPage.PropertyChanged += MapPage_PropertyChanged;
        }

        public void SetMapPageModel(MapPageModel mapPageModel)
        {
            this.mapPageModel = mapPageModel;
            mapPageModel.PropertyChanged += MapPageModel_PropertyChanged;
        }

        public async Task ShowMap()
        {
            await ShowAndInitializeMap();
        }

        /// <summary>
        /// Waits for the map first so the group zoom starts on an initialized map.
        /// </summary>
        public async Task ShowGroupOnMap()
        {
            await ShowAndInitializeMap();
            ZoomToGroup();
        }

        public async Task SelectActiveRideOnMap(RideRecording activeRide)
        {
            if (activeRide == null)
                return;

            GroupRideZoomToGroupMapPlugin.StopZoomToGroup();
            await ShowAndInitializeMap();
            TrackedRideMapPlugin.ShowActiveRideDrawer(activeRide);
        }

        public async Task ShowCheckInMessage(CheckInMessage message)
        {
            if (message == null)
                return;

            await ShowAndInitializeMap();
            CheckInMessageMapPlugin.ShowCheckInMessageDrawer(message);
        }

        /// <summary>
        /// With no vehicle, all vehicles are located; with one, that vehicle is selected and, only
        /// if it has a last recorded location, its location drawer is shown.
        /// </summary>
        public async Task LocateVehicles(Vehicle vehicle = null)
        {
            await ShowAndInitializeMap();

            FollowModeMapPlugin.TurnOffSnapToUserLocation();
            GroupRideZoomToGroupMapPlugin.StopZoomToGroup();

            if (vehicle == null)
                await VehicleMapPlugin.LocateVehicles();
            else
                VehicleMapPlugin.SelectVehicle(vehicle);
            
            // For a null vehicle the null-conditional yields null, so no drawer is opened.
            if (vehicle?.GetLastRecordedLocationIfExists() != null)
                DrawerMapPlugin.ShowDrawer(typeof(VehicleLocationDrawerViewModel), vehicle, addAsChild: false);
        }
        
        public void StopZoomToVehicle()
        {
            VehicleMapPlugin.MapPanned();
        }

        /// <summary>
        /// Unlike the other entry points this neither switches tabs nor waits for initialization;
        /// it clears the drawer and external content through the event hub, stops group zoom, and
        /// returns the follow-mode plugin's task.
        /// </summary>
        public Task LocateUser()
        {
            EventHub.Publish(new NavigateToMapItemDetailMessage(new NoTopDrawerViewModel()));
            EventHub.Publish(new HideExternalContentMessage());
            EventHub.Publish(new DoneWithDrawerMessage());

            GroupRideZoomToGroupMapPlugin.StopZoomToGroup();
            
            return FollowModeMapPlugin.LocateMeTapped();
        }

        public void ZoomToGroup()
        {
            GroupRideZoomToGroupMapPlugin.StartZoomToGroup();
        }

        /// <summary>
        /// Vehicle models open the vehicle location drawer; any other model falls back to the base
        /// mapping.
        /// </summary>
        protected override Type GetDrawerType(ModelBase model)
        {
            if (model is Vehicle)
                return typeof(VehicleLocationDrawerViewModel);
            
            return base.GetDrawerType(model);
        }
        
        #endregion

        /// <summary>
        /// If the mutex throws SafeMutexDeadlockException, a warning is logged and the method
        /// returns normally, so callers go on without the tab switch or initialization wait.
        /// </summary>
        private async Task ShowAndInitializeMap()
        {
            if (showDebugInfo) Log("\n\nShow And Initialize Map ... waiting for map lock...");

            var isLocked = false;

            try
            {
                isLocked = await safeMutex.WaitAsync();
                if (showDebugInfo) Log("\n\nShow And Initialize Map ... got map lock ... setting selected tab ...");

                // The tab is switched on every call, inside the lock and before the initialization
                // wait.
                MainTabsPageModel.SetActiveTab(TabType.Map);

                if (showDebugInfo) Log("\n\nShow And Initialize Map ... tab selected...");

                if (!isInitialized)
                {
                    if (showDebugInfo) Log("\n\nShow And Initialize Map ... not initialized yet ... waiting for page and model completion sources...");

                    // Don't proceed until both the page and page model have been initialized
                    await Task.WhenAll(mapPageInitializationCompletionSource.Task, mapPageModelInitializationCompletionSource.Task);

                    isInitialized = true;

                    if (showDebugInfo) Log("\n\nShow And Initialize Map ... done waiting for map page and model to initalize!");
                }
            }
            catch (SafeMutexDeadlockException ex)
            {
                // Swallowed rather than rethrown; isLocked is still false here, so the finally
                // block does not release.
                this.Log().Warn(ex, $"[SafeMutex] Deadlock encountered showing and initializing the map - this is already in progress; exiting.");
            }
            finally
            {
                // Release only a lock that was actually acquired, or the mutex count would go
                // wrong.
                if (isLocked)
                    safeMutex.Release();
            }

            if (showDebugInfo) Log("\n\nShow And Initialize Map ... released map lock and returning ...");
        }

        private void Log(string message) => this.Log().Debug(message);

        /// <summary>
        /// Acts only on IsLoaded or LazyInitializeState changes, and only when the page reports
        /// loaded; a cleared page reference reads as not loaded.
        /// </summary>
        private void MapPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var isLoaded = mapPage?.IsLoaded ?? false;

            if (showDebugInfo) Log($"\n\tMap Page property changed: {e.PropertyName} ... loaded: {isLoaded} ... checking for IsLoaded");

            if (e.PropertyName == nameof(mapPage.IsLoaded) || e.PropertyName == nameof(mapPage.LazyInitializeState))
            {
                if (isLoaded)
                {
                    if (mapPageModelInitializationCompletionSource != null)
                    {
                        if (showDebugInfo) Log($"\n\tMap Page now loaded ... notifying completion source");

                        mapPageInitializationCompletionSource.TrySetResult(true);
                    }

                    if (showDebugInfo) Log($"\n\tMap Page No Longer Needed ... unsubscribing from property changed event completely ...");

                    // Unsubscribing and clearing the page after the first loaded notification
                    // means SetResult runs at most once per SetMapPage call; a map page built
                    // later (the tabs are built again at sign-in) finds the source already set.
                    mapPage.PropertyChanged -= MapPage_PropertyChanged;
                    // Dropping the reference lets a later property change on this page read as not
                    // loaded.
                    mapPage = null;
                }
            }
        }

        private void MapPageModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IsLoaded is read through ILazyInitializeAsync before the property name is checked.
            var isLoaded = (mapPageModel as ILazyInitializeAsync).IsLoaded;

            if (showDebugInfo) Log($"\n\tMap Page Model property changed: {e.PropertyName} ... loaded: {isLoaded} ... checking for IsLoaded");

            if (e.PropertyName == nameof(mapPageModel.IsLoaded) || e.PropertyName == nameof(mapPageModel.LazyInitializeState))
            {
                if (isLoaded)
                {
                    if (showDebugInfo) Log($"\n\tMap Page Model now initalized ... notifying completion source");

                    mapPageModelInitializationCompletionSource.TrySetResult(true);

                    if (showDebugInfo) Log($"\n\tMap Page Model No Longer Needed ... unsubscribing from property changed event completely ...");

                    // Unsubscribing after the first loaded notification keeps SetResult from
                    // running a second time for this page model.
                    mapPageModel.PropertyChanged -= MapPageModel_PropertyChanged;
                    // Cleared after unsubscribing, so the controller keeps no hold on the page
                    // model once it is loaded.
                    mapPageModel = null;
                }
            }
        }
    }
}
