using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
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
            set { isRefreshing = value; RaisePropertyChanged(); }
        }

        public Command RefreshList => new Command(async () => await Load());

        public CommandEx CreateNewVehicleCommand => new CommandEx(() => NavigateToModal<VehicleEditPageModel>(true), "CreateNewVehicleCommand");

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
}
