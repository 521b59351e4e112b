/*
 * Drives the modal page that records a completed maintenance interval for the selected vehicle.
 * Navigating in with an interval item builds a new service record, prefills odometer and engine
 * hours from telemetry, and loads the provider types. Each appearance loads preferred and nearby
 * dealers, then either shows the provider chosen in the picker or copies the preferred dealer's
 * address into the record. Saving requires that the picker was opened. It then writes the edited
 * fields into the record, upserts it, marks the interval completed and pops back to the garage
 * home page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using DalleVik.Portable.Controllers;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.PageModels.Cells;
using DalleVik.Portable.PageModels.Maintenance;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.Forms;


namespace DalleVik.Portable.PageModels
{
    public class CompleteServicePageModel : PageModelBase
    {
        readonly INavigationService navigationService;
        readonly IGarageService garageService;
        readonly IMaintenanceService maintService;
        readonly IDealerService dealerService;
        readonly IUserDialogs dialogService;
        readonly MapPageModel mapPageModel;
        readonly IMainMapController mapController;

        CommandEx servicePerformedByCommand;
        /// <summary>
        /// Null until the provider picker is first opened. The same instance is passed to the
        /// picker page and read back here. Its presence is what Validate requires, and it switches
        /// OnAppearing from preferred-dealer filling to label updating.
        /// </summary>
        MaintenanceServiceProviderArguments serviceProviderArgs;
        /// <summary>
        /// The provider the record is saved with. It is filled from the preferred dealer on
        /// appearing, or replaced by the picker's provider in UpdateServicePerformedByLabel.
        /// </summary>
        MaintenanceServiceProvider serviceProvider = new MaintenanceServiceProvider();
        List<MaintenanceProviderType> providerTypes = new List<MaintenanceProviderType>();
        /// <summary>
        /// Starts as an empty Dealer and becomes null when the service returns no preferred dealer,
        /// because FirstOrDefault on an empty sequence gives null.
        /// </summary>
        Dealer preferredDealer = new Dealer();
        /// <summary>
        /// Set while LoadDealers awaits, so a second call made meanwhile returns at once instead of
        /// loading twice.
        /// </summary>
        bool isLoadingDealers;
        Vehicle vehicle;
        List<MaintenanceVehicleCategory> vehicleCategories;
        MaintenanceServiceRecord maintRecord;
        string servicePerformedBy;
        string engineHours;
        string odometerText;
        Color servicePerformedByLabelColor = ColorPalette.TextGray;
        FontAttributes servicePerformedByLabelFontAttributes = FontAttributes.Italic;
        IEnumerable<Dealer> nearbyDealers = new List<Dealer>();
        bool hasLocationEnabled;
        ICommand cancelCommand;
        ICommand saveCommand;
        IServiceIntervalItemViewModel nextService;

        public MaintenanceServiceRecord MaintRecord { get => maintRecord; set { if (Object.Equals (maintRecord, value)) return; maintRecord = value; RaisePropertyChanged(); } }
        public string ServicePerformedBy { get => servicePerformedBy; set { if (string.Equals (servicePerformedBy, value, StringComparison.Ordinal)) return; servicePerformedBy = value; RaisePropertyChanged (); } }
        public string EngineHours { get => engineHours; set { if (string.Equals (engineHours, value, StringComparison.Ordinal)) return; engineHours = value; RaisePropertyChanged (); } }
        public string Odometer { get => odometerText; set { if (string.Equals (odometerText, value, StringComparison.Ordinal)) return; odometerText = value; RaisePropertyChanged (); } }
        public Color ServicePerformedByLabelColor { get => servicePerformedByLabelColor; set { if (servicePerformedByLabelColor == value) return; servicePerformedByLabelColor = value; RaisePropertyChanged (); } }
        public FontAttributes ServicePerformedByLabelFontAttributes { get => servicePerformedByLabelFontAttributes; set { if (servicePerformedByLabelFontAttributes == value) return; servicePerformedByLabelFontAttributes = value; RaisePropertyChanged (); } }
        public IEnumerable<Dealer> NearbyDealers { get => nearbyDealers; set { if (Object.Equals (NearbyDealers, value)) return; nearbyDealers = value; RaisePropertyChanged (); } }
        public bool HasLocationEnabled { get => hasLocationEnabled; private set { if (hasLocationEnabled == value) return; hasLocationEnabled = value; RaisePropertyChanged (); } }
        public ICommand CancelCommand { get => cancelCommand; set { if (Object.Equals (cancelCommand, value)) return; cancelCommand = value; RaisePropertyChanged (); } }
        public ICommand SaveCommand { get => saveCommand; set { if (Object.Equals (saveCommand, value)) return; saveCommand = value; RaisePropertyChanged (); } }
        public IServiceIntervalItemViewModel NextService { get => nextService; set { if (Object.Equals (nextService, value)) return; nextService = value; RaisePropertyChanged (); } }

        public CommandEx ServicePerformedByCommand
        {
            // Created on first read and reused afterwards.
            get => servicePerformedByCommand ?? (servicePerformedByCommand = new CommandEx(async () => await NavigateToServicePerformedBy()));
        }

        public CompleteServicePageModel(INavigationService navService, 
                                        IGarageService garageService,
                                        IMaintenanceService maintService, 
                                        IDealerService dealerService, 
                                        IUserDialogs dialogService,
                                        MapPageModel mapPageModel,
                                        IMainMapController mapController)
        {
            navigationService = navService;
            this.garageService = garageService;
            this.maintService = maintService;
            this.dealerService = dealerService;
            this.dialogService = dialogService;
            this.mapPageModel = mapPageModel;
            this.mapController = mapController;

            CancelCommand = new CommandEx(Cancel);
            SaveCommand = new CommandEx(SaveRecord);
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            // Only an interval item sets NextService and creates the record. Any other parameter
            // leaves MaintRecord as it was, while provider types are still reloaded.
            if (parameter is IServiceIntervalItemViewModel) {
                NextService = (IServiceIntervalItemViewModel)parameter;
                MaintRecord = await CreateServiceRecord();
            }
            providerTypes = await garageService.GetAllMaintenanceProviderTypes();
            await base.OnNavigatingTo(parameter);
        }

        public override async Task OnAppearing()
        {
            await LoadDealers();
            // Before any pick, the preferred dealer's name and address go into both the record's
            // provider and serviceProvider with the same value. Each address part falls back in
            // order, e.g. a missing Region uses Prefecture, then State.
            if (serviceProviderArgs != null) {
                UpdateServicePerformedByLabel();
            } else if (preferredDealer != null) {
                MaintRecord.ServiceProvider.Title = serviceProvider.Title = preferredDealer.Name;
                MaintRecord.ServiceProvider.Address = serviceProvider.Address = preferredDealer.Address.HouseNumberAndStreet ?? preferredDealer.Address.Street;
                MaintRecord.ServiceProvider.City = serviceProvider.City = preferredDealer.Address.City ?? preferredDealer.Address.Place;
                MaintRecord.ServiceProvider.Region = serviceProvider.Region = preferredDealer.Address.Region
                                                     ?? preferredDealer.Address.Prefecture
                                                     ?? preferredDealer.Address.State;
                MaintRecord.ServiceProvider.PostalCode = serviceProvider.PostalCode = preferredDealer.Address.PostalCode;
            }
        }

        public async Task LoadDealers()
        {
            if (isLoadingDealers)
                return;

            isLoadingDealers = true;

            // With a current location set, SetDealers gets no location argument. Otherwise it gets
            // the map camera center, which is null if any link in that chain is null.
            HasLocationEnabled = await dealerService.IsCurrentLocationSet(false);
            if (HasLocationEnabled) {
                await SetDealers();
            } else {
                await SetDealers(mapPageModel?.Mapbox?.CurrentCamera?.Center);
            }

            // SetDealers catches its own exceptions and shows an error, so dealer failures still
            // reach this reset.
            isLoadingDealers = false;
        }

        void UpdateServicePerformedByLabel()
        {
            // Picker arguments take precedence over the record's stored values. With arguments
            // present, the local serviceProvider is replaced by the picker's instance.
            Guid? serviceProviderTypeId = serviceProviderArgs == null ? MaintRecord.ServiceProviderTypeId : serviceProviderArgs.SelectedProviderId;
            serviceProvider = serviceProviderArgs == null ? MaintRecord.ServiceProvider : serviceProviderArgs.ServiceProvider;
            string title = serviceProvider?.Title;
            MaintenanceProviderType providerType = providerTypes.FirstOrDefault(a => a.Id == serviceProviderTypeId);
            // A provider label is shown only when the type id matches a loaded provider type.
            // Otherwise, such as when an id is not found among providerTypes, the placeholder text
            // is shown.
            if (serviceProviderTypeId != null && providerType != null) {

                // The stored literal titles "Myself" and "Other" map to localized text. Any other
                // non-blank title is shown as it is, and a blank title shows the dealer text.
                if (title == "Myself") {

                    ServicePerformedBy = StringResources.MaintenanceRecordProviderMyself;

                } else if (title == "Other") {

                    ServicePerformedBy = StringResources.MaintenanceRecordProviderOther;

                } else {

                    ServicePerformedBy = string.IsNullOrWhiteSpace(title) ? StringResources.MaintenanceRecordProviderDealer : title;
                }
            } else {

                ServicePerformedBy = StringResources.MaintenanceRecordEditPageServicesPerformedByPlaceholder;
            }
        }

        async void Cancel()
        {
            App.Localytics.TagEvent(AnalyticsEventTags.MaintentanceReminders.MaintSchedulesIntervalCompletedCancel);
            await navigationService.PopModal();
        }

        async void SaveRecord()
        {
            // A failed validation shows an alert and stops before the analytics event is tagged.
            if (!await Validate ()) return;
            App.Localytics.TagEvent(AnalyticsEventTags.MaintentanceReminders.MaintSchedulesIntervalCompleted);
            // UpdateAndSave has already logged the failure, so the page just stays open without
            // marking the interval.
            try { await UpdateAndSave(); } catch (Exception) { return; }
            // Runs after UpdateAndSave so the record's Guid, odometer and engine time are the
            // saved values. UpdateAndSave logs and rethrows its own exceptions, so this call does
            // not run when the upsert throws. The int casts truncate, e.g. 12345.9 m gives 12345 and
            // 3.75 h gives 3.
            await maintService.MarkIntervalAsCompletedAsync(vehicle.Guid, NextService.IntervalKey, MaintRecord.Guid, (int)MaintRecord.Odometer.Meters, (int)MaintRecord.EngineTime.Hours);

            // Pop both pages
            await navigationService.PopModal();
            await navigationService.PopToPageAsync<GarageHomePage>(false);
        }

        async Task<bool> Validate()
        {
            // Only checks that the picker was opened at least once; the chosen provider itself is
            // not inspected.
            if (serviceProviderArgs == null) {
                await dialogService.AlertAsync(StringResources.MaintenanceRecordEditPageServicesPerformedByRequired, StringResources.AlertTitleError, StringResources.OkButtonText);
                return false;
            }
            return true;
        }

        async Task UpdateAndSave()
        {

            try {
                MaintRecord.ServiceProviderTypeId = serviceProviderArgs?.SelectedProviderId;
                MaintRecord.ServiceProvider = serviceProvider;
                // Empty or unparseable engine hours store a new default Time rather than keeping
                // any earlier value. Parsing uses float.TryParse with the current culture.
                if (float.TryParse (EngineHours, out float enginehours)) MaintRecord.EngineTime = Time.InHours (enginehours);
                else MaintRecord.EngineTime = new Time ();
                // The odometer is re-parsed only when the text differs from the record's value
                // formatted to one decimal, so a field that still matches the record keeps the
                // stored distance. A parsed value is formatted back to one decimal and parsed
                // again, which rounds it to the shown precision, e.g. 12.34 becomes 12.3 in the
                // user's unit.
                if (Odometer != UserUnitsConverter.Number(MaintRecord.Odometer, UserUnits.MiKm, "F1")) {
                    if (UserUnitsConverter.TryParse (Odometer, UserUnits.MiKm, out Distance odometer)) {
                        UserUnitsConverter.TryParse(UserUnitsConverter.Number(odometer, UserUnits.MiKm, "F1"), UserUnits.MiKm, out Distance distance);
                        MaintRecord.Odometer = distance;
                    } else MaintRecord.Odometer = new Distance ();
                }
                // A blank or missing picked title saves the provider as Other with description
                // Dealer. Because the record's provider was just set to serviceProvider, these
                // writes change that same object.
                if (string.IsNullOrEmpty(serviceProviderArgs?.ServiceProvider?.Title))
                {
                    MaintRecord.ServiceProvider.Title = "Other";
                    MaintRecord.OtherServiceTypeDescription = "Dealer";
                }
                else if (serviceProviderArgs != null)
                {
                    MaintRecord.ServiceProvider.Title = serviceProviderArgs.ServiceProvider.Title;
                    MaintRecord.ServiceProvider.Address = serviceProviderArgs.ServiceProvider.Address;
                    MaintRecord.ServiceProvider.City = serviceProviderArgs.ServiceProvider.City;
                    MaintRecord.ServiceProvider.Region = serviceProviderArgs.ServiceProvider.Region;
                    MaintRecord.ServiceProvider.PostalCode = serviceProviderArgs.ServiceProvider.PostalCode;
                }
                await garageService.UpsertMaintenanceRecord(MaintRecord);
            } catch (Exception e) {
                this.Log().Warn(e, "Failed to update and save maintenance record.");
                // Rethrows so that SaveRecord returns before marking the interval completed or
                // closing the page.
                throw;
            }
        }

        async Task<MaintenanceServiceRecord> CreateServiceRecord()
        {
            // Keeps the selected garage member as a Vehicle; SetDealers and the completion call
            // read its class code and Guid later.
            vehicle = (Vehicle)garageService.SelectedGarageMember;
            vehicleCategories = await garageService.GetAllMaintenanceVehicleCategory();
            // Telemetry odometer values are treated as kilometers and engine values as hours. When
            // either value is absent, it gives null.
            Distance? odometer = vehicle?.ConnectedVehicleData?.Telemetry?.Odometer?.Value is double oddo ? Distance.InKilometers(oddo) : default(Distance?);
            Time? enginehours = vehicle?.ConnectedVehicleData?.Telemetry?.EngineHours?.Value is double eh ? Time.InHours((float)eh) : default(Time?);
            MaintenanceServiceRecord msr = new MaintenanceServiceRecord
            {
                VehicleCategoryId = VehicleCategoryHelper.GetVehicleCategoryId (vehicle, vehicleCategories),
                EquipmentId = vehicle.Guid,
                ServiceDate = DateTime.Now
            };
            msr.Note = NextService?.Name?.ToLower();
            // Values under 0.1 leave the field empty. A null time also gives an empty string,
            // since the lifted comparison is false and null interpolates as nothing. Other values
            // get two decimals, e.g. 3.456 gives "3.46".
            EngineHours = enginehours?.Hours < 0.1 ? String.Empty : $"{enginehours?.Hours:f2}";
            // The 0.1 threshold is checked in miles, e.g. 0.05 mi prefills nothing.
            Odometer = odometer?.Miles < 0.1 ? string.Empty : UserUnitsConverter.Number(odometer, UserUnits.MiKm, "F1");
            // Gives OnAppearing and UpdateAndSave a provider object to write the dealer fields
            // into.
            msr.ServiceProvider = new MaintenanceServiceProvider();
            return msr;
        }

        async Task NavigateToServicePerformedBy()
        {
            
            // Created once from the record's current values and then reused, so reopening the
            // picker starts from the last selection.
            serviceProviderArgs = serviceProviderArgs ?? new MaintenanceServiceProviderArguments(providerTypes, MaintRecord.ServiceProviderTypeId, MaintRecord.ServiceProvider, MaintRecord.OtherServiceTypeDescription);
            await navigationService.NavigateTo<MaintenanceRecordServiceProviderPageModel>(serviceProviderArgs);
        }

        async Task SetDealers(ILatLon location = null)
        {
            try {
                (IEnumerable<Dealer> preferred, IEnumerable<Dealer> nearby) result = await dealerService.GetPreferredAndNearbyDealers(location, 10, vehicle.ClassCode);
                NearbyDealers = result.nearby;
                preferredDealer = result.preferred.FirstOrDefault();
            } catch (Exception e) {
                // On failure, NearbyDealers and preferredDealer keep their previous values.
                await ShowAndLogErrorMessage(e);
            }
        }
        
        async Task ShowAndLogErrorMessage(Exception ex)
        {
            // The alert and the log entry use the same display message for the dealer service
            // error.
            await dialogService.ShowAndLogErrorMessage(GlobalAlert.DealerServiceError.GetDisplayValue(), this);
            this.Log().Warn(ex, GlobalAlert.DealerServiceError.GetDisplayValue());
        }
    }
}
