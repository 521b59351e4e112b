/*
 * Drives the map's top drawer for a single geofence area. It resolves the geofence from whichever
 * navigation parameter arrives, formats the area in the user's units, and builds an action sheet
 * for editing, setting vehicle speed limits and deleting. The constructor subscribes to
 * unit-change and geofence-repository messages. HandleDone removes both subscriptions and, for an
 * area the current rider may change, synchronizes it once more before the base closes the drawer.
 * If the geofence cannot be resolved, the drawer closes itself through HandleDone. Compatible
 * vehicles are recomputed from the garage on each navigation, keeping only those whose display
 * type has a known speed range.
 */
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.PageModels.MapTab.TopDrawerViewModel;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Share;
using DalleVik.Portable.Synchronizer2;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static DalleVik.Portable.AnalyticsEventTags;

namespace DalleVik.Portable.PageModels
{
    public class GeofenceDrawerViewModel : TopDrawerViewModel, IEnableLogger, IDrawerWithNavigation
    {

        #region injected properties

        /// <summary>
        /// Formats Geofence.Area for FormattedArea. It is built once in the constructor with the
        /// "0.#" format, so at most one decimal place is shown, in number-and-units display mode.
        /// </summary>
        private readonly IValueConverter areaConverter;
        private readonly IGeofenceService geofenceService;
        private readonly IGarageService garageService;
        private readonly ISynchronizer synchronizer;
        private readonly IUserDialogs dialogService;
        private readonly IB1DisplayTypeService displayTypeSpeedRangeService;
        private readonly MapPageModel mapPageModel;

        #endregion
        #region message tokens
        /// <summary>
        /// Kept so HandleDone can unsubscribe. Each token is set to null after unsubscribing, so a
        /// repeated HandleDone call skips it.
        /// </summary>
        private object metricMessageSubToken;
        private object repoUpdateMessageSubToken;
        #endregion

        /// <summary>
        /// Vehicles that can take a speed limit for this area. GetCompatibleVehicles replaces the
        /// list on each OnNavigatedTo, and it is null before the first navigation.
        /// </summary>
        private List<Vehicle> areaCompatibleVehicles;
        private object parentModel;
        /// <summary>
        /// Key that SetGeofence passes to the geofence service to look the area up again.
        /// </summary>
        private string guidKey;

        public GeofenceDrawerViewModel(IAuthenticationService authenticationService, IConfigurationService configurationService,
          IUserDialogs dialogService, IExternalShareService shareService, IEventHub eventHub, ITopDrawerNavigationService topDrawerNavigationService,
          IGeofenceService geofenceService, ISynchronizer synchronizer, IGarageService garageService,
          IB1DisplayTypeService displayTypeSpeedRangeService, MapPageModel mapPageModel, IFeatureService featureService,
          INavigationService navigationService, IThreadInvocationHelper threadHelper)
            : base(authenticationService, dialogService, configurationService, shareService, eventHub,
                  topDrawerNavigationService, featureService, navigationService, threadHelper)
        {
            this.dialogService = dialogService;
            this.geofenceService = geofenceService;
            this.synchronizer = synchronizer;
            this.garageService = garageService;
            this.displayTypeSpeedRangeService = displayTypeSpeedRangeService;
            this.mapPageModel = mapPageModel;

            areaConverter = new UserUnitsConverter(UserUnits.SqMiAndAcresOrSqKmAndHectaresOrSqFtAndSqMeters, "0.#", string.Empty, UserUnitsDisplay.NumberAndUnits);

            // A unit switch changes only the formatted text, so only FormattedArea is re-raised.
            metricMessageSubToken = this.eventHub.Subscribe<UseMetricChangedMessage>(msg =>
            {
                RaisePropertyChanged("FormattedArea");
            });
            // Any geofence repository update reloads the area by GuidKey on the UI thread, and
            // closes the drawer if the area no longer exists.
            repoUpdateMessageSubToken = this.eventHub.SubscribeOnUiThread<RepositoryUpdatedMessage<Geofence>>(async msg =>
            {
                await RefreshOrHideDrawer();
            });
            // IsModelReadOnly treats a missing Profile as read-only, so until a profile is present
            // the area cannot be edited, shared or hidden.
            LoadProfile();
        }

        #region properties

