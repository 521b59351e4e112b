/*
 * Drives the map drawer that shows one planned ride. OnNavigatedTo loads the ride from a ride
 * object, shared-content arguments or a key, synchronizes it, and stores the key so that
 * repository-update messages can reload it later. The ride lives in the base Model and feeds the
 * numbered stop list, the read-only notes flag and the fly-by data. The action sheet leads to
 * editing, which opens a planning page, or to deleting. HandleDone ends the drawer: it removes the
 * event subscriptions made in the constructor and saves the ride if it is editable and changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Extensions;
using Acr.UserDialogs;
using DalleVik.Portable.Services.V2;
using IPlannedRideService = DalleVik.Portable.Services.V2.IPlannedRideService;
using DalleVik.Portable.Models.V2;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
using Xamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.Controls;
using DalleVik.Portable.Services;
using Splat;
using DalleVik.Portable.Services.Share;
using DalleVik.Portable.Synchronizer2;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.PageModels.MapTab.TopDrawerViewModel;
using System.Collections;
using System.Collections.ObjectModel;
using static DalleVik.Portable.TrailSystem;

namespace DalleVik.Portable.PageModels
{
    public class PlannedRideDrawerViewModel : FlyByTopDrawerViewModel, Splat.IEnableLogger, IDrawerWithNavigation
    {

        readonly IPlannedRideService plannedRideService;
        readonly ISynchronizer synchronizer;
        readonly IRidePlanningService ridePlanningService;
        readonly IRideTypeService rideTypeService;
        /// <summary>
        /// Key passed to plannedRideService.Get by SetPlannedRide. It is set in OnNavigatedTo and
        /// reused when a repository update reloads the ride.
        /// </summary>
        string guidKey;
        /// <summary>
        /// Tokens returned by the event hub subscriptions. HandleDone unsubscribes them and sets
        /// them to null, so a second call does not unsubscribe again.
        /// </summary>
        object metricsSubToken, repoSubToken;
        readonly string portalUrlIND = "planner.cruiser-brand.example";
        readonly string portalUrlSLG = "planner.roadster-brand.example";
        object parentModel;
        /// <summary>
        /// Filled by GetRouteStops with one entry per waypoint, including unnamed ones.
        /// ChildItemTappedCommand looks up the tapped stop here.
        /// </summary>
        ObservableCollection<RouteStopViewModel> routeStops = new ObservableCollection<RouteStopViewModel>();

        public PlannedRideDrawerViewModel(IPlannedRideService plannedRideService,
                                IExternalShareService shareService,
                                ISynchronizer synchronizer,
                                IAuthenticationService authenticationService,
                                IUserDialogs userDialogs,
                                IConfigurationService configurationService,
                                IVehicleDisplayService vehicleDisplayService,
                                IEventHub eventHub,
                                ITopDrawerNavigationService topDrawerNavigationService,
                                IFeatureService featureService,
                                INavigationService navigationService,
                                IRidePlanningService ridePlanningService,
                                IRideTypeService rideTypeService,
                                IThreadInvocationHelper threadHelper)
                : base(vehicleDisplayService, authenticationService, userDialogs, configurationService, shareService, eventHub, topDrawerNavigationService, featureService, navigationService, threadHelper)
        {

            this.plannedRideService = plannedRideService;
            this.synchronizer = synchronizer;
            this.ridePlanningService = ridePlanningService;
            this.rideTypeService = rideTypeService;

            if (metricsSubToken == null)
            {
                // Re-raising PlannedRide makes bindings that depend on the ride re-read it when
                // the metric setting message arrives.
                metricsSubToken = this.eventHub.SubscribeOnUiThread<UseMetricChangedMessage>((msg) =>
                {
                    RaisePropertyChanged(nameof(PlannedRide));
                });
            }

            if (repoSubToken == null)
            {
                // Any planned-ride repository update reloads the ride by guidKey. If the ride can
                // no longer be found, the drawer closes.
                repoSubToken = this.eventHub.SubscribeOnUiThread<RepositoryUpdatedMessage<PlannedRide>>(async (msg) =>
                {
                    await RefreshOrHideDrawer();
                });
            }

            // IsModelReadOnly treats the ride as read-only while Profile is null.
            LoadProfile();
        }

        public object ParentModel
        {
            get
            {
                return parentModel;
            }
            set
            {
                if (Object.Equals(parentModel, value))
                    return;
                parentModel = value;
                RaisePropertyChanged(nameof(ParentModel));
            }
        }

        /// <summary>
        /// Stored in the base Model. The setter also raises ShouldShowReadonlyNotes and
        /// PlannedRideStops, because both are computed from the ride and have no change
        /// notification of their own.
        /// </summary>
        public PlannedRide PlannedRide
        {
            get
            {
                return Model as PlannedRide;
            }

            set
            {
                if (Object.Equals(PlannedRide, value))
                    return;
                Model = value;
                RaisePropertyChanged(nameof(ShouldShowReadonlyNotes));
                RaisePropertyChanged(nameof(PlannedRideStops));
                RaisePropertyChanged(nameof(PlannedRide));
            }
        }

        public bool ShouldShowReadonlyNotes
        {
            get
            {
                return IsReadOnly && PlannedRide != null && !string.IsNullOrWhiteSpace(PlannedRide.Description);
            }
        }

        /// <summary>
        /// Each tuple is (number, waypoint name, ride color). Only waypoints with a non-null Name
        /// get an entry, so numbering skips unnamed ones: waypoints A, unnamed, B give (1, A) and
        /// (2, B). The color is the ride's own color, or the primary app color if the ride has
        /// none.
        /// </summary>
        public List<Tuple<int, string, Xamarin.Forms.Color>> PlannedRideStops
        {
            get
            {
                if (PlannedRide == null)
                {
                    return new List<Tuple<int, string, Xamarin.Forms.Color>>();
                }

                var count = 1;
                var waypoints = new List<Tuple<int, string, Xamarin.Forms.Color>>();
                var color = PlannedRide.Color.HasValue ? Color.FromHex(PlannedRide.Color.Value.ToColorString()) : ColorPalette.PrimaryAppColor;

                // A missing FeatureCollection or Waypoints yields an empty list. Each waypoint's
                // Properties must be of type PlannedRideFeatureWaypointProperties for the cast to
                // succeed.
                foreach (PlannedRideFeature waypoint in PlannedRide.FeatureCollection?.Waypoints ?? Enumerable.Empty<PlannedRideFeature>())
                {
                    var props = (PlannedRideFeatureWaypointProperties)waypoint.Properties;
                    var name = props.Name;
                    if (name != null)
                    {
                        waypoints.Add(new Tuple<int, string, Color>(count, name, color));
                        count++;
                    }
                }

                return waypoints;
            }
        }

        public ObservableCollection<RouteStopViewModel> RouteStops
        {
            get
            {
                return routeStops;
            }
            set
            {
                if (Object.Equals(RouteStops, value))
                    return;
                routeStops = value;
                RaisePropertyChanged(nameof(RouteStops));
            }
        }

        public string PortalPlanningUrl
        {
            get
            {
                // The portal host put into the text depends on AppSku. Any SKU other than IND or
                // SLG gets an empty string.
                if (AppConfig.AppSku == AppSku.IND)
                    return string.Format(StringResources.PlannedRideDetailViewPortalText, portalUrlIND);
                else if (AppConfig.AppSku == AppSku.SLG)
                    return string.Format(StringResources.PlannedRideDetailViewPortalText, portalUrlSLG);
                else
                    return string.Empty;
            }
        }

        public override async Task OnNavigatedTo(object parameter)
        {
            // A null parameter shows the load-error alert and closes the drawer.
            if (parameter == null)
            {
                await AlertUserOfError();
                await HandleDone();
            }
            else
            {
                // Drawer-navigation arguments are unwrapped first, so the inner parameter goes
                // through the same type checks below.
                if(parameter is ShowNavigationDrawerArguments)
                {
                    ParentModel = (parameter as ShowNavigationDrawerArguments).ParentEntity;
                    parameter = (parameter as ShowNavigationDrawerArguments).Parameter;
                }

                if (parameter is PlannedRide)
                {
                    // guidKey is taken from the passed ride so that later refreshes reload it
                    // through the service.
                    PlannedRide = parameter as PlannedRide;
                    guidKey = PlannedRide.GuidKey;
                    await synchronizer.Synchronize<PlannedRide>(PlannedRide, SyncType.CVC, false);
                }
                else if (parameter is SharedContentDrawerArguments)
                {
                    ProcessSharedContentArguments(parameter as SharedContentDrawerArguments);
                    ParentModel = ((SharedContentDrawerArguments)parameter).ParentModel;
                }
                else
                {
                    // Any other parameter is treated as a key through ToString. One example is the
                    // copy id published by SyncSavedExternalContent.
                    guidKey = parameter.ToString();
                    await SetPlannedRide();
                }

                // All three branches end up here, so a ride that failed to load from any source
                // raises the alert and closes the drawer.
                if (PlannedRide == null)
                {
                    await AlertUserOfError();
                    await HandleDone();
                }
            }

            // The menu command is set even after the error path has closed the drawer.
            SetPlannedRideShowMoreMenuCommand();
        }

        /// <summary>
        /// Synchronizes all planned rides and takes the first shared copy whose type is
        /// PlannedRide. It then selects that copy and opens a new drawer of this type with the copy
        /// id, which OnNavigatedTo loads as a key.
        /// </summary>
        public override async Task SyncSavedExternalContent(IEnumerable<ShareItemCopy> shareItemCopies)
        {
            await synchronizer.Synchronize<PlannedRide>(SyncType.CVC, false);
            var preview = shareItemCopies?.FirstOrDefault(s => s?.EntityType == EntityType.PlannedRide);

            if (preview != null)
            {
                eventHub.Publish(new EntitySelectedMessage(preview.CopyId.ToString(), nameof(PlannedRide), true));
                eventHub.Publish(new ShowMapDrawerMessage(drawerType: typeof(PlannedRideDrawerViewModel), drawerNavigationParameter: preview.CopyId));
            }
        }

        /// <summary>
        /// A new command object is built each time this property is read.
        /// </summary>
        public CommandEx ChildItemTappedCommand => new CommandEx(async (selectedPoint) =>
        {
            if (selectedPoint == null)
            {
                return;
            }

            // The stops are rebuilt from the current ride before the lookup, so the index matches
            // the current waypoint list.
            GetRouteStops();
            var stop = selectedPoint as Tuple<int, string, Xamarin.Forms.Color>;
            // The tapped row number counts only named waypoints, so the stop is found by its
            // position among the named route stops (see PlannedRideStops and GetRouteStops).
            var selectedStop = RouteStops.Where(x => ((PlannedRideFeatureWaypointProperties)x.CurrentWaypoint.Properties).Name != null).ElementAtOrDefault(stop.Item1 - 1);
            var wp = (PlannedRideFeatureWaypointProperties)selectedStop.CurrentWaypoint.Properties;
            ModelWithLocation wpModel = null;

            // A linked model is loaded only when the stop records an original id. Otherwise Model
            // stays null in the arguments.
            if (!String.IsNullOrEmpty(wp.OriginalId))
            {
                wpModel = await ridePlanningService.LoadModelForStop(wp.OriginalId, wp.OriginalType);
            }

            var arguments = new PlannedRideStopViewModelArguments { RouteStop = selectedStop, Model = wpModel };

            // The current ride is sent as the parent entity, and the stop drawer receives it as
            // its ParentModel.
            eventHub.Publish(new ShowMapDrawerMessage(drawerType: typeof(PlannedRideStopDrawerViewModel), drawerNavigationParameter: new ShowNavigationDrawerArguments(arguments, PlannedRide), true));
        });

        /// <summary>
        /// Edit appears only when ride planning is enabled. Delete and Cancel are always offered,
        /// and each choice records an analytics event before it acts.
        /// </summary>
        protected void SetPlannedRideShowMoreMenuCommand()
        {
            ShowMoreMenuCommand = new CommandEx(() =>
            {
                TagMapDrawerEvent(AnalyticsEventTags.MapPage.TapMapDrawerOptions);
                var config = new ActionSheetConfig
                {
                };

                if (featureService.IsRidePlanningEnabled())
                    config.Add(StringResources.ActionSheetEditPlannedRide, async () =>
                    {
                        TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "edit");
                        await EditPlannedRide();
                    });

                config.Add(StringResources.ActionSheetDeletePlannedRide, () =>
                {
                    TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "delete");
                    ConfirmDeletePlannedRide();
                });

                config.Add(StringResources.ActionSheetCancel, () =>
                {
                    TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "cancel");
                });

                DialogService.ActionSheet(config);
            });
        }

        /// <summary>
        /// Both subscriptions are removed before the save, so a repository update caused by this
        /// save does not re-enter RefreshOrHideDrawer.
        /// </summary>
        protected override async Task HandleDone()
        {
            await Task.Delay(0);
            IsClosing = true;
            if (metricsSubToken != null)
            {
                eventHub.Unsubscribe<UseMetricChangedMessage>(metricsSubToken);
                metricsSubToken = null;
            }

            if (repoSubToken != null)
            {
                eventHub.Unsubscribe<RepositoryUpdatedMessage<PlannedRide>>(repoSubToken);
                repoSubToken = null;
            }

            // A read-only drawer or one with no model stops here, so the save below runs only for
            // an editable ride.
            if (Model == null || IsReadOnly) return;

            if (PlannedRide != null && PlannedRide.IsChanged)
            {
                // IsChanged is cleared before the upsert, so the same changes are not saved twice.
                PlannedRide.IsChanged = false;
                await plannedRideService.Upsert(PlannedRide, true);
                // The saved ride is then synchronized on its own by its Guid.
                await synchronizer.Synchronize<PlannedRide>(PlannedRide.Guid, SyncType.CVC, false);
            }
        }

        /// <summary>
        /// A ride is editable only if its RiderId equals the profile's RiderId. A missing ride or
        /// missing profile counts as read-only.
        /// </summary>
        protected override bool IsModelReadOnly()
        {
            if (PlannedRide == null || Profile == null)
            {
                return true;
            }

            return PlannedRide.RiderId != Profile.RiderId;
        }

        protected override bool ShouldShowModelOnMap()
        {
            return PlannedRide != null && PlannedRide.ShouldShowOnMap;
        }

        protected override bool ShouldShowHideOption()
        {
            return true;
        }

        protected override async Task ToggleModelVisibility()
        {
            if (PlannedRide == null)
            {
                return;
            }

            // The temporary flag is set to match the new permanent value. The upsert passes false,
            // where HandleDone's save passes true.
            PlannedRide.ShouldShowOnMap = !PlannedRide.ShouldShowOnMap;
            PlannedRide.ShouldTemporarilyShowOnMap = PlannedRide.ShouldShowOnMap;
            RaisePropertyChanged("ShowOnMap");
            await plannedRideService.Upsert(PlannedRide, false);
        }

        /// <summary>
        /// The ride is saved and synchronized, then fetched again, because FlyByUrl is only read
        /// from that fetched copy. A missing response or URL is thrown as an error so that it ends
        /// in the Error state.
        /// </summary>
        protected override async Task LoadFlyBy()
        {
            try
            {
                FlyByState = AyvriState.Loading;
                await plannedRideService.Upsert(PlannedRide, false);
                await synchronizer.Synchronize<PlannedRide>(PlannedRide.Guid, SyncType.CVC, false);
                var response = await plannedRideService.Get(PlannedRide.Guid.ToString());

                if (response == null || String.IsNullOrEmpty(response.FlyByUrl))
                {
                    throw new Exception("ERROR: retrieved ride was null or incomplete.");
                }

                PlannedRide.FlyByUrl = response.FlyByUrl;
                FlyByState = AyvriState.Ready;
                OpenLinkInWebView(response.FlyByUrl);
            }
            catch (Exception e)
            {
                if (e is NetworkUnreachableException)
                {
                    // When the network is unreachable, the code waits 1.5 seconds before showing
                    // the Error state.
                    await Task.Delay(1500);
                }

                FlyByState = AyvriState.Error;
            }
        }

        protected override string GetFlyByTitle()
        {
            return PlannedRide?.Name ?? string.Empty;
        }

        protected override string GetFlyByUrl()
        {
            if (PlannedRide != null)
            {
                return PlannedRide.FlyByUrl;
            }

            return string.Empty;
        }

        protected void ConfirmDeletePlannedRide()
        {
            // DeletePlannedRide runs only if the user confirms in the dialog.
            ConfirmAction(StringResources.ActionSheetConfirm, StringResources.ActionSheetCancel, StringResources.ActionSheetTitleDeletePlannedRide, string.Empty, () =>
            {
                return DeletePlannedRide();
            });
        }

        async Task AlertUserOfError()
        {
            await DialogService.AlertAsync(GlobalAlert.PlannedRideLoadError.GetDisplayValue(), GlobalAlert.ErrorTitle.GetDisplayValue(), StringResources.OkString);
        }

        async Task RefreshOrHideDrawer()
        {
            // Reloads the ride by guidKey. A null result means the ride is gone, so the drawer
            // closes; otherwise bindings are refreshed.
            await SetPlannedRide();
            if (PlannedRide == null)
            {
                await HandleDone();
            }
            else
            {
                RaisePropertyChanged(nameof(PlannedRide));
            }
        }

        async Task SetPlannedRide()
        {
            // The service result is assigned even when it is null, so callers must check
            // PlannedRide afterwards.
            PlannedRide = await plannedRideService.Get(guidKey);

            if (PlannedRide != null)
            {
                Model = PlannedRide;
                // The sync flags are refreshed only when a ride was found.
                IsSyncableToVehicle = vehicleDisplayService.CanSyncToVehicle;
                HasSyncedToVehicle = PlannedRide.IsSyncedOnBothDevices;
            }
        }

        async Task DeletePlannedRide()
        {
            if (PlannedRide != null)
            {
                // The drawer closes before the delete runs. The ride is then cleared and all
                // planned rides are synchronized.
                CloseDrawerCommand.Execute(null);
                await plannedRideService.Delete(PlannedRide);
                PlannedRide = null;
                await synchronizer.Synchronize<PlannedRide>(SyncType.CVC, false);
            }
        }

        async Task EditPlannedRide()
        {
            try
            {
                // BeginEdit is called before either branch below, so both planning pages start
                // from a ride already in edit mode.
                PlannedRide.BeginEdit();

                var migrationTypeToUse = ridePlanningService.MigratePlannedRideToV2StructureIfNeeded(PlannedRide);
                // When the migration service returns true, the user is sent straight to the
                // mode-picking page, and the edit-mode setup below is skipped.
                if (migrationTypeToUse)
                {
                    await navigationService.NavigateToModal<TrailsLayerPageModel>(new SportVehiclePageModelArguments(RidePlanningType.PlanRide, PlannedRide), true);
                    return;
                }

                ridePlanningService.StartEditRidePlanningMode(PlannedRide, configurationService.CurrentConfiguration.SelectedTrailVehicleClass);
                var features = PlannedRide.FeatureCollection?.PlannedTrackFeature;
                // A saved RoutingTrailTypes value selects the routing map. The ride type is ORV,
                // or SNO when the saved vehicle performance profile is "Snow".
                if (((PlannedRideFeatureRouteProperties)features?.Properties)?.RoutingTrailTypes != null)
                {
                    //previously saved a routing mode, so use new maps
                    var editingAppSku = AppSku.ORV;
                    if (((PlannedRideFeatureRouteProperties)features.Properties).VehiclePerformanceProfile == "Snow")
                        editingAppSku = AppSku.SNO;

                    await rideTypeService.UpdateCurrentRideType(editingAppSku);
                    await navigationService.NavigateToModal<RidePlanningMapPageModel>(new RidePlanningModelArguments(rideType: editingAppSku), true);
                }
                else
                {
                    //no routing mode saved, so need to ask to select mode
                    await navigationService.NavigateToModal<TrailsLayerPageModel>(new SportVehiclePageModelArguments(RidePlanningType.PlanRide, PlannedRide), true);
                }
            }
            catch(Exception e)
            {
                // Any failure while starting the edit is logged with the ride's Guid and shown to
                // the user as an alert.
                this.Log().Error(e, $"Failed to edit planned ride ID: {PlannedRide.Guid}");
                string ERRORTITLE = StringResources.EditPlannedRideErrorTitle;
                string ERRORMESSAGE = StringResources.EditPlannedRideErrorMessage;
                DialogService.Alert(ERRORMESSAGE, ERRORTITLE);
            }
        }


        /// <summary>
        /// Builds one stop per waypoint, numbered from 1, with every waypoint counted. The second
        /// argument is false only for the last waypoint: three waypoints give true, true, false.
        /// Nothing changes if the ride or its FeatureCollection is null.
        /// </summary>
        void GetRouteStops()
        {
            if (PlannedRide != null && PlannedRide.FeatureCollection != null)
            {
                ObservableCollection<RouteStopViewModel> rts = new ObservableCollection<RouteStopViewModel>();
                IEnumerable<PlannedRideFeature> waypoints = PlannedRide.FeatureCollection.Waypoints;
                int waypointCount = waypoints.Count();
                Color color = PlannedRide.Color.HasValue ? Color.FromHex(PlannedRide.Color.Value.ToColorString()) : ColorPalette.PrimaryAppColor;
                int count = 0;
                foreach (PlannedRideFeature waypoint in waypoints)
                {
                    rts.Add(new RouteStopViewModel(waypoint,
                        (count != waypointCount - 1),
                        0,
                        false,
                        count + 1,
                        color,
                        null));
                    count++;
                }
                RouteStops = new ObservableCollection<RouteStopViewModel>(rts);
            }
        }
    }
}
