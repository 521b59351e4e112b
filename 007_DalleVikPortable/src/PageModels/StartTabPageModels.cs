using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.BluetoothLink;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// The Performance tab: a promotion of the link module with a link to its web page.
    /// </summary>
    public class GaugesPageModel : PageModelBase
    {
        public CommandEx NavigateToUrlCommand => new CommandEx(() => NavigateToExternalUri("https://www.vehiclelink.example/en-us/link"), "NavigateToUrlCommand");
    }

    /// <summary>
    /// The Maintenance tab of a signed-in user without a vehicle.
    /// </summary>
    public class EmptyGaragePageModel : PageModelBase
    {
    }

    /// <summary>
    /// The Battery tab (GEM) of a signed-in user without a vehicle: connecting the link module to a compatible vehicle.
    /// </summary>
    public class ElectricVehicleAddCompatibleVehiclePageModel : PageModelBase
    {
        readonly ILinkDataHandler linkDataHandler;

        public ElectricVehicleAddCompatibleVehiclePageModel(ILinkDataHandler linkDataHandler)
        {
            this.linkDataHandler = linkDataHandler;
        }

        public CommandEx OpenConnectLinkPage => new CommandEx(() => NavigateTo<ElectricVehicleConnectLinkPageModel>(), "OpenConnectLinkPage");
    }

    /// <summary>
    /// The drawer's list of the user's vehicles; picking one makes it the selected vehicle.
    /// </summary>
    public class VehiclesListPageModel : PageModelBase
    {
        readonly UserRepository userRepository;
        readonly ConfigurationRepository configurationRepository;
        ObservableCollection<Vehicle> vehicles = new ObservableCollection<Vehicle>();
        Vehicle selectedVehicle;
        bool isRefreshing;

        public VehiclesListPageModel(UserRepository userRepository, ConfigurationRepository configurationRepository)
        {
            this.userRepository = userRepository;
            this.configurationRepository = configurationRepository;
            this.SubscribeOnMainThread<VehiclesChangedMesssage>(async _ => await Load());
        }

        public ObservableCollection<Vehicle> Vehicles
        {
            get => vehicles;
            private set { vehicles = value; RaisePropertyChanged(); }
        }

        public Vehicle SelectedVehicle
        {
            get => selectedVehicle;
            set
            {
                if (selectedVehicle == value)
                    return;
                selectedVehicle = value;
                RaisePropertyChanged();
                if (value != null)
                    SaveSelection(value).Forget();
            }
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            private set { isRefreshing = value; RaisePropertyChanged(); }
        }

        public Command RefreshList => new Command(async () => await Load());

        public CommandEx CreateNewVehicleCommand => new CommandEx(() => NavigateToModal<AddVehicleStartPageModel>(true), "CreateNewVehicleCommand");

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs) => Load();

        async Task Load()
        {
            IsRefreshing = true;
            var user = await userRepository.Get();
            var configuration = await configurationRepository.Get();
            Vehicles = new ObservableCollection<Vehicle>(user?.Vehicles ?? Enumerable.Empty<Vehicle>());
            selectedVehicle = Vehicles.FirstOrDefault(v => v.Guid == configuration?.SelectedVehicleGuid) ?? Vehicles.FirstOrDefault();
            RaisePropertyChanged(nameof(SelectedVehicle));
            IsRefreshing = false;
        }

        async Task SaveSelection(Vehicle vehicle)
        {
            await configurationRepository.Upsert(c => c.SelectedVehicleGuid = vehicle.Guid);
            this.Publish(new SelectedVehicleChangedMessage());
        }
    }

    /// <summary>
    /// The Maintenance tab with a vehicle: the selected vehicle's details, its maintenance records and the link's trouble codes.
    /// </summary>
    public class VehicleReadPageModel : PageModelBase
    {
        readonly UserRepository userRepository;
        readonly ConfigurationRepository configurationRepository;
        readonly TroubleCodeService troubleCodeService;
        Vehicle vehicle;
        List<LinkTroubleCode> troubleCodes = new List<LinkTroubleCode>();
        int troubleCodeCount;

        public VehicleReadPageModel(UserRepository userRepository, ConfigurationRepository configurationRepository, TroubleCodeService troubleCodeService)
        {
            this.userRepository = userRepository;
            this.configurationRepository = configurationRepository;
            this.troubleCodeService = troubleCodeService;
            this.SubscribeOnMainThread<VehiclesChangedMesssage>(async _ => await Load());
            this.SubscribeOnMainThread<SelectedVehicleChangedMessage>(async _ => await Load());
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

        public List<VehicleViewModel> VehicleDetailsCollection => Vehicle == null ? new List<VehicleViewModel>() : new[]
        {
            new VehicleViewModel("Make", Vehicle.Make),
            new VehicleViewModel("Model", Vehicle.Model),
            new VehicleViewModel("Year", Vehicle.ModelYear),
            new VehicleViewModel("VIN", Vehicle.Vin),
            new VehicleViewModel("Color", Vehicle.Color)
        }.Where(d => !string.IsNullOrEmpty(d.Description)).ToList();

        /// <summary>
        /// The details come from the VIN, so the note about them shows when there is one.
        /// </summary>
        public bool ShowVehicleDetailsDisclaimerText => !string.IsNullOrEmpty(Vehicle?.Vin);

        public List<LinkTroubleCode> TroubleCodes
        {
            get => troubleCodes;
            private set { troubleCodes = value; RaisePropertyChanged(); }
        }

        public int TroubleCodeCount
        {
            get => troubleCodeCount;
            private set { troubleCodeCount = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Reads the link's trouble codes; with true (the codes are being shown) they count as seen.
        /// </summary>
        public Command<bool> UpdateTroubleCodesCommand => new Command<bool>(markSeen =>
        {
            if (markSeen)
                troubleCodeService.MarkSeen();
            Device.BeginInvokeOnMainThread(() =>
            {
                TroubleCodes = troubleCodeService.TroubleCodes.ToList();
                TroubleCodeCount = troubleCodeService.UnseenCount;
            });
        });

        public CommandEx EditVehicleCommand => new CommandEx(() => NavigateToModal<AddOrEditVehicleDetailsPageModel>(Vehicle, true), "EditVehicleCommand");

        public CommandEx ContactDealerCommand => new CommandEx(() => NavigateTo<DealersListPageModel>(), "ContactDealerCommand");

        public CommandEx AddMaintenanceRecordCommand => new CommandEx(() => NavigateTo<MaintLogPageModel>(Vehicle), "AddMaintenanceRecordCommand");

        public CommandEx ShowMaintenanceRecordCommand => new CommandEx(record => NavigateTo<MaintLogPageModel>(Vehicle), "ShowMaintenanceRecordCommand");

        /// <summary>
        /// Soft-deletes the record on the vehicle; the next sync removes it on the server.
        /// </summary>
        public CommandEx DeleteMaintenanceRecordCommand => new CommandEx(async record =>
        {
            if (!(record is MaintenanceRecord maintenanceRecord) || Vehicle == null)
                return;
            maintenanceRecord.DeletionDate = System.DateTime.Now;
            await userRepository.UpsertVehicle(Vehicle);
            await Load();
        }, null, "DeleteMaintenanceRecordCommand");

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs) => Load();

        async Task Load()
        {
            var user = await userRepository.Get();
            var configuration = await configurationRepository.Get();
            Vehicle = user?.Vehicles?.FirstOrDefault(v => v.Guid == configuration?.SelectedVehicleGuid) ?? user?.Vehicles?.FirstOrDefault();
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
