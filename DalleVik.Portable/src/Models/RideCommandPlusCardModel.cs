/*
 * Drives a home-page card that combines two sub-cards, one for claiming ownership and one for
 * activating the connected service, all for the vehicle currently selected in the garage.
 * InitializeAsync initializes both sub-cards and then hands them the selected vehicle and its
 * policy through SetVehicleAsync and UpdateAsync. Afterwards, garage-selection changes, policy
 * updates and sub-card visibility changes feed back through the event handlers. The card's own
 * IsVisible is derived from the sub-cards: it is shown only while a vehicle is selected and at
 * least one sub-card is visible.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.HomePageCards.RideCommandPlus;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services;
using Splat;
using Xamarin.Forms;

namespace DalleVik.Portable.Models
{
    public class RideCommandPlusCardModel : BindableBase, IHomePageCard, IEnableLogger
    {
        /// <summary>
        /// Default position among home-page cards, used as the initial value of orderIndex.
        /// </summary>
        public const int OrderIndexDefault = 2;

        private readonly IRolesService rolesService;
        private readonly IGarageService garageService;
        private readonly IFeatureService featureService;
        private readonly IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService;
        private readonly IConnectedVehicleLocationService connectedVehicleLocationService;
        private readonly IAuthStateService authStateService;

        private ICommand tappedCommand;
        /// <summary>
        /// Last vehicle passed to SetVehicleAsync. It is null when the garage selection is not a
        /// Vehicle, which hides the card.
        /// </summary>
        private Vehicle selectedVehicle;
        /// <summary>
        /// Guards UpdateAsync so that pushes to the sub-cards from initialization, selection
        /// changes and policy updates do not overlap.
        /// </summary>
        private SafeMutex updateSemaphore = new SafeMutex();
        private bool visible;
        private int orderIndex = OrderIndexDefault;

        protected bool showDebugInfo;

        public RideCommandPlusCardModel(
            IRolesService rolesService,
            IGarageService garageService,
            IFeatureService featureService,
            IClaimOwnershipCardViewModel claimOwnershipCard,
            IActivateRideCommandPlusCardViewModel activateRideCommandPlusCard,
            IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService,
            IConnectedVehicleLocationService connectedVehicleLocationService,
            IAuthStateService authStateService)
        {
            this.rolesService = rolesService ?? throw new ArgumentNullException(nameof(rolesService));
            this.garageService = garageService ?? throw new ArgumentNullException(nameof(garageService));
            this.featureService = featureService ?? throw new ArgumentNullException(nameof(featureService));
            ClaimOwnership = claimOwnershipCard ?? throw new ArgumentNullException(nameof(claimOwnershipCard));
            ActivateRideCommandPlus = activateRideCommandPlusCard ?? throw new ArgumentNullException(nameof(activateRideCommandPlusCard));
            this.connectedVehicleDeviceManagementService = connectedVehicleDeviceManagementService ?? throw new ArgumentNullException(nameof(connectedVehicleDeviceManagementService));
            this.connectedVehicleLocationService = connectedVehicleLocationService ?? throw new ArgumentNullException(nameof(connectedVehicleLocationService));
            this.authStateService = authStateService ?? throw new ArgumentNullException(nameof(authStateService));
        }

        public bool IsVisible
        {
            get => visible;
            set => SetProperty(ref visible, value);
        }

        public bool IsLoading => false;

        public int OrderIndex
        {
            get => orderIndex;
            set => SetProperty(ref orderIndex, value);
        }

        public ICommand TappedCommand => tappedCommand ?? (tappedCommand = new CommandEx(() =>
        {

        }, "TappedCommand", "/Users/runner/work/1/s/Portable/Models/HomePageCards/RideCommandPlusCardModel.cs", 41));

        public IClaimOwnershipCardViewModel ClaimOwnership { get; }

        public IActivateRideCommandPlusCardViewModel ActivateRideCommandPlus { get; }

        /// <summary>
        /// The selection is read before the sub-cards initialize, so the vehicle pushed afterwards
        /// is the one selected when initialization began.
        /// </summary>
        public async Task InitializeAsync()
        {
            try
            {
                var vehicleToSelect = garageService.SelectedGarageMember as Vehicle;
                await Task.WhenAll(new[] 
                {
                    ClaimOwnership.InitializeAsync(),
                    ActivateRideCommandPlus.InitializeAsync()
                });

                await SetVehicleAsync(vehicleToSelect);
            }
            catch (Exception exc)
            {
                this.Log().Warn("RideCommandPlusCardModel InitializeAsync", new object[] { exc });
                IsVisible = false;
            }
            finally
            {
                ClaimOwnership.PropertyChanged += RideCommandPlusCardViewModel_PropertyChanged;
                ActivateRideCommandPlus.PropertyChanged += RideCommandPlusCardViewModel_PropertyChanged;
                garageService.OnSelectedGarageMemberChanged += GarageService_OnSelectedGarageMemberChanged;
                rolesService.OnVehiclePolicyUpdated += RolesService_OnVehiclePolicyUpdated;
            }
        }

        /// <summary>
        /// Stores the vehicle, fetches its policy when allowed, then updates both sub-cards. With a
        /// null vehicle it skips straight to recomputing visibility, which then yields false.
        /// </summary>
        private async Task SetVehicleAsync(Vehicle vehicle)
        {
            selectedVehicle = vehicle;

            if (selectedVehicle != null)
            {
                // Remains null when owner controls are off or the user is not authenticated; the
                // sub-cards are still updated, just with no policy.
                RoleService.Contracts.VehiclePolicyContract vehiclePolicy = null;
                try
                {
                    if (featureService.IsOwnerControlsEnabled() && authStateService.CurrentState == AuthenticationState.Authenticated)
                    {
                        await EnsureIsConnectedVehiclePropertyPopulated(selectedVehicle);
                        vehiclePolicy = await rolesService.GetVehiclePolicy(selectedVehicle);
                    }

                    await UpdateAsync(selectedVehicle, vehiclePolicy);
                }
                catch (Exception exc)
                {
                    this.Log().Warn("RideCommandPlusCardModel SetVehicleAsync", new object[] { exc });
                    IsVisible = false;
                }
            }

            // Runs on every path, including after the catch. The final IsVisible therefore always
            // comes from UpdateIsVisible, not from the catch block.
            UpdateIsVisible();
        }

        /// <summary>
        /// Sends the same vehicle and policy to both sub-cards in parallel while holding
        /// updateSemaphore.
        /// </summary>
        private async Task UpdateAsync(Vehicle vehicle, RoleService.Contracts.VehiclePolicyContract vehiclePolicy)
        {
            var isLocked = false;

            try
            {
                isLocked = await updateSemaphore.WaitAsync("/Users/runner/work/1/s/Portable/Models/HomePageCards/RideCommandPlusCardModel.cs", "UpdateAsync", 142);

                await Task.WhenAll(new[] 
                {
                    ClaimOwnership.UpdateAsync(vehicle, vehiclePolicy),
                    ActivateRideCommandPlus.UpdateAsync(vehicle, vehiclePolicy)
                });
            }
            finally
            {
                // Release only happens when WaitAsync reported acquiring the lock, so a failed or
                // thrown wait never releases a lock it does not hold.
                if (isLocked)
                {
                    updateSemaphore.Release("/Users/runner/work/1/s/Portable/Models/HomePageCards/RideCommandPlusCardModel.cs", "UpdateAsync", 151);
                }
            }
        }

        /// <summary>
        /// Runs as an async void event handler; exceptions escaping it could not reach the event
        /// raiser, so the task is awaited through SwallowException.
        /// </summary>
        private async void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            var vehicle = e as Vehicle;
            await SetVehicleAsync(vehicle).SwallowException();
        }

        private async void RolesService_OnVehiclePolicyUpdated(object sender, RoleService.Contracts.VehiclePolicyContract e)
        {
            // Ignores policy updates for other vehicles; a matching update refreshes the sub-cards
            // without re-fetching connection status.
            if (e.Vin == selectedVehicle?.Vin)
            {
                await UpdateAsync(selectedVehicle, e).SwallowException();
            }
        }

        /// <summary>
        /// Recomputes the card's visibility whenever either sub-card reports a change to its
        /// IsVisible.
        /// </summary>
        private void RideCommandPlusCardViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IHomePageCard.IsVisible))
            {
                UpdateIsVisible();
            }
        }

        private void UpdateIsVisible()
        {
            IsVisible = selectedVehicle != null
                && (ClaimOwnership.IsVisible || ActivateRideCommandPlus.IsVisible);
        }

        /// <summary>
        /// Asks the device-management service only for flags that still have no value. A vehicle
        /// whose IsConnectedEquipment and IsConnectedEligible are already set causes no calls.
        /// </summary>
        private async Task EnsureIsConnectedVehiclePropertyPopulated(Vehicle vehicle)
        {
            if (vehicle == null)
            {
                return;
            }

            if (vehicle.IsConnectedEquipment == null)
            {
                await connectedVehicleDeviceManagementService.GetVehicleConnectedStatus(vehicle).SwallowException();
            }

            if (vehicle.IsConnectedEligible == null)
            {
                await connectedVehicleDeviceManagementService.GetVehicleEligibilityStatus(vehicle).SwallowException();
            }
        }
    }
}
