using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Lotz.Xam.Messaging;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;
using XLabs.Platform.Device;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// Drawer for one recorded ride: loads it and the user's vehicles on navigation, saves vehicle
    /// edits on close and leaves when the ride is deleted.
    /// </summary>
    public class RideDrawerViewModel : DrawerViewModel, IMessenger, IEnableLogger
    {
        private RideRecordingRepository rideRepository;
        private UserRepository userRepository;
        private IRideServiceClient rideServiceClient;

        public RideDrawerViewModel(IDisplay display, 
				RideRecordingRepository rideRepository, UserRepository userRepository, IRideServiceClient rideServiceClient)
        {
            this.rideRepository = rideRepository;
            this.userRepository = userRepository;
            this.rideServiceClient = rideServiceClient;

            // initialize vehicles to an empty collection just to prevent
            // the interface from crashing if a binding attempts to use
            // the collection before the values are loaded in OnNavigatedTo
            this.Vehicles = new ObservableCollection<Vehicle>();

            this.SubscribeOnMainThread<RepositoryUpdatedMessage<RideRecording>>(msg =>
            {
                this.HandleRideDeletes(msg);
            });
        }

        private Vehicle currentVehicle;
        public Vehicle CurrentVehicle
        {
            get { return this.currentVehicle; }
            set
            {
                if (this.currentVehicle == value) return;

                this.currentVehicle = value;
                // SelectedVehicleIndex is derived from the current vehicle, so bound pickers must
                // be told it changed too.
                base.RaisePropertyChanged("SelectedVehicleIndex");
                base.RaisePropertyChanged("CurrentVehicle");
            }
        }

        private RideRecording ride;
        public RideRecording Ride
        {
            get { return this.ride; }

            private set
            {
                if (this.ride == value) return;

                this.ride = value;
                base.RaisePropertyChanged("Ride");
            }
        }

        private ObservableCollection<Vehicle> vehicles;
        public ObservableCollection<Vehicle> Vehicles
        {
            get { return this.vehicles; }
            set
            {
                if (this.vehicles == value) return;

                this.vehicles = value;
                // VehicleNames and SelectedVehicleIndex are both computed from this collection.
                base.RaisePropertyChanged("VehicleNames");
                base.RaisePropertyChanged("SelectedVehicleIndex");
                base.RaisePropertyChanged("Vehicles");
            }
        }

        public int SelectedVehicleIndex
        {
            get
            {
                if (this.CurrentVehicle == null || string.IsNullOrEmpty(this.CurrentVehicle.Name)) return -1;

                // Lookup is by name, so with duplicate names the first match wins; a name not in
                // the list gives -1.
                return this.VehicleNames.IndexOf(this.CurrentVehicle.Name);
            }
        }

        public List<string> VehicleNames
        {
            get
            {
                // Built in the same order as Vehicles so a picker index maps back to the same
                // vehicle.
                var names = new List<string>();

                foreach (var vehicle in this.Vehicles)
                {
                    names.Add(vehicle.Name);
                }

                return names;
            }
        }

        public CommandEx ShowMoreMenuCommand
        {
            get
            {
                return new CommandEx(() =>
                {
                    // Each read of the property builds a new command.
                    var config = new ActionSheetConfig().SetTitle(string.Empty);
                    // Deletes straight away from this menu, with no confirmation step.
                    config.Add("Delete Ride", () => this.DeleteTrackedRide(), null);
                    config.Add("Cancel", null, null);

                    base.DialogService.ActionSheet(config);
                });
            }
        }

		// called from the view when the user updates the vehicle in the interface
        public void UpdateCurrentVehicle(string vehicleName)
        {
            // set current vehicle
            this.CurrentVehicle = this.Vehicles.FirstOrDefault(v => v.Name == vehicleName);

            // if we don't set this flag the ride repository won't update the ride
            this.Ride.IsChanged = true;
        }

        /// <summary>
        /// The parameter is the ride's key, converted to a string.
        /// </summary>
        public override async Task OnNavigatedTo(object parameter)
        {
            this.Ride = await this.rideRepository.Get(parameter.ToString(), false);

            // start with no pending changes; edits in the drawer set this flag
            this.Ride.IsChanged = false;

            var user = await this.userRepository.Get(true);

            this.Vehicles = new ObservableCollection<Vehicle>(user.Vehicles.Where(v => !v.IsSoftDeleted));
            // Looked up in the full list, hidden vehicles included, so a ride recorded with a
            // hidden vehicle still shows it.
            this.CurrentVehicle = user.Vehicles.FirstOrDefault(v => v.Guid == this.Ride.VehicleGuid);

            // this is so we can display the ride if the vehicle is hidden, we don't want to change the vehicle
            // in the ride when the drawer is closed unless the user makes an explicit change either to the vehicle
            // name or hidden check box
            if (this.CurrentVehicle != null && this.CurrentVehicle.IsSoftDeleted)
            {
                this.Vehicles.Add(this.CurrentVehicle);
            }
        }
			
	    protected async override Task HandleDone()
	    {
            this.IsClosing = true;

            // stop listening for repository updates
            this.Unsubscribe<RepositoryUpdatedMessage<RideRecording>>();

            // Soft-deleted rides are never saved; the flag is cleared before the await so a
            // repeated close does not save twice.
            if (!this.Ride.IsSoftDeleted && this.Ride.IsChanged)
            { 
                this.Ride.IsChanged = false;

                await this.rideRepository.Update(r => {
                    r.Name = this.Ride.Name;
                    r.Description = this.Ride.Description;
                    // With no vehicle chosen, the stored vehicle is kept.
                    if (this.CurrentVehicle != null) {
                        r.VehicleGuid = this.CurrentVehicle.Guid;
                    }
                }, this.Ride.GuidKey, true, false);

                // The server call is not awaited; a failure is only logged and the local save
                // stands.
                var task = this.rideServiceClient.Put(this.Ride, null);
                task.LogFaulted("Error updating ride on server.", this);
            }
	    }

        private void HandleRideDeletes(RepositoryUpdatedMessage<RideRecording> msg)
        {
            if (msg.RepositoryOperation == RepositoryOperation.Delete)
            {
                // Ignore deletes of other rides.
                if (msg.Guid == this.Ride.Guid)
                {
                    // the ride has been deleted so navigate to the drawer
                    // with no content.
                    this.NavigateToMapDrawer<NoDrawerViewModel>(null, false);
                }
            }
        }

        private async Task ShowDeleteActionSheet(RideRecording ride)
        {
            var config = new ActionSheetConfig().SetTitle("Are you sure you wish to delete this ride?");
            config.Add("Delete", async () => { await this.DeleteTrackedRide(); }, null);
            config.Add("Cancel", null, null);

            this.DialogService.ActionSheet(config);

            // doesn't matter what the delay is for
            // the confirmation dialog is showing
            await Task.Delay(0);
        }

        private async Task DeleteTrackedRide()
        {
            await this.rideRepository.DeleteRideAndFiles(this.Ride);

            // The local delete has already finished; a server failure is only logged.
            var task = this.rideServiceClient.Delete(this.Ride, null);
            task.LogFaulted("Error deleting ride on server.", this);
        }
    }
}
