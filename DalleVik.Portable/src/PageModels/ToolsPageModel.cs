/*
 * Backs the map tools menu. It groups the map plugins passed on navigation into three sections and
 * exposes commands that leave the page for ride tracking, condition reports, ride planning,
 * waypoints, geofences and the trails layer. Most of these commands first await EnsureLoggedIn and
 * do nothing when it returns false. While the page is visible it follows NetworkChangedMessage and
 * DismissToolsPageMessage through tokens taken in OnAppearing and released in OnDisappearing. The
 * plugin array is kept so a ride type change can clear and rebuild the groups, because which
 * plugins show depends on the current ride type and on ride planning mode.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    using System.Diagnostics.CodeAnalysis;
    using DalleVik.Portable.Common.Events;
    using DalleVik.Portable.Extensions;
    using DalleVik.Portable.Models;
    using DalleVik.Portable.Models.Parameters;
    using DalleVik.Portable.Models.Units;
    using DalleVik.Portable.PageModels.MapTab.TopDrawerViewModel;
    using DalleVik.Portable.Services;
    using DalleVik.Portable.Services.Http;
    using static DalleVik.Portable.TrailSystem;

    [ExcludeFromCodeCoverage]
    public class ToolsPageModel : PageModelBase
    {
        private readonly IRideTypeService rideTypeService;
        private readonly IRidePlanningService ridePlanningService;
        private readonly IUserDialogs userDialogs;
        private IAuthenticationService authenticationService;
        private INetworkConnectivityService networkConnectivityService;
        private IRideService rideService;
        private IEventHub eventHub;
        private IFeatureService featureService;
        private INavigationService navigationService;
        private CommandEx reportConditionsCommand;
        private CommandEx createWaypointCommand;
        /// <summary>
        /// Both subscription tokens are non-null only between OnAppearing and OnDisappearing.
        /// </summary>
        private object networkChangedMessageToken;
        private object dismissToolsPageMessageToken;
        /// <summary>
        /// Set while a DismissToolsPageMessage is being handled; messages arriving meanwhile are
        /// dropped, not queued.
        /// </summary>
        private bool isBusy;
        /// <summary>
        /// Last plugin array received in OnNavigatingTo, kept so RideTypeService_RideTypeChanged
        /// can rebuild the groups; null until then.
        /// </summary>
        private MapPlugin[] storedMapPlugins;
        private bool isRideRecordingActive;
        /// <summary>
        /// Each AssignPlugins call appends three lists in section order: group one, group two, then
        /// all remaining plugins.
        /// </summary>
        private ObservableCollection<List<MapPlugin>> plugins = new ObservableCollection<List<MapPlugin>>();
        /// <summary>
        /// Assumed true until OnAppearing reads the actual connectivity.
        /// </summary>
        private bool hasConnectivity = true;

        public ToolsPageModel(
            IAuthenticationService authenticationService,
            INetworkConnectivityService networkConnectivityService,
            IRideTypeService rideTypeService,
            IRideService rideService,
            IEventHub eventHub,
            IFeatureService featureService,
            IRidePlanningService ridePlanningService,
            INavigationService navigationService,
            IUserDialogs userDialogs)
        {
            this.authenticationService = authenticationService;
            this.networkConnectivityService = networkConnectivityService;
            this.rideTypeService = rideTypeService;
            this.rideService = rideService;
            this.eventHub = eventHub;
            this.featureService = featureService;
            this.ridePlanningService = ridePlanningService;
            this.navigationService = navigationService;
            this.userDialogs = userDialogs;

            // Subscribed once for the page model's lifetime rather than per appearance, so ride
            // type changes are also handled while the page is hidden.
            this.rideTypeService.RideTypeChanged += this.RideTypeService_RideTypeChanged;
        }

        public CommandEx BackCommand
        {
            // A fresh command is built on every read; the page is left without animation.
            get => new CommandEx(() => this.navigationService.GoBack(animated: false));
        }

        public ObservableCollection<List<MapPlugin>> Plugins
        {
            get => this.plugins;
            set
            {
                // Equals here compares references, so assigning the same collection raises
                // nothing.
                if (Equals(this.Plugins, value))
                {
                    return;
                }

                this.plugins = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Rows act through their own tap commands; the getter is null so no row stays selected.
        /// </summary>
        public MapPlugin SelectedItem
        {
            get => null;
            // Raising on every set makes the bound list read back the null getter.
            set => this.RaisePropertyChanged();
        }

        /// <summary>
        /// Ride-type flags compare against the current ride type on each read, so nothing is cached
        /// here.
        /// </summary>
        public bool IsSnowMode => this.rideTypeService.CurrentRideType == AppSku.SNO;

        public bool IsOnRoad => this.rideTypeService.CurrentRideType == AppSku.IND || this.rideTypeService.CurrentRideType == AppSku.SLG;

        public bool IsTrailsRequired => this.featureService.IsTrailsLayerEnabled();

        public bool IsRidePlanningEnabled => this.featureService.IsRidePlanningEnabled();

        public bool IsRidePlanningMode => this.ridePlanningService.IsInRidePlanningMode;

        /// <summary>
        /// Exact inverse of ride planning mode.
        /// </summary>
        public bool AreTopButtonsVisible => !this.ridePlanningService.IsInRidePlanningMode;

        public bool HasConnectivity
        {
            get => this.hasConnectivity;
            set
            {
                if (this.hasConnectivity == value)
                {
                    return;
                }

                this.hasConnectivity = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsRideRecordingActive
        {
            get => this.isRideRecordingActive;
            // Only OnAppearing writes this, so it is a snapshot from the last time the page
            // appeared.
            private set
            {
                if (this.isRideRecordingActive == value)
                {
                    return;
                }

                this.isRideRecordingActive = value;
                this.RaisePropertyChanged();
            }
        }

        public CommandEx TrackRideCommand
        {
            get => new CommandEx(async () => await this.TrackRide());
        }

        /// <summary>
        /// This command and CreateWaypointCommand are created once and cached; the other commands
        /// are rebuilt on every read.
        /// </summary>
        public CommandEx ReportConditionsCommand => this.reportConditionsCommand ?? (this.reportConditionsCommand = new CommandEx(async () =>
        {
            var result = await this.authenticationService.EnsureLoggedIn(StringResources.GuestLoginToReportRidingConditions);
            if (result)
            {
                // The page is closed first, then the location selector and the tab bar are
                // requested through the event hub.
                await this.GoBack(animated: false);
                this.eventHub.Publish(new ShowRidingConditionsLocationSelectorMessage());
                this.eventHub.Publish(new TabBarMessage(TabBarMessageType.ShowTabBar));
            }
        }));

        public CommandEx PlanRideCommand => new CommandEx(async () =>
        {
            if (await this.authenticationService.EnsureLoggedIn(StringResources.GuestLoginToPlanRide))
            {
                // Closes the tools modal, then starts planning mode with a null argument before
                // the trails layer opens as a new modal for PlanRide.
                await this.navigationService.PopModal(animate: true);
                await this.ridePlanningService.StartRidePlanningMode(null);

                App.Localytics.TagEvent(
                    AnalyticsEventTags.MoreMenu.TapItem,
                    new Dictionary<string, string> { { "item name", "PlanRide" } });

                await this.navigationService.NavigateToModal<TrailsLayerPageModel>(new SportVehiclePageModelArguments(RidePlanningType.PlanRide), animated: true);
            }
        });

        public CommandEx CreateWaypointCommand => this.createWaypointCommand ?? (this.createWaypointCommand = new CommandEx(async () =>
        {
            var result = await authenticationService.EnsureLoggedIn(StringResources.GuestLoginToAddWaypoints);
            if (result)
            {
                await this.GoBack(animated: false);
                // The helper receives the event hub to open the paired waypoint-location top and
                // bottom drawers.
                PageNavigationHelper.NavigateToTopBottomMapDrawer<SetWaypointLocationTopDrawerViewModel, SetWaypointLocationBottomDrawerViewModel>(this.eventHub);
                this.eventHub.Publish(new TabBarMessage(TabBarMessageType.ShowTabBar));
            }
        }));

        public CommandEx AddGeofenceCommand => new CommandEx(async () =>
        {
            var result = await this.authenticationService.EnsureLoggedIn(StringResources.GuestLoginToAddAreas);
            if (result)
            {
                // Unlike the other commands, this one tags analytics before closing the page.
                App.Localytics.TagEvent(AnalyticsEventTags.AreasListPage.TapAddArea);
                await this.GoBack(animated: false);
                await this.NavigateToModal<GeofenceSelectionPageModel>(new GeofenceSelectionArguments(true), true);
            }
        });

        public CommandEx ShowTrailsLayerCommand => new CommandEx(async () =>
        {
            // No login check here, unlike the DismissToolsPageMessage path to the same page.
            await this.navigationService.NavigateTo<TrailsLayerPageModel>(new SportVehiclePageModelArguments(RidePlanningType.MapTools));
        });

        public override Task OnNavigatingTo(object parameter)
        {
            // Only ToolsPageModelArguments fill the plugin groups; any other parameter leaves
            // Plugins as it was.
            if (parameter is ToolsPageModelArguments args)
            {
                this.AssignPlugins(args.MapPlugins);
            }

            return base.OnNavigatingTo(parameter);
        }

        public override Task OnAppearing()
        {
            // Current values are read directly before subscribing, so the page is correct even if
            // no NetworkChangedMessage arrives.
            this.HasConnectivity = this.networkConnectivityService.CanMakeNetworkCall();
            this.IsRideRecordingActive = this.rideService.GetIsRecording();

            this.networkChangedMessageToken = this.eventHub.Subscribe<NetworkChangedMessage>(msg =>
            {
                // Each network change recomputes connectivity from the new access value.
                this.HasConnectivity = msg.NewAccess.CanMakeNetworkCall();
            });

            this.SubscribeToMessages();

            return base.OnAppearing();
        }

        public override Task OnDisappearing()
        {
            // Releasing both tokens here pairs with OnAppearing, so these messages are ignored
            // while the page is hidden.
            if (this.networkChangedMessageToken != null)
            {
                this.eventHub.Unsubscribe<NetworkChangedMessage>(this.networkChangedMessageToken);
                this.networkChangedMessageToken = null;
            }

            this.UnsubscribeFromMessages();

            return base.OnDisappearing();
        }

        private void AssignPlugins(MapPlugin[] mapPlugins)
        {
            // Each call appends three new groups without clearing Plugins;
            // RideTypeService_RideTypeChanged clears before calling again.
            List<MapPlugin> groupOne = new List<MapPlugin>();
            List<MapPlugin> groupTwo = new List<MapPlugin>();
            List<MapPlugin> groupThree = new List<MapPlugin>();

            this.storedMapPlugins = mapPlugins;

            // mapPlugins must not be null, since Where throws ArgumentNullException on a null
            // source; plugins that are not IMapMenuItemPlugin are dropped.
            var validPlugins = mapPlugins.Where(x => x is IMapMenuItemPlugin).ToList();
            if (validPlugins != null)
            {
                foreach (var mapPlugin in validPlugins)
                {
                    IMapMenuItemPlugin menuItemPlugin = mapPlugin as IMapMenuItemPlugin;

                    if (menuItemPlugin.GroupSection == 1)
                    {
                        // In SNO every section-one plugin is kept. Otherwise the two ORV-only
                        // types are kept only in ORV, and RidingConditionsMapPlugin and
                        // SnowDepthOverlayPlugin are dropped. Example: a TrailVisibilityMapPlugin
                        // is kept under SNO and ORV but dropped under IND.
                        if (rideTypeService.CurrentRideType == AppSku.SNO)
                        {
                            groupOne.Add(mapPlugin);
                        }
                        else if (mapPlugin.GetType() == typeof(PopularityHeatMapPlugin) || mapPlugin.GetType() == typeof(TrailVisibilityMapPlugin))          // Only show Popularity Heatmap and Trail Visiblity when in ORV mode.  
                        {
                            if (rideTypeService.CurrentRideType == AppSku.ORV)
                            {
                                groupOne.Add(mapPlugin);
                            }
                        }
                        else if (mapPlugin.GetType() != typeof(RidingConditionsMapPlugin) && mapPlugin.GetType() != typeof(SnowDepthOverlayPlugin))      // When not in snow mode, don't show Riding Conditions or Snow Depth layers. 
                        {
                            // Types are matched exactly with GetType, so a subclass of any listed
                            // plugin falls to this branch and is kept.
                            groupOne.Add(mapPlugin);
                        }
                    }
                    else if (menuItemPlugin.GroupSection == 2)
                    {
                        // In ride planning mode PlannedRideMapPlugin is left out of group two;
                        // outside it every section-two plugin is kept.
                        if (this.ridePlanningService.IsInRidePlanningMode)
                        {
                            if (mapPlugin.GetType() != typeof(PlannedRideMapPlugin))
                            {
                                groupTwo.Add(mapPlugin);
                            }
                        }
                        else
                        {
                            groupTwo.Add(mapPlugin);
                        }
                    }
                    else
                    {
                        // Any GroupSection other than 1 or 2, such as 0 or 3, goes to the third
                        // group.
                        groupThree.Add(mapPlugin);
                    }
                }
            }

            // All three groups are appended even when empty, keeping each section at a fixed
            // position.
            this.Plugins.Add(groupOne);
            this.Plugins.Add(groupTwo);
            this.Plugins.Add(groupThree);
        }

        private async Task TrackRide()
        {
            var result = await this.authenticationService.EnsureLoggedIn(StringResources.GuestLoginToTrackRides);
            if (result)
            {
                App.Localytics.TagEvent(AnalyticsEventTags.RecordingsPage.TapTrackRide);

                try
                {
                    // The page closes before recording starts, and recording starts only when not
                    // already running, so a tap during an active recording just returns to the
                    // map.
                    await this.GoBack(animated: false);

                    if (!this.rideService.GetIsRecording())
                    {
                        await this.rideService.StartRecording();
                    }

                    PageNavigationHelper.NavigateToMap(this.eventHub);
                }
                catch (UserReadyException ex)
                {
                    // A UserReadyException is shown as an alert with its own message and title; a
                    // PermissionDeniedException ends the action without any dialog.
                    await this.userDialogs.AlertAsync(ex.Message, ex.Title);
                }
                catch (PermissionDeniedException)
                {
                }
            }
        }

        private void SubscribeToMessages()
        {
            // The handler runs on the UI thread and checks isBusy before its first await, so
            // overlapping messages are dropped.
            this.dismissToolsPageMessageToken = this.eventHub.SubscribeOnUiThread<DismissToolsPageMessage>(async msg =>
            {
                if (this.isBusy)
                {
                    return;
                }

                this.isBusy = true;

                // GroupRide closes the page and switches tabs; Trails requires login and picks
                // Both or MapTools by planning mode; other types only toggle isBusy.
                if (msg.Type == NavigateToPageType.GroupRide)
                {
                    await this.navigationService.GoBack(animated: false);
                    this.eventHub.Publish(new NavigateToTabMessage(TabType.GroupRide));
                }
                else if (msg.Type == NavigateToPageType.Trails)
                {
                    var result = await this.authenticationService.EnsureLoggedIn(StringResources.GuestLoginToPlanRide);
                    if (result)
                    {
                        if (this.ridePlanningService.IsInRidePlanningMode)
                        {
                            await this.navigationService.NavigateTo<TrailsLayerPageModel>(new SportVehiclePageModelArguments(RidePlanningType.Both));
                        }
                        else
                        {
                            await this.navigationService.NavigateTo<TrailsLayerPageModel>(new SportVehiclePageModelArguments(RidePlanningType.MapTools));
                        }
                    }
                }

                // Reached after the awaits complete, reopening the handler for the next message.
                this.isBusy = false;
            });
        }
        
        private void RideTypeService_RideTypeChanged(object sender, AppSku newRideType)
        {
            this.RaisePropertyChanged(nameof(IsSnowMode));

            // Group one's filter depends on the ride type, so the stored plugins are regrouped;
            // before any plugins arrive there is nothing to rebuild.
            if (this.storedMapPlugins != null)
            {
                this.Plugins.Clear();
                AssignPlugins(this.storedMapPlugins);
            }
        }

        private void UnsubscribeFromMessages()
        {
            // Nulling the token keeps a second call from unsubscribing again.
            if (this.dismissToolsPageMessageToken != null)
            {
                this.eventHub.Unsubscribe<DismissToolsPageMessage>(this.dismissToolsPageMessageToken);
                this.dismissToolsPageMessageToken = null;
            }
        }
    }
}