        public List<Vehicle> AreaCompatibleVehicles
        {
            get { return areaCompatibleVehicles;  }
            private set
            {
                // List does not override Equals, so this is a reference check: assigning a new
                // list raises a change even when its contents are identical.
                if (object.Equals(AreaCompatibleVehicles, value))
                {
                    return;
                }
                areaCompatibleVehicles = value;
                RaisePropertyChanged(nameof(AreaCompatibleVehicles));
            }
        }

        public object ParentModel
        {
            get { return parentModel; }
            set
            {
                if (object.Equals(parentModel, value))
                {
                    return;
                }
                parentModel = value;
                RaisePropertyChanged(nameof(ParentModel));
            }
        }

        public Geofence Geofence
        {
            // Typed view over the base Model. When Model holds another type or null, this returns
            // null.
            get { return Model as Geofence; }
            set
            {
                if (object.Equals(Geofence, value))
                {
                    return;
                }
                Model = value;
                // FormattedArea is computed from Geofence, so it must be re-raised whenever the
                // geofence changes.
                RaisePropertyChanged(nameof(FormattedArea));
                RaisePropertyChanged(nameof(Geofence));
            }
        }

        public string FormattedArea
        {
            get
            {
                // With no geofence set, a null area is passed to the converter, and the result is
                // cast straight to string.
                return (string)this.areaConverter.Convert(Geofence?.Area, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        #endregion

        /// <summary>
        /// Accepts several parameter shapes: a Geofence used directly; sharing arguments; a string
        /// key or a Guid looked up through the service; or navigation arguments that wrap either a
        /// Guid or a Geofence. Any other parameter leaves Geofence as it was.
        /// </summary>
        public override async Task OnNavigatedTo(object parameter)
        {
            if (parameter is Geofence g)
            {
                Geofence = g;
                GuidKey = g.GuidKey;
            }
            else if (parameter is SharedContentDrawerArguments ssda)
            {
                // This branch does not set Geofence itself, so the null check below closes the
                // drawer unless Model already holds a geofence.
                ProcessSharedContentArguments(ssda);
                ParentModel = ssda.ParentModel;
            }
            else if (parameter is string s)
            {
                GuidKey = s;
                await SetGeofence();
            }
            else if (parameter is ShowNavigationDrawerArguments args)
            {
                if (args.Parameter is Guid g2)
                {
                    // The Guid is converted to a string so the lookup uses the same key form as
                    // the string branch.
                    GuidKey = g2.ToString();
                    await SetGeofence();
                }
                else if (args.Parameter is Geofence g3)
                {
                    Geofence = g3;
                    GuidKey = g3.GuidKey;
                }
                ParentModel = args.ParentEntity;
            }

            // An unresolved geofence leaves nothing to show, so the drawer is closed. Execution
            // still continues through the remaining steps.
            if (Geofence == null)
            {
                await HandleDone();
            }
            // Recomputed on each navigation so that garage changes since the last open are picked
            // up.
            GetCompatibleVehicles();
            // Replaces the base ShowMoreMenuCommand with the geofence-specific menu.
            SetGeofenceShowMoreMenuCommand();
            await base.OnNavigatedTo(parameter);
        }

        /// <summary>
        /// Offers one action per compatible vehicle, labelled with its name or, when the name is
        /// empty, its combined year, make and model. Choosing a vehicle opens the geofence edit
        /// page modally for that vehicle and this area.
        /// </summary>
        public async Task DisplayCompatibleVehicles()
        {
            if (Geofence == null)
            {
                await HandleDone();
            }
            else
            {
                var cd = new ActionSheetConfig();
                foreach (var vehicle in AreaCompatibleVehicles)
                {
                    var vehicleName = !string.IsNullOrEmpty(vehicle.Name) ? vehicle.Name : vehicle.YearMakeModelCombined;
                    cd.Add(vehicleName, async () =>
                    {
                        TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "vehicle speedlimit");
                        var msg = new EditGeofenceArguments(vehicle, null, Geofence);
                        await mapPageModel.NavigateToModal<GeofenceEditPageModel>(msg);
                    });
                }
                cd.Add(StringResources.CancelText, () =>
                {
                    TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "speed limit cancel");
                });
                dialogService.ActionSheet(cd);
            }
        }

        #region commands

        /// <summary>
        /// The sheet is assembled each time the command runs, so it reflects the current vehicle
        /// list. Edit, Delete and Cancel always appear. Set Speed Limits is added when more than
        /// one vehicle qualifies, Set Speed Limit when exactly one does, and neither when the list
        /// is null or empty.
        /// </summary>
        protected void SetGeofenceShowMoreMenuCommand()
        {
            ShowMoreMenuCommand = new CommandEx(() =>
            {
                TagMapDrawerEvent(AnalyticsEventTags.MapPage.TapMapDrawerOptions);
                var cd = new ActionSheetConfig();
                cd.Add(StringResources.EditArea, async () =>
                {
                    TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "edit");
                    await ContextItemEdit();
                });
                if (AreaCompatibleVehicles != null && AreaCompatibleVehicles.Any())
                {
                    if (AreaCompatibleVehicles.Count > 1)
                    {
                        cd.Add(StringResources.SetSpeedLimits, async () =>
                        {
                            TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "speedlimits");
                            await DisplayCompatibleVehicles();
                        });
                    }
                    else
                    {
                        cd.Add(StringResources.SetSpeedLimit, async () =>
                        {
                            TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "speedlimit");
                            await NavigateToEditPage();
                        });
                    }
                }
                cd.Add(StringResources.DeleteText, async () =>
                {
                    TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "delete");
                    await ContextItemDelete();
                });
                cd.Add(StringResources.CancelText, () =>
                {
                    TagMapDrawerEvent(AnalyticsEventTags.MapPage.SelectMapDrawerOptions, "item chosen", "cancel");
                });

