/*
 * Backs a page where the user picks which trail layer and vehicle class to show on the map, and
 * optionally which road types to include, before map tools or ride planning start. The constructor
 * and OnAppearing build two lists of Trail objects: vehicle-class trails, with one selected at a
 * time, and footer trails that toggle on and off. Both are built from the persisted satellite
 * preference, and the saved selection is then restored onto them. OnNavigatingTo takes the flow
 * type and any planned ride from the navigation argument. OnDisappearing writes the choices back
 * to the trail visibility service, the persisted settings and the ride planning service. The
 * footer toggles change ridePlanningService.SelectedDesignatedTrailTypes directly, so that
 * collection is state shared with the ride planning flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Pages;
using static DalleVik.Portable.TrailSystem;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Map;
using DalleVik.Portable.Models.V2;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;

namespace DalleVik.Portable.PageModels
{
    public class TrailsLayerPageModel : PageModelBase, INoAnimationOnTransition
    {
        private readonly IRideTypeService rideTypeService;
        private readonly INavigationService navigationService;

        private readonly ITrailVisibilityService trailVisibilityService;

        private readonly IRidePlanningService ridePlanningService;
        private readonly IConfigurationService configurationService;

        /// <summary>
        /// Mirrors the persisted satellite preference; GenerateTrails compares the two to decide
        /// whether the trail lists must be rebuilt with different imagery.
        /// </summary>
        private bool _isSatelliteEnabled;
        /// <summary>
        /// GenerateTrails clears and refills this same list in place, so the property setter's
        /// equality check never fires for those changes and a change notification is raised by hand
        /// there.
        /// </summary>
        private List<Trail> _vehicleClassTrails = new List<Trail>();
        /// <summary>
        /// Replaced with a new list on each rebuild, unlike the vehicle-class list.
        /// </summary>
        private List<Trail> _footerTrails = new List<Trail>();
        /// <summary>
        /// Starts at NONE, so the first SetSelectedAppSku call with ORV or SNO always gets past its
        /// early return.
        /// </summary>
        private AppSku _selectedAppSku = AppSku.NONE;
        private Trail _selectedTrail;
        private readonly IFeatureService featureService;
        /// <summary>
        /// These three handles are fetched in GenerateTrails and written back in
        /// UpdateOpacityForTrails, so they must be loaded before the page disappears.
        /// </summary>
        private IPersisted<bool> designatedPavedVisible;
        private IPersisted<bool> designatedUnpavedVisible;
        private IPersisted<bool> unmaintainedVisible;
        /// <summary>
        /// When this is non-null, Next edits this ride instead of starting a new plan, and the
        /// header switches to the edit label.
        /// </summary>
        private PlannedRide plannedRideToEdit;

        public TrailsLayerPageModel(IRideTypeService rideTypeService,
            IConfigurationService configurationService,
            INavigationService navigationService,
            IFeatureService featureService,
            ITrailVisibilityService trailVisibilityService,
            IRidePlanningService ridePlanningService)
        {
            this.rideTypeService = rideTypeService;
            this.configurationService = configurationService;
            this.navigationService = navigationService;
            this.featureService = featureService;
            this.trailVisibilityService = trailVisibilityService;
            this.ridePlanningService = ridePlanningService;
            // Blocks until the first build finishes, with initialize true. The field defaults to
            // false, so without the flag a stored preference of false would skip the build and
            // leave both lists empty.
            Task.Run(() => GenerateTrails(true)).Wait();
        }


        public List<Trail> VehicleClassTrails
        {
            get => _vehicleClassTrails;
            protected set
            {
                // List does not override Equals, so this is a reference check: assigning the same
                // list instance does nothing.
                if (Equals(VehicleClassTrails, value))
                {
                    return;
                }

                _vehicleClassTrails = value;
                // Each read of a command property builds a new CommandEx, so raising its name
                // makes bindings fetch one that sees the new list.
                RaisePropertyChanged(nameof(SelectedTrailCommand));
                RaisePropertyChanged(nameof(VehicleClassTrails));
            }
        }

        public List<Trail> FooterTrails
        {
            get => _footerTrails;
            protected set
            {
                if (Equals(FooterTrails, value))
                {
                    return;
                }

                _footerTrails = value;
                RaisePropertyChanged(nameof(SelectedFooterTrailCommand));
                RaisePropertyChanged(nameof(FooterTrails));
            }
        }

        public PlannedRide PlannedRideToEdit
        {
            get => plannedRideToEdit;
            private set
            {
                if (Equals(plannedRideToEdit, value))
                {
                    return;
                }

                plannedRideToEdit = value;
                // HeaderLabelText is computed from this property, so it is notified here too.
                RaisePropertyChanged(nameof(HeaderLabelText));
                RaisePropertyChanged(nameof(PlannedRideToEdit));
            }
        }

        /// <summary>
        /// Changed only through SetSelectedAppSku, which also updates the ride type service.
        /// </summary>
        public AppSku SelectedAppSku
        {
            get => _selectedAppSku;
            private set
            {
                if (_selectedAppSku == value)
                {
                    return;
                }
                _selectedAppSku = value;
                RaisePropertyChanged(nameof(SelectedAppSku));
            }
        }

        public Trail SelectedTrail
        {
            get => _selectedTrail;
            // SetSelectedTrail sets the IsSelected and opacity flags around this setter; assigning
            // it alone changes neither.
            private set
            {
                if (Equals(_selectedTrail, value))
                {
                    return;
                }

                _selectedTrail = value;
                // NextCommand's can-execute depends on a selection, so bindings are told to fetch
                // a fresh command.
                RaisePropertyChanged(nameof(NextCommand));
                RaisePropertyChanged(nameof(SelectedTrailCommand));
                RaisePropertyChanged(nameof(SelectedTrail));
            }
        }

        public bool IsSatelliteEnabled
        {
            get { return _isSatelliteEnabled; }
            set
            {
                if (_isSatelliteEnabled == value)
                {
                    return;
                }

                _isSatelliteEnabled = value;
                RaisePropertyChanged(nameof(IsSatelliteEnabled));
            }
        }

        private RidePlanningType ridePlanningMode;

        /// <summary>
        /// Set from the navigation flow type. PlanRide makes OnAppearing restore the selection from
        /// the ride planning service, and Both makes OnDisappearing refresh routing types.
        /// </summary>
        public RidePlanningType RidePlanningMode
        {
            get => ridePlanningMode;
            set
            {
                if (ridePlanningMode == value)
                {
                    return;
                }

                ridePlanningMode = value;
                RaisePropertyChanged(nameof(RidePlanningMode));
            }
        }

        /// <summary>
        /// Asked of the feature service on every read rather than cached.
        /// </summary>
        public bool IsRidePlanningEnabled => featureService.IsRidePlanningEnabled();

        private bool trailsAreVisible;

        public bool TrailsAreVisible
        {
            get => trailsAreVisible;
            set
            {
                if (trailsAreVisible == value)
                {
                    return;
                }

                trailsAreVisible = value;
                // The new value is pushed to the visibility service before listeners are told.
                // Because the field starts false, restoring a persisted false value returns early
                // and never calls the service.
                OnSwitchOnChanged();
                RaisePropertyChanged(nameof(TrailsAreVisible));
            }
        }

        private string title;

        public string Title
        {
            get => title;
            set
            {
                // Ordinal comparison, so titles that differ only in case or culture still count as
                // a change.
                if (string.Equals(title, value, StringComparison.Ordinal))
                {
                    return;
                }

                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string HeaderLabelText => PlannedRideToEdit != null ? StringResources.SportSelectorHeaderEditLabel : StringResources.SportSelectorHeaderLabel;

        /// <summary>
        /// Each read returns a new command that can run only while a trail is selected.
        /// </summary>
        public CommandEx NextCommand =>
            new CommandEx(async () =>
                {
                    // refresh current ride type
                    await rideTypeService.UpdateCurrentRideType(SelectedAppSku);

                    // A null planned ride means a new plan; otherwise the existing ride is
                    // reopened for editing with the chosen vehicle class, which may be null.
                    if (PlannedRideToEdit == null)
                    {
                        await ridePlanningService.StartRidePlanningMode(SelectedTrail?.VehicleClassCode);
                    }
                    else
                    {
                        ridePlanningService.StartEditRidePlanningMode(PlannedRideToEdit, SelectedTrail?.VehicleClassCode);
                    }

                    await navigationService.NavigateTo<RidePlanningMapPageModel>(new RidePlanningModelArguments(SelectedAppSku));
                },
                () => SelectedTrail != null);

        public CommandEx CancelCommand =>
            new CommandEx(async () =>
            {
                // Leaves planning mode only if it is active, so Cancel also works from the plain
                // map tools flow.
                if (ridePlanningService.IsInRidePlanningMode)
                {
                    ridePlanningService.LeaveRidePlanningMode();
                }

                // Navigates back, passing this page model's name and false.
                await navigationService.GoBack(nameof(TrailsLayerPageModel), false);
            });

        public CommandEx OffRoadTrailLayerCommand =>
            new CommandEx(async parameter => { await SetSelectedAppSku(AppSku.ORV, true); });

        public CommandEx SnowTrailLayerCommand =>
            new CommandEx(async parameter => { await SetSelectedAppSku(AppSku.SNO, true); });

        public CommandEx SelectedTrailCommand => new CommandEx(param =>
        {
            // Ignores bound parameters that are not Trail objects, and taps on the trail that is
            // already selected.
            if (!(param is Trail trail))
            {
                return;
            }

            if (trail == SelectedTrail)
            {
                return;
            }

            SetSelectedTrail(trail);
        });

        /// <summary>
        /// Each tap toggles the footer trail; see SetSelectedFooterTrail for the rule on the Closed
        /// entry.
        /// </summary>
        public CommandEx SelectedFooterTrailCommand => new CommandEx(param =>
        {
            if (!(param is Trail trail))
            {
                return;
            }

            SetSelectedFooterTrail(trail);
        });

        public override async Task OnDisappearing()
        {
            // Runs first so that map opacity and the three persisted footer flags reflect the
            // final toggles.
            UpdateOpacityForTrails();

            // Only off-road selections are saved as the preferred vehicle class; a snow selection
            // leaves the stored value unchanged.
            if (SelectedTrail != null && SelectedAppSku == AppSku.ORV)
            {
                var selectedTrailVehicleClass =
                    await configurationService.GetPersistedProperty<TrailSystemVehicleClass>(nameof(configurationService.CurrentConfiguration.SelectedTrailVehicleClass));
                // FetchAndSetPersistedTrailPreferences reads this value back through
                // CurrentConfiguration.SelectedTrailVehicleClass to restore the selection.
                selectedTrailVehicleClass.Value = SelectedTrail.VehicleClassCode;
            }

            if (ridePlanningService.IsInRidePlanningMode)
            {
                // Becomes null when no trail is selected.
                ridePlanningService.SelectedVehicleClass = SelectedTrail?.VehicleClassCode;

                if (RidePlanningMode == RidePlanningType.Both)
                {
                    ridePlanningService.UpdateVehicleTypeAndTrailTypesForRouting();
                }
            }

            await base.OnDisappearing();
        }

        public override async Task OnAppearing()
        {
            // The lists must be rebuilt before the restore, because the restore looks trails up in
            // them by vehicle class code.
            await GenerateTrails();
            await FetchAndSetPersistedTrailPreferences();

            NextCommand.ChangeCanExecute();

            await base.OnAppearing();
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // Mode, title and the ride to edit change only for this argument type, and only with
            // ride planning enabled; other arguments keep the earlier values.
            if (parameter is SportVehiclePageModelArguments)
            {
                if (IsRidePlanningEnabled)
                {
                    var sportVehicleSettings = parameter as SportVehiclePageModelArguments;

                    // A flow type outside these three cases leaves mode and title unchanged,
                    // though PlannedRideToEdit is still assigned below.
                    switch (sportVehicleSettings.FlowType)
                    {
                        case RidePlanningType.MapTools:
                            RidePlanningMode = RidePlanningType.MapTools;
                            Title = StringResources.TrailsLayerPageTitle;
                            break;

                        case RidePlanningType.PlanRide:
                            RidePlanningMode = RidePlanningType.PlanRide;
                            Title = StringResources.VehicleTypePageTitle;
                            break;

                        case RidePlanningType.Both:
                            RidePlanningMode = RidePlanningType.Both;
                            Title = StringResources.TrailsLayerPageTitle;
                            break;
                    }
                    PlannedRideToEdit = sportVehicleSettings.PlannedRideToEdit;
                }
            }

            // Syncs the page to the service's current ride type without picking a trail; the trail
            // is chosen in OnAppearing.
            await SetSelectedAppSku(rideTypeService.CurrentRideType);

            NextCommand.ChangeCanExecute();

            await base.OnNavigatingTo(parameter);
        }

        /// <summary>
        /// Does nothing when the SKU is unchanged. For example, on ORV with no selection,
        /// SnowTrailLayerCommand sets SNO, updates the service and, since setTrail is true, selects
        /// the first SNO trail in VehicleClassTrails.
        /// </summary>
        protected async Task SetSelectedAppSku(AppSku appSku, bool setTrail = false)
        {
            if (SelectedAppSku == appSku)
                return;

            SelectedAppSku = appSku;
            RaisePropertyChanged(nameof(SelectedAppSku));

            RaisePropertyChanged(nameof(VehicleClassTrails));
            await rideTypeService.UpdateCurrentRideType(appSku);
            if (setTrail)
            {
                // A trail already selected under a real SKU is kept even if it belongs to the
                // other layer.
                if (SelectedTrail == null || SelectedTrail.AppSku == AppSku.NONE)
                {
                    SetSelectedTrail(VehicleClassTrails?.FirstOrDefault(a =>
                        a.AppSku == appSku));
                }
            }

            NextCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Keeps at most one vehicle-class trail marked selected and sets the opacity flags around
        /// it. Passing null clears the current selection; passing a trail with the same code as the
        /// current one does nothing.
        /// </summary>
        protected void SetSelectedTrail(Trail trail)
        {
            // Compares codes rather than instances, so a fresh Trail from GetTrail counts as the
            // same choice. If both sides are null, the method returns here.
            if (SelectedTrail?.VehicleClassCode == trail?.VehicleClassCode)
            {
                // No change from the current selection... Do nothing...
                return;
            }

            if (SelectedTrail != null)
            {
                SelectedTrail.IsSelected = false;
                SelectedTrail.OpacityValue = Trail.TrailOpacityValue.Default;

                // Trails for larger vehicle classes were dimmed to Partial when this one was
                // chosen, so they go back to Default.
                foreach (var largerTrail in SelectedTrail.LargerTrailVehicleClasses)
                {
                    var currentLargerTrail = VehicleClassTrails?.FirstOrDefault(a =>
                        a.VehicleClassCode == largerTrail);

                    if (currentLargerTrail != null)
                    {
                        currentLargerTrail.OpacityValue = Trail.TrailOpacityValue.Default;
                    }
                }

                // A snow selection marks every SNO trail as selected, so the whole group is
                // cleared together.
                if (SelectedTrail.AppSku == AppSku.SNO && VehicleClassTrails != null)
                {
                    foreach (var trl in VehicleClassTrails.Where(a => a.AppSku == AppSku.SNO))
                    {
                        trl.IsSelected = false;
                        trl.OpacityValue = Trail.TrailOpacityValue.Default;
                    }
                }

                SelectedTrail = null;
            }

            if (trail != null)
            {
                // The incoming trail may be a new instance, so the matching instance in
                // VehicleClassTrails is used. If the trail is off-road but not of the current ride
                // type, the stored preferred class replaces the passed code.
                var newTrail = trail.AppSku == rideTypeService.CurrentRideType ? VehicleClassTrails?.FirstOrDefault(a => a.VehicleClassCode == trail.VehicleClassCode)
                    : (trail.AppSku == AppSku.ORV ?
                          VehicleClassTrails?.FirstOrDefault(a => a.VehicleClassCode == configurationService.CurrentConfiguration.SelectedTrailVehicleClass)
                        : VehicleClassTrails?.FirstOrDefault(a => a.VehicleClassCode == trail.VehicleClassCode));

                // A trail with SKU NONE selects the SNO group instead: the first SNO trail becomes
                // SelectedTrail, and every SNO trail is marked selected at Partial opacity.
                if (newTrail.AppSku == AppSku.NONE)
                {
                    SelectedTrail = VehicleClassTrails?.FirstOrDefault(a => a.AppSku == AppSku.SNO);

                    foreach (var trl in VehicleClassTrails?.Where(a => a.AppSku == AppSku.SNO))
                    {
                        trl.IsSelected = true;
                        trl.OpacityValue = Trail.TrailOpacityValue.Partial;
                    }
                }
                else
                {
                    SelectedTrail = newTrail;
                    SelectedTrail.IsSelected = true;
                    SelectedTrail.OpacityValue = Trail.TrailOpacityValue.Opaque;

                    // Trails for larger vehicle classes are shown at Partial opacity next to the
                    // opaque selected trail.
                    foreach (var largerTrail in SelectedTrail.LargerTrailVehicleClasses)
                    {
                        var currentLargerTrail = VehicleClassTrails?.FirstOrDefault(a =>
                            a.VehicleClassCode == largerTrail);

                        if (currentLargerTrail != null)
                        {
                            currentLargerTrail.OpacityValue = Trail.TrailOpacityValue.Partial;
                        }
                    }
                }
            }

            // Bindings that hold an older command instance are refreshed here.
            NextCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Virtual hook called from the TrailsAreVisible setter, so subclasses can change how
        /// visibility is applied.
        /// </summary>
        protected virtual void OnSwitchOnChanged()
        {
            trailVisibilityService.SetVisiblityForTrails(TrailsAreVisible);
        }

        /// <summary>
        /// Looks up the list's own instance by code. A selected non-Closed trail is turned off and
        /// removed from the planning service's types. Otherwise, including every tap on Closed, the
        /// trail is marked opaque and added once, so Closed is never turned off here.
        /// </summary>
        private void SetSelectedFooterTrail(Trail trail)
        {
            var currentTrail = FooterTrails?.FirstOrDefault(a => a.VehicleClassCode == trail.VehicleClassCode);

            if (currentTrail != null)
            {
                if (currentTrail.IsSelected && currentTrail.VehicleClassCode != TrailSystemVehicleClass.Closed)
                {
                    currentTrail.IsSelected = false;
                    currentTrail.OpacityValue = Trail.TrailOpacityValue.Default;

                    ridePlanningService.SelectedDesignatedTrailTypes.Remove(currentTrail.VehicleClassCode);
                }
                else
                {
                    currentTrail.IsSelected = true;
                    currentTrail.OpacityValue = Trail.TrailOpacityValue.Opaque;

                    if (!ridePlanningService.SelectedDesignatedTrailTypes.Contains(trail.VehicleClassCode))
                    {
                        ridePlanningService.SelectedDesignatedTrailTypes.Add(trail.VehicleClassCode);
                    }
                }
            }
        }

        /// <summary>
        /// One-way select used when restoring. It skips Closed, which GenerateTrails already marks
        /// selected at Partial opacity.
        /// </summary>
        private void SelectFooterTrail(Trail trail)
        {
            var currentTrail = FooterTrails?.FirstOrDefault(a => a.VehicleClassCode == trail.VehicleClassCode);

            if (currentTrail != null && currentTrail.VehicleClassCode != TrailSystemVehicleClass.Closed)
            {
                currentTrail.IsSelected = true;
                currentTrail.OpacityValue = Trail.TrailOpacityValue.Opaque;

                if (!ridePlanningService.SelectedDesignatedTrailTypes.Contains(currentTrail.VehicleClassCode))
                {
                    ridePlanningService.SelectedDesignatedTrailTypes.Add(currentTrail.VehicleClassCode);
                }
            }
        }

        /// <summary>
        /// Restores the vehicle-class selection and the visibility switch. Ride planning flows take
        /// the selection from the planning service, other flows from the stored configuration. If
        /// nothing ends up selected, the first trail of the current SKU is used for NONE or ORV,
        /// while SNO stays unselected.
        /// </summary>
        private async Task FetchAndSetPersistedTrailPreferences()
        {
            var persistedSelectedTrail = VehicleClassTrails?.FirstOrDefault(a => a.VehicleClassCode == configurationService.CurrentConfiguration.SelectedTrailVehicleClass);

            // Read by string key rather than through nameof like the other settings.
            var trailsAreVisible = await configurationService.GetPersistedProperty<bool>("TrailsAreVisible");
            TrailsAreVisible = trailsAreVisible.Value;

            if (RidePlanningMode == RidePlanningType.PlanRide || ridePlanningService.IsInRidePlanningMode)
            {
                if (persistedSelectedTrail != null)
                {
                    // A stored preferred class, if it matches a trail, replaces whatever the
                    // planning service already held.
                    ridePlanningService.SelectedVehicleClass = persistedSelectedTrail?.VehicleClassCode;
                }

                if (ridePlanningService.SelectedVehicleClass.HasValue)
                {
                    SetSelectedTrail(ridePlanningService.SelectedVehicleClass.Value.GetTrail(IsSatelliteEnabled));
                }

                if (ridePlanningService.SelectedDesignatedTrailTypes.Count > 0)
                {
                    // Each class comes from this list, so SelectFooterTrail's Contains check is
                    // true and the list is not changed during the loop.
                    foreach (var vehicleClass in ridePlanningService.SelectedDesignatedTrailTypes)
                    {
                        SelectFooterTrail(vehicleClass.GetTrail(IsSatelliteEnabled));
                    }
                }
            }
            else
            {
                // May pass null, which clears any current selection.
                SetSelectedTrail(persistedSelectedTrail);
            }

            if (SelectedTrail == null)
            {
                if (SelectedAppSku == AppSku.NONE || SelectedAppSku == AppSku.ORV)
                {
                    SetSelectedTrail(VehicleClassTrails?.FirstOrDefault(a => a.AppSku == SelectedAppSku));
                }
            }
        }

        /// <summary>
        /// Builds the trail lists when needed, then syncs the three toggleable footer trails from
        /// persisted flags on every call, whether or not a rebuild happened.
        /// </summary>
        private async Task GenerateTrails(bool intitalize = false)
        {
            var trailSatellitePref = await configurationService.GetPersistedProperty<bool>(nameof(configurationService.CurrentConfiguration.IsSatelliteLayerEnabled));

            // Rebuilds only when the stored satellite preference differs from the current one, or
            // on the first call. The selection goes with the old instances; the restore that
            // follows in OnAppearing selects the new one.
            if (IsSatelliteEnabled != trailSatellitePref.Value || intitalize)
            {
                IsSatelliteEnabled = trailSatellitePref.Value;
                SelectedTrail = null;
                VehicleClassTrails.Clear();
                // Off-road trails are added before snow trails, so lookups with FirstOrDefault by
                // SKU follow this order.
                VehicleClassTrails.AddRange(TrailSystemExtensions.GetOffRoadTrails(true, IsSatelliteEnabled));
                VehicleClassTrails.AddRange(TrailSystemExtensions.GetSnowTrails(satelliteEnabled: IsSatelliteEnabled));

                RaisePropertyChanged(nameof(VehicleClassTrails));

                // Four footer entries in a fixed order. Closed is among them but is never
                // persisted or pushed in UpdateOpacityForTrails.
                FooterTrails = new List<Trail>
                {
                    TrailSystemVehicleClass.DesignatedPaved.GetTrail(IsSatelliteEnabled),
                    TrailSystemVehicleClass.DesignatedUnpaved.GetTrail(IsSatelliteEnabled),
                    TrailSystemVehicleClass.UnmaintainedORV.GetTrail(IsSatelliteEnabled),
                    TrailSystemVehicleClass.Closed.GetTrail(IsSatelliteEnabled)
                };


                // Closed starts selected at Partial opacity on each rebuild.
                var closedTrail = FooterTrails?.FirstOrDefault(a =>
                    a.VehicleClassCode == TrailSystemVehicleClass.Closed);
                if (closedTrail != null)
                {
                    closedTrail.IsSelected = true;
                    closedTrail.OpacityValue = Trail.TrailOpacityValue.Partial;
                }
            }

            designatedPavedVisible = await configurationService.GetPersistedProperty<bool>(nameof(configurationService.CurrentConfiguration.DesignatedPavedVisible));
            var designatedPavedTrail = FooterTrails?.FirstOrDefault(a =>
                    a.VehicleClassCode == TrailSystemVehicleClass.DesignatedPaved);

            if (designatedPavedTrail != null)
            {
                // A true flag marks the trail and adds its class to the planning service once. A
                // false flag only unmarks it and leaves the service's collection unchanged.
                designatedPavedTrail.IsSelected = designatedPavedVisible.Value;
                if (designatedPavedVisible.Value && !ridePlanningService.SelectedDesignatedTrailTypes.Contains(TrailSystemVehicleClass.DesignatedPaved))
                {
                    ridePlanningService.SelectedDesignatedTrailTypes.Add(TrailSystemVehicleClass.DesignatedPaved);
                }
            }

            designatedUnpavedVisible = await configurationService.GetPersistedProperty<bool>(nameof(configurationService.CurrentConfiguration.DesignatedUnpavedVisible));
            var designatedUnpavedTrail = FooterTrails?.FirstOrDefault(a =>
                a.VehicleClassCode == TrailSystemVehicleClass.DesignatedUnpaved);

            if (designatedUnpavedTrail != null)
            {
                designatedUnpavedTrail.IsSelected = designatedUnpavedVisible.Value;
                if (designatedUnpavedVisible.Value && !ridePlanningService.SelectedDesignatedTrailTypes.Contains(TrailSystemVehicleClass.DesignatedUnpaved))
                {
                    ridePlanningService.SelectedDesignatedTrailTypes.Add(TrailSystemVehicleClass.DesignatedUnpaved);
                }
            }

            unmaintainedVisible = await configurationService.GetPersistedProperty<bool>(nameof(configurationService.CurrentConfiguration.UnmaintainedVisible));
            var unmaintainedTrail = FooterTrails?.FirstOrDefault(a =>
                a.VehicleClassCode == TrailSystemVehicleClass.UnmaintainedORV);

            if (unmaintainedTrail != null)
            {
                unmaintainedTrail.IsSelected = unmaintainedVisible.Value;
                if (unmaintainedVisible.Value && !ridePlanningService.SelectedDesignatedTrailTypes.Contains(TrailSystemVehicleClass.UnmaintainedORV))
                {
                    ridePlanningService.SelectedDesignatedTrailTypes.Add(TrailSystemVehicleClass.UnmaintainedORV);
                }
            }
        }

        /// <summary>
        /// Pushes the final state to the map and saves it. The selected vehicle class is always
        /// shown, and each of the three toggleable footer trails is shown or hidden and its flag
        /// persisted from IsSelected.
        /// </summary>
        private void UpdateOpacityForTrails()
        {
            if (SelectedTrail != null)
            {
                // Runs only when a trail is selected; a cleared selection sends nothing for the
                // vehicle-class layers.
                trailVisibilityService.SetOpacityForVehicleClassCode(true, SelectedTrail.VehicleClassCode);
            }

            var designatedPavedTrail = FooterTrails?.FirstOrDefault(a =>
                a.VehicleClassCode == TrailSystemVehicleClass.DesignatedPaved);

            if(designatedPavedTrail != null)
            {
                trailVisibilityService.SetOpacityForVehicleClassCode(designatedPavedTrail.IsSelected, TrailSystemVehicleClass.DesignatedPaved);
                // Writing Value on the persisted handle is what stores the toggle for the next
                // GenerateTrails call.
                designatedPavedVisible.Value = designatedPavedTrail.IsSelected;
            }

            var designatedUnpavedTrail = FooterTrails?.FirstOrDefault(a =>
                    a.VehicleClassCode == TrailSystemVehicleClass.DesignatedUnpaved);

            if (designatedUnpavedTrail != null)
            {
                trailVisibilityService.SetOpacityForVehicleClassCode(designatedUnpavedTrail.IsSelected, TrailSystemVehicleClass.DesignatedUnpaved);
                designatedUnpavedVisible.Value = designatedUnpavedTrail.IsSelected;
            }

            var unmaintainedTrail = FooterTrails?.FirstOrDefault(a =>
                a.VehicleClassCode == TrailSystemVehicleClass.UnmaintainedORV);

            if (unmaintainedTrail != null)
            {
                trailVisibilityService.SetOpacityForVehicleClassCode(unmaintainedTrail.IsSelected, TrailSystemVehicleClass.UnmaintainedORV);
                unmaintainedVisible.Value = unmaintainedTrail.IsSelected;
            }
        }
    }
}
