/*
 * Loads the service notifications for the selected vehicle's VIN into VehicleNotifications, once
 * on construction and again whenever the garage's selected member changes.
 * CheckIsNewVehicleNotificationInfo shows a cancellable loading dialog while the page is current
 * and calls SetVehicleNotifications. It hides the dialog in every case and reports whether the
 * collection reference changed. A blank VIN, a null service answer or an exception each end in an
 * empty collection.
 */
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Splat;

namespace DalleVik.Portable.PageModels
{
    public class VehicleNotificationListPageModel : SelectedVehiclePageModel
    {
        private CancellationTokenSource cancellationTokenSource;
        private IProgressDialog progressDialog;
        private IVehicleNotificationService vehicleNotificationService;
        private IUserDialogs dialogService;
        private ObservableCollection<VehicleNotification> vehicleNotifications;

        public VehicleNotificationListPageModel(
            IThreadInvocationHelper uIThreadInvocation,
            IAuthenticationService authenticationService,
            IGarageService garageService,
            IVehicleNotificationService vehicleNotificationService,
            IUserDialogs dialogService,
            IEventHub eventHub)
            : base(uIThreadInvocation, authenticationService, garageService, eventHub)
        {
            this.vehicleNotificationService = vehicleNotificationService;
            this.dialogService = dialogService;
            // Started without awaiting, so the constructor returns before the first load finishes;
            // its task is handed to Forget.
            this.CheckIsNewVehicleNotificationInfo().Forget();
        }

        public ObservableCollection<VehicleNotification> VehicleNotifications
        {
            get { return this.vehicleNotifications; }
            set
            {
                if (Equals(VehicleNotifications, value))
                {
                    return;
                }

                this.vehicleNotifications = value;
                this.RaisePropertyChanged(nameof(this.VehicleNotifications));
            }
        }

        protected override async void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            // The base handler runs first, then the notifications are reloaded for the newly
            // selected member.
            base.GarageService_OnSelectedGarageMemberChanged(sender, e);
            await CheckIsNewVehicleNotificationInfo().ConfigureAwait(true);
        }

        private async Task<bool> CheckIsNewVehicleNotificationInfo()
        {
            // Members that are not a Vehicle return false and leave the current collection
            // untouched.
            if (garageService.SelectedGarageMember is Vehicle vehicle)
            {
                if (vehicle == null || string.IsNullOrWhiteSpace(vehicle.Vin))
                {
                    await Task.Delay(0);
                    return false;
                }

                if (this.IsCurrentPageModel)
                {
                    // The dialog appears only while this page model is current; loads started at
                    // other times run without it.
                    ShowProgressDialog();
                }

                var oldCollection = VehicleNotifications;
                try
                {
                    await SetVehicleNotifications().ConfigureAwait(true);
                }
                catch (System.Exception e)
                {
                    this.Log().Error("Exception trying to set service notifications: " + e.Message);
                    // On failure, the error message is logged and the list is replaced by an empty
                    // collection instead of keeping the previous items.
                    VehicleNotifications = new ObservableCollection<VehicleNotification>();
                }
                finally
                {
                    HideProgressDialog();
                }

                // This is a reference comparison with the collection from before the load. For
                // example, going from null to any collection, or to a new empty one after an
                // error, returns true.
                return (VehicleNotifications != oldCollection) ? true : false;
            }
            else
            {
                return false;
            }
        }

        private void HideProgressDialog()
        {
            // Does nothing when no dialog exists or it is already hidden, so the finally block can
            // call it unconditionally.
            if (this.progressDialog != null && this.progressDialog.IsShowing)
            {
                this.progressDialog.Hide();
            }
        }

        private async Task SetVehicleNotifications()
        {
            if (garageService.SelectedGarageMember is Vehicle vehicle)
            {
                // A vehicle with a blank VIN gets an empty list without calling the service.
                if (vehicle == null || string.IsNullOrWhiteSpace(vehicle.Vin))
                {
                    VehicleNotifications = new ObservableCollection<VehicleNotification>();
                    await Task.Delay(0);
                    return;
                }

                var vehicleNotificationCollection = await vehicleNotificationService.GetVehicleNotifications(vehicle.Vin).ConfigureAwait(true);
                // A null answer falls through to the empty collection below, as does a member that
                // is not a Vehicle.
                if (vehicleNotificationCollection != null)
                {
                    VehicleNotifications = vehicleNotificationCollection;
                    return;
                }
            }

            VehicleNotifications = new ObservableCollection<VehicleNotification>();
        }

        private void ShowProgressDialog()
        {
            // Any dialog still showing is closed first and the previous token source disposed, so
            // at most one dialog and one live source are kept.
            HideProgressDialog();
            this.cancellationTokenSource?.Dispose();
            this.cancellationTokenSource = new CancellationTokenSource();
            // Cancelling the dialog calls Cancel on the token source created just above.
            this.progressDialog = this.dialogService.Loading(StringResources.GlobalAlertVehicleNotificationChecking, this.cancellationTokenSource.Cancel);
        }
    }
}