                dialogService.ActionSheet(cd);
            });
        }

        #endregion

        #region closing
        /// <summary>
        /// The ordinal comparison skips the change notification when the same key is assigned
        /// again.
        /// </summary>
        protected string GuidKey
        {
            get { return guidKey; }
            set
            {
                if (string.Equals(guidKey, value, StringComparison.Ordinal))
                {
                    return;
                }
                guidKey = value;
                RaisePropertyChanged(nameof(GuidKey));
            }
        }

        /// <summary>
        /// Hide and share are offered only for areas this rider may change, while save is offered
        /// only for read-only areas, such as one owned by another rider.
        /// </summary>
        protected override bool ShouldShowHideOption() => !IsModelReadOnly();
        protected override bool IsModelShareable() => !IsModelReadOnly();
        protected override bool IsModelSaveable() => IsModelReadOnly();

        protected override Task HandleDone()
        {
            if (metricMessageSubToken != null)
            {
                eventHub.Unsubscribe<UseMetricChangedMessage>(metricMessageSubToken);
                metricMessageSubToken = null;
            }
            if (repoUpdateMessageSubToken != null)
            {
                eventHub.Unsubscribe<RepositoryUpdatedMessage<Geofence>>(repoUpdateMessageSubToken);
                repoUpdateMessageSubToken = null;
            }
            // Read-only areas are never synchronized. With no geofence, IsModelReadOnly returns
            // true, so Synchronize never receives a null area from here.
            if (!IsModelReadOnly())
            {
                // do a final save when ending edit for this geofence
                synchronizer.Synchronize(this.Geofence, SyncType.CVC, false);
            }
            return base.HandleDone();
        }

        /// <summary>
        /// Reports the area as not shown when there is no geofence.
        /// </summary>
        protected override bool ShouldShowModelOnMap() => Geofence != null && Geofence.ShouldShowOnMap;

        /// <summary>
        /// Flips the map visibility flag and raises ShowOnMap before the save completes, then
        /// persists the geofence through the service.
        /// </summary>
        protected override async Task ToggleModelVisibility()
        {
            if (Geofence == null)
            {
                return;
            }
            Geofence.ShouldShowOnMap = !Geofence.ShouldShowOnMap;
            RaisePropertyChanged(nameof(ShowOnMap));
            await geofenceService.SaveGeofence(Geofence);
        }

        /// <summary>
        /// Starts as read-only and clears that only when both a geofence and a profile exist. An
        /// area with no RiderId is editable; otherwise it is editable only when Profile.RiderId
        /// equals the area's RiderId. An area owned by one rider, viewed under another rider's
        /// profile, stays read-only.
        /// </summary>
        protected override bool IsModelReadOnly()
        {
            var isReadOnly = true;
            if (Geofence != null && Profile != null)
            {
                if (Geofence.RiderId == null)
                {
                    isReadOnly = false;
                }
                else if (Geofence.RiderId != null && Profile != null)
                {
                    isReadOnly = Profile.RiderId != Geofence.RiderId;
                }
            }
            return isReadOnly;
        }

        #region contextual items

        /// <summary>
        /// Editing is handed off by publishing an EditMapEntityMessage instead of navigating from
        /// here.
        /// </summary>
        protected async Task ContextItemEdit()
        {
            if (Geofence == null)
            {
                await HandleDone();
            }
            else
            {
                eventHub.Publish(new EditMapEntityMessage<Geofence>(Geofence));
            }
        }

        /// <summary>
        /// Uses the first compatible vehicle. The menu offers this path only when exactly one
        /// vehicle qualifies.
        /// </summary>
        protected async Task NavigateToEditPage()
        {
            if (Geofence == null)
            {
                await HandleDone();
            }
            else
            {
                var arguments = new EditGeofenceArguments(this.AreaCompatibleVehicles[0], null, Geofence);
                await mapPageModel.NavigateToModal<GeofenceEditPageModel>(arguments);
            }
        }

        /// <summary>
        /// Every path asks for confirmation before ExecuteDelete runs. If any compatible vehicle
        /// lists this geofence's Guid in its youth geofence data, the warning with an explanatory
        /// message is shown once and the method returns. Otherwise, with or without vehicles, the
        /// title-only confirmation is shown.
        /// </summary>
        protected async Task ContextItemDelete()
        {
            if (Geofence == null)
            {
                await HandleDone();
            }
            else if (this.AreaCompatibleVehicles.Count > 0)
            {
                foreach (var vehicle in this.AreaCompatibleVehicles)
                {
                    // Missing integration properties or missing youth data count as no link to
                    // this area.
                    if (vehicle.VehicleIntegrationProperties?.YouthGeofenceData?.Any(ygd => ygd.GeofenceId == Geofence.Guid) ?? false)
                    {
                        ConfirmAction(StringResources.ActionSheetConfirm, StringResources.ActionSheetCancel, StringResources.ActionSheetTitleDeleteAreaWithGeofence, StringResources.ActionSheetMessageDeleteAreaWithGeofence, async () =>
                        {
                            await this.ExecuteDelete();
                        });
                        return;
                    }
                }
                ConfirmAction(StringResources.ActionSheetConfirm, StringResources.ActionSheetCancel, StringResources.ActionSheetTitleDeleteArea, string.Empty, async () =>
                {
                    await this.ExecuteDelete();
                });
            }
            else
            {
                ConfirmAction(StringResources.ActionSheetConfirm, StringResources.ActionSheetCancel, StringResources.ActionSheetTitleDeleteArea, string.Empty, async () =>
                {
                    await this.ExecuteDelete();
                    return;
                });
            }
        }

        #endregion

        /// <summary>
        /// Runs after a repository update. Geofence is raised explicitly because its setter returns
        /// early when the reloaded value equals the current one, and bindings would otherwise not
        /// refresh.
        /// </summary>
        private async Task RefreshOrHideDrawer()
        {
            await SetGeofence();
            if (Geofence == null)
            {
                await HandleDone();
            }
            else
            {
                RaisePropertyChanged("Geofence");
            }
        }

        #endregion
        /// <summary>
        /// A null result clears Model through the Geofence setter, which the callers then detect.
        /// </summary>
        private async Task SetGeofence() => Geofence = await geofenceService.GetGeofence(GuidKey, false);

        /// <summary>
        /// A fresh list is assigned first, so the setter raises a change once. The Add calls that
        /// follow raise nothing.
        /// </summary>
        private void GetCompatibleVehicles()
        {
            AreaCompatibleVehicles = new List<Vehicle>();
            var vehicles = garageService.GarageMembers.OfType<Vehicle>();
            if (vehicles.Any())
            {
                foreach (var vehicle in vehicles.ToList())
                {
                    // A vehicle qualifies only if it has a DisplayType and that type is a key in
                    // the mph speed-range table.
                    if (vehicle.DisplayType != null && displayTypeSpeedRangeService.DisplayTypeSpeedRangesInMph.ContainsKey(vehicle.DisplayType))
                    {
                        this.AreaCompatibleVehicles.Add(vehicle);
                    }
                }
            }
        }

        /// <summary>
        /// The drawer close is triggered first, the geofence is then deleted through the service,
        /// and Model is cleared last so the delete still receives the geofence.
        /// </summary>
        private async Task ExecuteDelete()
        {
            CloseDrawerCommand.Execute(null);
            await geofenceService.DeleteGeofence(Geofence);
            Model = null;
        }
    }
}
