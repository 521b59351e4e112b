/*
 * Shows the selected vehicle's details, its maintenance actions and the link's trouble codes. Load
 * reads the user and picks the vehicle whose Guid matches the garage service's selected member. It
 * falls back on the first vehicle, or on null when there are none, and runs on navigation, on
 * VehiclesChangedMesssage and on SelectedVehicleChangedMessage. Setting Vehicle re-raises every
 * property derived from it. Record actions pass the vehicle, and the record where needed, to the
 * maintenance pages as an object array, and deletion writes the whole vehicle back before syncing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.BluetoothLink;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Entities;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// The Maintenance tab with a vehicle: the selected vehicle's details, its maintenance records and the link's trouble codes.
    /// </summary>
    public class VehicleReadPageModel : PageModelBase
    {
        readonly UserRepository userRepository;
        readonly IGarageService garageService;
        readonly TroubleCodeService troubleCodeService;
        readonly ISynchronizer synchronizer;
        Vehicle vehicle;
        /// <summary>
        /// Starts empty, so bindings have a list before the first trouble code update.
        /// </summary>
        List<TroubleCode> troubleCodes = new List<TroubleCode>();
        int troubleCodeCount;

        public VehicleReadPageModel(UserRepository userRepository, IGarageService garageService, IEventHub eventHub, TroubleCodeService troubleCodeService, ISynchronizer synchronizer)
        {
            this.userRepository = userRepository;
            this.garageService = garageService;
            this.troubleCodeService = troubleCodeService;
            this.synchronizer = synchronizer;
            this.SubscribeOnMainThread<VehiclesChangedMesssage>(async _ => await Load());
            eventHub.SubscribeOnUiThread<SelectedVehicleChangedMessage>(async _ => await Load());
        }

        public Vehicle Vehicle
        {
            get => vehicle;
            private set
            {
                vehicle = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(VehicleDetailsCollection));
                RaisePropertyChanged(nameof(ShowVehicleDetailsDisclaimerText));
            }
        }

        public string Title => Vehicle?.Name ?? string.Empty;

        /// <summary>
        /// Rows with a null or empty value are dropped, so a vehicle with make, model and year but
        /// no VIN or color gives three rows; with no vehicle the list is empty.
        /// </summary>
        public List<VehicleViewModel> VehicleDetailsCollection => Vehicle == null ? new List<VehicleViewModel>() : new[]
        {
            new VehicleViewModel("Make", Vehicle.Make),
            new VehicleViewModel("Model", Vehicle.Model),
            new VehicleViewModel("Year", Vehicle.ModelYear?.ToString()),
            new VehicleViewModel("VIN", Vehicle.Vin),
            new VehicleViewModel("Color", Vehicle.Color)
        }.Where(d => !string.IsNullOrEmpty(d.Description)).ToList();

        /// <summary>
        /// The details come from the VIN, so the note about them shows when there is one.
        /// </summary>
        public bool ShowVehicleDetailsDisclaimerText => !string.IsNullOrEmpty(Vehicle?.Vin);

        public List<TroubleCode> TroubleCodes
        {
            get => troubleCodes;
            // Raises on every set, even for an equal list.
            private set { troubleCodes = value; RaisePropertyChanged(); }
        }

        public int TroubleCodeCount
        {
            get => troubleCodeCount;
            private set { troubleCodeCount = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Reads the link's trouble codes; with true (the codes are being shown) they are no longer active.
        /// </summary>
        public Command<bool> UpdateTroubleCodesCommand => new Command<bool>(markSeen =>
        {
            // Codes are marked seen before they are read, so the count is taken after the marking.
            if (markSeen)
                troubleCodeService.MarkSeen();
            // The property updates are posted to the main thread and run after the command
            // returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                TroubleCodes = troubleCodeService.TroubleCodes.ToList();
                TroubleCodeCount = troubleCodeService.UnseenCount;
            });
        });

        /// <summary>
        /// Passes the vehicle forward as the parameter, which puts VehicleEditPageModel into edit
        /// mode.
        /// </summary>
        public CommandEx EditVehicleCommand => new CommandEx(() => NavigateToModal<VehicleEditPageModel>(Vehicle, true), "EditVehicleCommand");

        public CommandEx ContactDealerCommand => new CommandEx(() => NavigateTo<DealersListPageModel>(), "ContactDealerCommand");

        public CommandEx AddMaintenanceRecordCommand => new CommandEx(() => NavigateTo<MaintenanceRecordEditPageModel>(new object[] { Vehicle }), "AddMaintenanceRecordCommand");

        /// <summary>
        /// The two-item array matches what MaintenanceRecordReadPageModel reads in OnNavigatedTo:
        /// vehicle first, record second.
        /// </summary>
        public CommandEx ShowMaintenanceRecordCommand => new CommandEx(record => NavigateTo<MaintenanceRecordReadPageModel>(new object[] { Vehicle, record }), "ShowMaintenanceRecordCommand");

        /// <summary>
        /// Soft-deletes the record on the vehicle, then syncs, which removes it on the server.
        /// </summary>
        public CommandEx DeleteMaintenanceRecordCommand => new CommandEx(async record =>
        {
            // A non-record argument or a missing vehicle is ignored.
            if (!(record is MaintenanceRecord maintenanceRecord) || Vehicle == null)
                return;
            maintenanceRecord.DeletionDate = System.DateTime.Now;
            // The record stays in the vehicle's list with a DeletionDate, and the whole vehicle is
            // upserted. The message then reloads this page and the vehicle list before the sync.
            await userRepository.UpsertVehicle(Vehicle);
            this.Publish(new VehiclesChangedMesssage());
            await synchronizer.SynchronizeAll();
        }, null, "DeleteMaintenanceRecordCommand");

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs) => Load();

        async Task Load()
        {
            var user = await userRepository.Get();
            Vehicle = user?.Vehicles?.FirstOrDefault(v => v.Guid == garageService.SelectedGarageMember?.Guid) ?? user?.Vehicles?.FirstOrDefault();
        }

        public class VehicleViewModel
        {
            public VehicleViewModel(string title, string description)
            {
                Title = title;
                Description = description;
            }

            public string Title { get; }

            public string Description { get; }
        }
    }
}
