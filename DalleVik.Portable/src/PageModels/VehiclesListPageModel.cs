/*
 * Lists the user's vehicles and keeps the selection in step with the garage service. Load rebuilds
 * the list from the user repository and marks the garage's selected vehicle, or else the first
 * one. It runs on navigation, on refresh and on both vehicle messages. Choosing a vehicle in the
 * list pushes it to the garage service.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// The drawer's list of the user's vehicles; picking one makes it GarageService's selected vehicle.
    /// </summary>
    public class VehiclesListPageModel : PageModelBase
    {
        readonly UserRepository userRepository;
        readonly IGarageService garageService;
        ObservableCollection<Vehicle> vehicles = new ObservableCollection<Vehicle>();
        Vehicle selectedVehicle;
        bool isRefreshing;

        public VehiclesListPageModel(UserRepository userRepository, IGarageService garageService, IEventHub eventHub)
        {
            this.userRepository = userRepository;
            this.garageService = garageService;
            this.SubscribeOnMainThread<VehiclesChangedMesssage>(async _ => await Load());
            eventHub.SubscribeOnUiThread<SelectedVehicleChangedMessage>(async _ => await Load());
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
                // An unchanged value returns early, so choosing the same vehicle again does not
                // call the garage service.
                if (selectedVehicle == value)
                    return;
                selectedVehicle = value;
                RaisePropertyChanged();
                if (value != null)
                    garageService.SetSelectedGarageMember(garageService.GarageMembers.FirstOrDefault(m => m.Guid == value.Guid) ?? value).Forget();
            }
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set { isRefreshing = value; RaisePropertyChanged(); }
        }

        public Command RefreshList => new Command(async () => await Load());

        /// <summary>
        /// No Vehicle is passed, so the edit page stays in add mode.
        /// </summary>
        public CommandEx CreateNewVehicleCommand => new CommandEx(() => NavigateToModal<VehicleEditPageModel>(true), "CreateNewVehicleCommand");

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs) => Load();

        async Task Load()
        {
            IsRefreshing = true;
            var user = await userRepository.Get();
            Vehicles = new ObservableCollection<Vehicle>(user?.Vehicles ?? Enumerable.Empty<Vehicle>());
            // The backing field is set directly, so a load does not run the setter and push the
            // selection back to the garage service.
            selectedVehicle = Vehicles.FirstOrDefault(v => v.Guid == garageService.SelectedGarageMember?.Guid) ?? Vehicles.FirstOrDefault();
            RaisePropertyChanged(nameof(SelectedVehicle));
            IsRefreshing = false;
        }
    }
}
