/*
 * Edits a Vehicle instance: a fresh one in add mode, or the one passed forward in OnNavigatedTo,
 * which switches to edit mode. In add mode the VIN lookup runs first and, whatever its outcome,
 * sets ReadyForAllFields so the remaining fields can be shown. Save writes the vehicle to the user
 * repository, announces the change, goes back and then synchronizes. Delete asks first and
 * publishes no message and starts no sync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DalleVik.Portable.Entities;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.Storage;
using Splat;

namespace DalleVik.Portable.PageModels
{
    /// <summary>Adds a vehicle (VIN first, then the other fields) or edits the vehicle passed in.</summary>
    public class VehicleEditPageModel : PageModelBase
    {
        readonly UserRepository userRepository;
        readonly IVinService vinService;
        readonly ISynchronizer synchronizer;
        bool isNew = true;

        public VehicleEditPageModel(UserRepository userRepository, IVinService vinService, ISynchronizer synchronizer)
        {
            this.userRepository = userRepository;
            this.vinService = vinService;
            this.synchronizer = synchronizer;
        }

        public Vehicle Vehicle { get; private set; } = new Vehicle();
        public string Title => isNew ? "ADD VEHICLE" : "EDIT VEHICLE";
        public bool DeleteIsVisible => !isNew;
        /// <summary>The VIN lookup knew the vehicle, so its make and model came from it.</summary>
        public bool RensarenVin { get; private set; }
        public bool ReadyForAllFields { get; private set; }

        public CommandEx CancelCommand => new CommandEx(async () => await GoBack(), null, "CancelCommand");

        public CommandEx VinLookupCommand => new CommandEx(async () =>
        {
            if (!string.IsNullOrWhiteSpace(Vehicle.Vin))
            {
                try
                {
                    // The VIN is trimmed before the lookup; a non-null result fills the vehicle's
                    // fields in place and sets RensarenVin.
                    var info = await vinService.GetVinInfo(Vehicle.Vin.Trim(), new CancellationTokenSource());
                    if (info != null)
                    {
                        vinService.PopulateVehicleFromVinResponseDto(Vehicle, info);
                        RensarenVin = true;
                    }
                }
                catch (Exception e)
                {
                    // A failed lookup is logged as a warning and swallowed, and the user enters
                    // the fields by hand.
                    this.Log().Warn(e, "VIN lookup failed");
                }
            }
            // Reached for a blank VIN, an empty result or a failure alike.
            ReadyForAllFields = true;
        }, null, "VinLookupCommand");

        public CommandEx SaveVehicleCommand => new CommandEx(async () =>
        {
            await userRepository.UpsertVehicle(Vehicle);
            // The message goes out before going back, so subscribed pages reload; synchronization
            // starts only after the navigation completes.
            this.Publish(new VehiclesChangedMesssage());
            await GoBack();
            await synchronizer.SynchronizeAll();
        }, null, "SaveVehicleCommand");

        public CommandEx DeleteVehicleCommand => new CommandEx(async () =>
        {
            if (!await DialogService.ConfirmAsync("Delete this vehicle and its records?", Vehicle.Name, "Delete", "Cancel"))
                return;
            await userRepository.DeleteVehicle(Vehicle);
            await GoBack();
        }, null, "DeleteVehicleCommand");

        protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Only forward navigation with a Vehicle switches to edit mode; coming back to this
            // page leaves its state as it was.
            if (navEventArgs.Forward && navEventArgs.Parameter is Vehicle vehicle)
            {
                isNew = false;
                Vehicle = vehicle;
                // A vehicle that already has a VIN is treated as looked up, and all fields show at
                // once.
                RensarenVin = !string.IsNullOrEmpty(vehicle.Vin);
                ReadyForAllFields = true;
                RaisePropertyChanged(nameof(Title));
                RaisePropertyChanged(nameof(DeleteIsVisible));
            }
            return Task.CompletedTask;
        }
    }
}
