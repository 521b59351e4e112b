/*
 * Collects odometer and engine hours for one service interval and reports the interval to the
 * maintenance service as completed or skipped. OnNavigatingTo takes the interval from the
 * navigation parameter and the vehicle from the garage's selection, then prefills both fields from
 * the vehicle's telemetry. The commands parse the fields back in Dismiss, then leave by popping
 * the modal and returning to the garage home page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.PageModels.Maintenance;
using DalleVik.Portable.Pages;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Clears the reminder of a service interval without a service record: the interval is marked
    /// completed (by a dealer or the owner) or skipped, at the odometer and engine hours entered.
    /// </summary>
    public class DismissServicePageModel : PageModelBase
    {
        readonly INavigationService navigationService;
        readonly IGarageService garageService;
        readonly IMaintenanceService maintService;
        Vehicle vehicle;
        IServiceIntervalItemViewModel service;
        /// <summary>
        /// Both fields hold the text as the user typed it, and it is parsed only when Dismiss runs.
        /// </summary>
        string engineHours;
        string odometerText;

        /// <summary>
        /// The ordinal check skips the change event when the same text is set again.
        /// </summary>
        public string EngineHours { get => engineHours; set { if (string.Equals (engineHours, value, StringComparison.Ordinal)) return; engineHours = value; RaisePropertyChanged (); } }
        public string Odometer { get => odometerText; set { if (string.Equals (odometerText, value, StringComparison.Ordinal)) return; odometerText = value; RaisePropertyChanged (); } }
        public ICommand CancelCommand { get; }
        public ICommand CompletedByDealerCommand { get; }
        public ICommand CompletedByOwnerCommand { get; }
        public ICommand SkipClearCommand { get; }

        public DismissServicePageModel(INavigationService navService, IGarageService garageService, IMaintenanceService maintService)
        {
            navigationService = navService;
            this.garageService = garageService;
            this.maintService = maintService;

            CancelCommand = new CommandEx(async () => await navigationService.PopModal());
            // Dealer and owner both run Dismiss(true), so the maintenance service receives the
            // same call for either one.
            CompletedByDealerCommand = new CommandEx(async () => await Dismiss(true));
            CompletedByOwnerCommand = new CommandEx(async () => await Dismiss(true));
            SkipClearCommand = new CommandEx(async () => await Dismiss(false));
        }

        public override async Task OnNavigatingTo(object parameter)
        {
            service = parameter as IServiceIntervalItemViewModel;
            vehicle = garageService.SelectedGarageMember as Vehicle;
            // Prefilled from telemetry as on the complete service page: kilometres and hours.
            Distance? odometer = vehicle?.ConnectedVehicleData?.Telemetry?.Odometer?.Value is double km ? Distance.InKilometers(km) : default(Distance?);
            Time? hours = vehicle?.ConnectedVehicleData?.Telemetry?.EngineHours?.Value is double eh ? Time.InHours((float)eh) : default(Time?);
            // Under 0.1 hours shows empty text; otherwise it shows two decimals, so 12.345 hours
            // becomes "12.35". With no telemetry the lifted comparison is false, and the null
            // value interpolates as empty text as well.
            EngineHours = hours?.Hours < 0.1 ? string.Empty : $"{hours?.Hours:f2}";
            // The 0.1 threshold is checked in miles whatever the user's unit is, while the text
            // itself is in the user's unit with one decimal.
            Odometer = odometer?.Miles < 0.1 ? string.Empty : UserUnitsConverter.Number(odometer, UserUnits.MiKm, "F1");
            await base.OnNavigatingTo(parameter);
        }

        async Task Dismiss(bool completed)
        {
            // Without a vehicle or an interval, the commands do nothing and the page stays open.
            if (vehicle == null || service == null)
                return;
            // Text that fails to parse sends null. A parsed distance is truncated to whole metres.
            int? meters = UserUnitsConverter.TryParse(Odometer, UserUnits.MiKm, out Distance distance) ? (int)distance.Meters : default(int?);
            // Parsed with the current culture and truncated, so "12.75" sends 12 hours.
            int? hours = float.TryParse(EngineHours, out float h) ? (int)h : default(int?);
            if (completed) {
                App.Localytics.TagEvent(AnalyticsEventTags.MaintentanceReminders.MaintSchedulesIntervalCompleted);
                await maintService.MarkIntervalAsCompletedAsync(vehicle.Guid, service.IntervalKey, null, meters, hours);
            } else {
                App.Localytics.TagEvent(AnalyticsEventTags.MaintentanceReminders.MaintSchedulesIntervalSkipped);
                await maintService.MarkIntervalAsSkippedAsync(vehicle.Guid, service.IntervalKey, meters, hours);
            }
            // Pop both pages, as after completing a service.
            await navigationService.PopModal();
            await navigationService.PopToPageAsync<GarageHomePage>(false);
        }
    }
}
