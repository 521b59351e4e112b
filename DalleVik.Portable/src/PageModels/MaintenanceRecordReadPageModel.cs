/*
 * Displays one maintenance record's date, odometer and engine hours as text, and opens the edit
 * page or goes back. The vehicle and record arrive together as a two-item array in OnNavigatedTo.
 * Every display property is re-raised on each navigation, so changes made to the record show up.
 */
using System.Threading.Tasks;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels
{
    /// <summary>Shows one maintenance record; the parameter is { vehicle, record }.</summary>
    public class MaintenanceRecordReadPageModel : PageModelBase
    {
        Vehicle vehicle;

        public MaintenanceRecord Record { get; set; }
        public string Date => Record?.Date.ToString("d");
        public string Odometer => Record == null ? null : UserUnitsConverter.NumberAndUnits(Record.Odometer, UserUnits.MilesKilometers, "F0");
        public string EngineTime => Record == null ? null : Record.EngineTime.Hours.ToString("F0");

        public CommandEx EditMaintenanceRecord => new CommandEx(() => NavigateToModal<MaintenanceRecordEditPageModel>(new object[] { vehicle, Record }, true), "EditMaintenanceRecord");
        /// <summary>
        /// GoBack gets true as its second argument only when the command argument is the boolean
        /// true; null or any other value gives false.
        /// </summary>
        public CommandEx Done => new CommandEx(async args => await GoBack(args is bool bypassed && bypassed), null, "Done");

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // A parameter that is not an array of at least two items leaves the vehicle and record
            // already held unchanged.
            if (navEventArgs.Parameter is object[] args && args.Length > 1)
            {
                vehicle = args[0] as Vehicle;
                Record = args[1] as MaintenanceRecord;
            }
            // Back from the edit page: the record was edited in place.
            foreach (var name in new[] { nameof(Record), nameof(Date), nameof(Odometer), nameof(EngineTime) })
                RaisePropertyChanged(name);
            return Task.CompletedTask;
        }
    }
}
