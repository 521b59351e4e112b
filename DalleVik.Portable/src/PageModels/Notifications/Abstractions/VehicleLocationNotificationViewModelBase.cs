/*
 * Adds vehicle identification, timestamp and location to code-bearing notifications. It links each
 * notification to a garage vehicle by VIN. During initialization it may refresh that vehicle's
 * data from the vehicle data service. On tap, it marks the notification read and logs it through
 * the base, navigates back, and passes the notification to its push handler.
 */
using System;
using System.Threading.Tasks;
using LocalyticsXamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Notifications.Abstractions;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.Notifications.Abstractions
{
    public abstract class VehicleLocationNotificationViewModelBase<T> : CodeNotificationViewModelBase<T> where T : VehicleLocationNotificationBase, new()
    {
        private string vin;
        private DateTime? timestamp;
        private GeoCoordinate? location;
        private IVehicleDataService vehicleDataService;

        public string VIN
        {
            get => vin;
            set
            {
                if (String.Equals(vin, value, StringComparison.Ordinal))
                {
                    return;
                }

                vin = value;
                RaisePropertyChanged();
            }
        }

        public DateTime? Timestamp
        {
            get => timestamp;
            set
            {
                if (Timestamp == value)
                {
                    return;
                }

                timestamp = value;
                RaisePropertyChanged();
            }
        }

        public GeoCoordinate? Location
        {
            get => location;
            set
            {
                // Equals on the nullable struct treats two nulls as equal and otherwise compares
                // the coordinate values.
                if (Equals(Location, value))
                {
                    return;
                }

                location = value;
                RaisePropertyChanged();
            }
        }

        protected IPushNotificationHandler<T> ActionHandler { get; }
        protected IGarageService GarageService { get; }

        protected IVehicleDataService VehicleDataService
        {
            get => vehicleDataService;
            set
            {
                if (Equals(vehicleDataService, value))
                {
                    return;
                }

                vehicleDataService = value;
                RaisePropertyChanged();
            }
        }

        protected INavigationService NavigationService { get; }

        protected VehicleLocationNotificationViewModelBase(IPushNotificationHandler<T> pushNotificationHandler, IGarageService garageService, IVehicleDataService vehicleDataService, INavigationService navigationService, ILocalyticsXamarinForms localyticsXamarinForms, INotificationService notificationService, T entity) : base(localyticsXamarinForms, notificationService, entity)
        {
            this.ActionHandler = pushNotificationHandler;
            this.GarageService = garageService;
            this.VehicleDataService = vehicleDataService;
            this.NavigationService = navigationService;
        }

        /// <summary>
        /// The base fields must be copied first, because ShouldInitializeAssociatedVehicleAsync
        /// reads Status, and VIN and Timestamp must be set before the vehicle lookup uses them.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            if (Entity != null)
            {
                VIN = Entity.VIN;
                Timestamp = Entity.TimeStamp;
                Location = Entity.Location;
            }

            await InitializeAssociatedVehicleAsync();
        }

        protected override async Task OnTappedAsync()
        {
            // The entity is captured before the awaits, so the handler gets the same notification
            // even if Entity is replaced or cleared by Dispose meanwhile.
            var notification = Entity;

            await base.OnTappedAsync();

            await OnHandleActionAsync(notification);
        }

        protected virtual async Task OnHandleActionAsync(T notification)
        {
            // Navigation goes back without a parameter before the handler acts, so any navigation
            // the handler does starts from the previous page.
            await NavigationService.GoBack(null, false);
            await ActionHandler.HandleAsync(notification);
        }

        /// <summary>
        /// A refresh is needed only for a new notification that is newer than the vehicle's data.
        /// For example, a notification at 10:05 against data at 10:00 gives true, and equal times
        /// give false. Vehicle data with no timestamp gives true, while a notification without a
        /// Timestamp gives false.
        /// </summary>
        protected virtual Task<bool> ShouldInitializeAssociatedVehicleAsync(Vehicle vehicle)
        {
            var result = false;

            if (vehicle == null)
            {
                return Task.FromResult(result);
            }

            var isNew = Status == NotificationStatus.New;

            var shouldUpdateVehicle = false;

            if (Timestamp.HasValue)
            {
                if (vehicle?.VehicleData?.Timestamp.HasValue == true)
                {
                    shouldUpdateVehicle = Timestamp.Value > vehicle.VehicleData.Timestamp.Value;
                }
                else
                {
                    shouldUpdateVehicle = true;
                }
            }

            result = isNew && shouldUpdateVehicle;

            return Task.FromResult(result);
        }

        protected virtual async Task OnInitializeAssociatedVehicleAsync(Vehicle vehicle)
        {
            if (vehicle == null)
            {
                return;
            }

            // Any update failure is swallowed, so initialization still completes even when the
            // vehicle data cannot be refreshed.
            try
            {
                await VehicleDataService.Update(vehicle.Guid);
            }
            catch
            {

            }
        }

        private async Task InitializeAssociatedVehicleAsync()
        {
            var associatedVehicle = await GetAssociatedVehicleAsync();

            if (!await ShouldInitializeAssociatedVehicleAsync(associatedVehicle))
            {
                return;
            }

            await OnInitializeAssociatedVehicleAsync(associatedVehicle);
        }

        /// <summary>
        /// Returns null when VIN is null or empty, and that null makes the refresh check return
        /// false.
        /// </summary>
        private async Task<Vehicle> GetAssociatedVehicleAsync()
        {
            Vehicle result = null;

            if (!string.IsNullOrEmpty(VIN))
            {
                result = await GarageService.GetVehicleByVIN(VIN);
            }

            return result;
        }
    }
}
