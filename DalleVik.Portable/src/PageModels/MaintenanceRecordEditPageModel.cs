/*
 * Fills the form from an existing maintenance record, or starts a blank one for a vehicle, and
 * writes the form back on Done. OnNavigatedTo reads the vehicle and the optional record from the
 * parameter, except on back navigation. DoneCommand needs that vehicle: it stores the record
 * through the user repository, announces the change, leaves the page and then synchronizes.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using DalleVik.Portable.Entities;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.PageModels
{
    /// <summary>Adds or edits one of a vehicle's maintenance records; the parameter is { vehicle, record } (record null to add) or the vehicle's arguments.</summary>
    public class MaintenanceRecordEditPageModel : PageModelBase
    {
        readonly UserRepository userRepository;
        readonly ISynchronizer synchronizer;
        Vehicle vehicle;
        MaintenanceRecord record;

        public MaintenanceRecordEditPageModel(UserRepository userRepository, ISynchronizer synchronizer)
        {
            this.userRepository = userRepository;
            this.synchronizer = synchronizer;
        }

        public string Title { get; set; } = "Add Record";
        public DateTime Date { get; set; } = DateTime.Today;
        public string Odometer { get; set; }
        public string EngineHours { get; set; }
        public string ServiceLocation { get; set; }
        public string Description { get; set; }
        public ObservableCollection<MaintenanceRecordType> RecordTypes { get; set; } = new ObservableCollection<MaintenanceRecordType>();

        /// <summary>
        /// Passes the page's own RecordTypes collection rather than a copy, so whatever the list
        /// page does to it is visible here after navigating back.
        /// </summary>
        public CommandEx EditMaintenanceRecordTypesCommand => new CommandEx(() => NavigateTo<MaintenanceRecordTypesListPageModel>(RecordTypes), "EditMaintenanceRecordTypesCommand");
        public CommandEx CancelCommand => new CommandEx(async () => await GoBack(), null, "CancelCommand");
        public CommandEx DoneCommand => new CommandEx(async () =>
        {
            if (vehicle == null)
                return;
            // An existing record is changed in place. A new one gets the vehicle's id and is added
            // to the vehicle's records before it is saved.
            var edited = record ?? new MaintenanceRecord { VehicleId = vehicle.Guid };
            edited.Date = Date;
            edited.Location = ServiceLocation;
            edited.Description = Description;
            // A copy, so later edits to the form's list do not reach the saved record.
            edited.RecordTypes = new ObservableCollection<MaintenanceRecordType>(RecordTypes);
            // Text that fails to parse saves a default Distance, and engine hours that fail to
            // parse likewise save a default Time.
            edited.Odometer = UserUnitsConverter.TryParse(Odometer, UserUnits.MilesKilometers, out Distance odometer) ? odometer : new Distance();
            edited.EngineTime = float.TryParse(EngineHours, NumberStyles.Float, CultureInfo.CurrentCulture, out float hours) ? Time.InHours(hours) : new Time();
            if (record == null)
                vehicle.MaintenanceRecords.Add(edited);
            await userRepository.UpsertMaintenanceRecord(vehicle, edited);
            this.Publish(new VehiclesChangedMesssage());
            await GoBack();
            // Synchronization starts only after GoBack has been awaited, so the page has already
            // left by then.
            await synchronizer.SynchronizeAll();
        }, null, "DoneCommand");

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Coming back from the record types list keeps what was typed.
            if (navEventArgs.Back)
                return Task.CompletedTask;
            if (navEventArgs.Parameter is object[] args)
            {
                vehicle = args[0] as Vehicle;
                // An array of length one sets record to null, which makes Done add a new record.
                record = args.Length > 1 ? args[1] as MaintenanceRecord : null;
            }
            else if (navEventArgs.Parameter is MaintenanceRecordEditPageModelArguments arguments)
                vehicle = arguments.Vehicle;
            if (record != null)
            {
                Title = "Edit Record";
                Date = record.Date;
                Odometer = UserUnitsConverter.Number(record.Odometer, UserUnits.MilesKilometers, "F0");
                // Hours are shown rounded to whole numbers, so opening a record with 12.6 hours
                // and pressing Done saves 13.
                EngineHours = record.EngineTime.Hours.ToString("F0", CultureInfo.CurrentCulture);
                ServiceLocation = record.Location;
                Description = record.Description;
                RecordTypes = new ObservableCollection<MaintenanceRecordType>(record.RecordTypes);
            }
            return Task.CompletedTask;
        }
    }
}
