/*
 * Feeds an upcoming-service widget view model with the selected vehicle, its policy, the signed-in
 * user's profile and the vehicle's maintenance schedule. It also opens the complete or dismiss
 * page for the service selected in that widget. The vehicle is captured on first navigation and
 * afterwards updated by the garage service's selection-changed event. On return from another page,
 * the widget is reloaded and its previous selection is restored by matching interval keys.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Splat;
using Xamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Maintenance;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class UpcomingMaintPageModel : PageModelBase
    {
        private readonly IRolesService rolesService;
        private readonly INavigationService navigationService;
        private readonly IMaintenanceService maintService;
        private readonly IGarageService garageService;
        private readonly IAuthStateService authStateService;

        /// <summary>
        /// Null when the selected garage member is not a Vehicle; a load then passes a null
        /// schedule.
        /// </summary>
        private Vehicle vehicle;
        /// <summary>
        /// Refreshed only when a vehicle is present, so a load without a vehicle reuses the profile
        /// from the previous load.
        /// </summary>
        private UserProfileDetail userProfile;
        private bool showDebugInfo;

        /// <summary>
        /// Null-propagates through the connected vehicle data, so a vehicle without that data
        /// yields a null policy.
        /// </summary>
        private RoleService.Contracts.VehiclePolicyContract VehiclePolicy => vehicle?.ConnectedVehicleData?.VehiclePolicy;

        private MaintenanceSchedule schedule;
        public MaintenanceSchedule Schedule
        {
            get => schedule;
            set
            {
                if (!object.Equals(schedule, value))
                {
                    schedule = value;
                    RaisePropertyChanged();
                }
            }
        }

        private IUpcomingServiceWidgetViewModel upcomingService;
        public IUpcomingServiceWidgetViewModel UpcomingService
        {
            get => upcomingService;
            set
            {
                if (!object.Equals(upcomingService, value))
                {
                    upcomingService = value;
                    RaisePropertyChanged();
                }
            }
        }

        private ICommand completeServiceCommand;
        public ICommand CompleteServiceCommand
        {
            get => completeServiceCommand;
            set
            {
                if (!object.Equals(completeServiceCommand, value))
                {
                    completeServiceCommand = value;
                    RaisePropertyChanged();
                }
            }
        }

        private ICommand dismissServiceCommand;
        public ICommand DismissServiceCommand
        {
            get => dismissServiceCommand;
            set
            {
                if (!object.Equals(dismissServiceCommand, value))
                {
                    dismissServiceCommand = value;
                    RaisePropertyChanged();
                }
            }
        }

        public UpcomingMaintPageModel(INavigationService navigationService,
                                      IGarageService garageService,
                                      IMaintenanceService maintService,
                                      IUpcomingServiceWidgetViewModel upcomingServiceWidgetViewModel,
                                      IRolesService rolesService,
                                      IAuthStateService authStateService)
        {
            this.navigationService = navigationService ?? throw new ArgumentNullException(nameof(navigationService));
            this.maintService = maintService ?? throw new ArgumentNullException(nameof(maintService));
            this.garageService = garageService ?? throw new ArgumentNullException(nameof(garageService));
            this.rolesService = rolesService ?? throw new ArgumentNullException(nameof(rolesService));
            this.authStateService = authStateService ?? throw new ArgumentNullException(nameof(authStateService));
            // The widget is required here. The load methods still return early if it is later set
            // to null through the public setter.
            this.UpcomingService = upcomingServiceWidgetViewModel ?? throw new ArgumentNullException(nameof(upcomingServiceWidgetViewModel));

            // Subscribed for the lifetime of the page model. A selection change only updates the
            // cached vehicle; the widget is not reloaded until the next navigation.
            garageService.OnSelectedGarageMemberChanged += GarageService_OnSelectedGarageMemberChanged;

            CompleteServiceCommand = new CommandEx(CompleteServiceAsync);

            DismissServiceCommand = new CommandEx(DismissServiceAsync);
        }

        public async override Task OnNavigatingTo(object parameter)
        {
            // The vehicle is read fresh on first navigation. Later returns rely on the value kept
            // by the event handler.
            vehicle = garageService.SelectedGarageMember as Vehicle;
            await LoadUpcomingServiceAsync();
        }

        public override async Task OnNavigatingBackTo(object parameter)
        {
            await RefreshUpcomingServiceAsync();
        }

        private void GarageService_OnSelectedGarageMemberChanged(object sender, IGarageable e)
        {
            try
            {
                // Any member that is not a Vehicle sets the cached vehicle to null.
                vehicle = e as Vehicle;
            }
            catch (Exception ex)
            {
                this.Log().Warn(ex, "UpcomingMaintPageModel GarageService_OnSelectedGarageMemberChanged");
            }
        }

        private async Task LoadUpcomingServiceAsync()
        {
            MaintenanceSchedule maintenanceSchedule = null;

            if (this.UpcomingService == null) { return; }

            // Fetch the maintenance schedule and user data, if possible.
            if (this.vehicle != null)
            {
                maintenanceSchedule = await this.maintService.GetMaintenanceScheduleAsync(this.vehicle, true);
                userProfile = this.authStateService.CurrentAuthenticatedUser?.Profile;
            }

            // The widget receives a single tuple. With no vehicle it gets (null, null, the
            // previous profile, null).
            this.UpcomingService.SetItem((this.vehicle, this.VehiclePolicy, this.userProfile, maintenanceSchedule));
        }

        private async Task RefreshUpcomingServiceAsync()
        {
            if (this.UpcomingService == null) { return; }

            // Refresh the service data
            await LoadUpcomingServiceAsync();

            // Attempt to select the previously-selected service.
            var currentIntervalKey = this.UpcomingService.SelectedService?.IntervalKey;
            // The key is read after the reload, so this only restores a selection that SetItem
            // left in place, replacing it with the matching item from the new Services list.
            // Example: if key "A" is still selected and Services contains an item keyed "A", that
            // item becomes SelectedService. A null or empty key, or no match, leaves the selection
            // as it is.
            if (!string.IsNullOrEmpty(currentIntervalKey))
            {
                var currentServiceInterval =
                    this.UpcomingService.Services?.FirstOrDefault(s => s.IntervalKey == currentIntervalKey);

                if (currentServiceInterval != null)
                {
                    // Select the updated service interval.
                    this.UpcomingService.SelectedService = currentServiceInterval;
                }
            }
        }

        private async Task CompleteServiceAsync(object arg)
        {
            // Without a selected service, this command and the dismiss command do nothing;
            // otherwise the selected item is passed to the modal page as its parameter.
            if (this.UpcomingService?.SelectedService != null)
            {
                await navigationService.NavigateToModal<CompleteServicePageModel>(this.UpcomingService.SelectedService);
            }
        }

        private async Task DismissServiceAsync(object arg)
        {
            if (this.UpcomingService?.SelectedService != null)
            {
                await navigationService.NavigateToModal<DismissServicePageModel>(this.UpcomingService.SelectedService);
            }
        }
    }
}
