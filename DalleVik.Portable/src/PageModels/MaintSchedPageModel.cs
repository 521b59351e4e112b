/*
 * Loads the maintenance schedule of the selected garage member when that member is a vehicle, and
 * exposes it as an item view model for the schedule page. First navigation and navigation back
 * both reload the schedule before the base handler runs. A successful load arms a one-shot scroll
 * reset, which the next OnLoading turns into ResetScroll = true. Tapping an interval that is not
 * yet completed opens the complete-service page modally, and expanding or collapsing an interval
 * tags a matching analytics event.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Forms;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Maintenance;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class MaintSchedPageModel : PageModelBase, Splat.IEnableLogger
    {
        /// <summary>
        /// Used only to fill in a vehicle's connected-equipment status, and only while that status
        /// is still unknown, before the schedule is fetched.
        /// </summary>
        private readonly IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService;
        /// <summary>
        /// Produces a fresh item view model for each successful load; the previous instance is
        /// replaced rather than updated.
        /// </summary>
        private readonly Func<IMaintenanceScheduleItemViewModel> maintenanceScheduleItemVMFactory;
        private readonly IMaintenanceService maintService;
        private readonly IGarageService garageService;
        private readonly INavigationService navigationService;

        private IMaintenanceScheduleItemViewModel maintenanceSchedule;
        /// <summary>
        /// Null when no vehicle is selected or the service returned no schedule.
        /// </summary>
        public IMaintenanceScheduleItemViewModel MaintenanceSchedule
        {
            get => maintenanceSchedule;
            protected set
            {
                if (!object.Equals(maintenanceSchedule, value))
                {
                    maintenanceSchedule = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Starts true so the first OnLoading resets scroll. Each successful load sets it again,
        /// and OnLoading clears it once it has been used.
        /// </summary>
        private bool shouldResetScroll = true;

        private ICommand showCompleteServiceCommand;
        public ICommand ShowCompleteServiceCommand
        {
            get => showCompleteServiceCommand;
            set
            {
                if (!object.Equals(showCompleteServiceCommand, value))
                {
                    showCompleteServiceCommand = value;
                    RaisePropertyChanged();
                }
            }
        }

        private ICommand logIntervalSelectedCommand;
        public ICommand LogIntervalSelectedCommand
        {
            get => logIntervalSelectedCommand;
            set
            {
                if (!object.Equals(logIntervalSelectedCommand, value))
                {
                    logIntervalSelectedCommand = value;
                    RaisePropertyChanged();
                }
            }
        }

        private bool resetScroll;
        /// <summary>
        /// This class only ever sets it to true. Because the setter skips equal values, a later
        /// true raises no notification unless the view or other code has set it back to false in
        /// between.
        /// </summary>
        public bool ResetScroll
        {
            get => resetScroll;
            set
            {
                if (resetScroll != value)
                {
                    resetScroll = value;
                    RaisePropertyChanged();
                }
            }
        }

        public MaintSchedPageModel(
            IConnectedVehicleDeviceManagementService connectedVehicleDeviceManagementService,
            Func<IMaintenanceScheduleItemViewModel> maintenanceScheduleItemVMFactory,
            IMaintenanceService maintService,
            IGarageService garageService,
            INavigationService navigationService)
        {
            this.connectedVehicleDeviceManagementService = connectedVehicleDeviceManagementService;
            this.maintenanceScheduleItemVMFactory = maintenanceScheduleItemVMFactory;
            this.maintService = maintService;
            this.garageService = garageService;
            this.navigationService = navigationService;

            // ShowCompleteServiceAsync receives the command parameter directly;
            // LogIntervalSelected is synchronous, so it is wrapped in a lambda.
            ShowCompleteServiceCommand = new CommandEx(ShowCompleteServiceAsync);
            LogIntervalSelectedCommand = new CommandEx((parameter) => LogIntervalSelected(parameter));
        }

        public async override Task OnNavigatingTo(object parameter)
        {
            // The schedule is reloaded before the base handler is awaited, so it is already in
            // place when that handler runs.
            await LoadMaintenanceScheduleAsync();
            await base.OnNavigatingTo(parameter);
        }

        public override async Task OnNavigatingBackTo(object parameter)
        {
            // Reloading on return picks up changes made on pages opened from here, such as the
            // complete-service modal.
            await LoadMaintenanceScheduleAsync();
            await base.OnNavigatingBackTo(parameter);
        }

        public override Task OnLoading(object parameter = null)
        {
            // Example: on the first OnLoading the flag is true, so ResetScroll becomes true and
            // the flag is cleared. A second OnLoading with no load in between leaves the scroll
            // alone.
            if (this.shouldResetScroll)
            {
                ResetScroll = true;
                this.shouldResetScroll = false;
            }
            return base.OnLoading(parameter);
        }

        private async Task LoadMaintenanceScheduleAsync()
        {
            MaintenanceSchedule maintenanceSchedule = null;

            // A selected member that is not a Vehicle leaves the schedule null, which clears
            // MaintenanceSchedule below.
            if(garageService.SelectedGarageMember is Vehicle vehicle)
            {
                // The status is fetched only when it has never been determined; a known true or
                // false skips the call.
                if(!vehicle.IsConnectedEquipment.HasValue)
                {
                    await this.connectedVehicleDeviceManagementService.GetVehicleConnectedStatus(vehicle);
                }
                maintenanceSchedule = await maintService.GetMaintenanceScheduleAsync(vehicle, true);
            }

            if (maintenanceSchedule != null)
            {
                var itemVM = this.maintenanceScheduleItemVMFactory();
                itemVM.SetItem(maintenanceSchedule);
                this.MaintenanceSchedule = itemVM;

                this.shouldResetScroll = true;
            } else {
                this.MaintenanceSchedule = null;
            }
        }

        private async Task ShowCompleteServiceAsync(object arg)
        {
            // Only interval view models that are not yet completed open the modal. Any other
            // argument, including null, does nothing.
            if (arg is IServiceIntervalItemViewModel serviceInterval)
            {
                if (!serviceInterval.IsCompleted)
                {
                    await navigationService.NavigateToModal<CompleteServicePageModel>(serviceInterval);
                }
            }
        }

        private void LogIntervalSelected(object parameter)
        {
            // The parameter is the interval's collapsed flag: false means it was just expanded,
            // true means it was collapsed. Values that are not bool are ignored.
            if (parameter != null && parameter is bool intervalCollapsed)
            {
                if (!intervalCollapsed)
                {
                    //log interval selected
                    App.Localytics.TagEvent(AnalyticsEventTags.MaintentanceReminders.MaintSchedulesIntervalSelected);
                }
                else
                {
                    //log interval collapsed
                    App.Localytics.TagEvent(AnalyticsEventTags.MaintentanceReminders.MaintSchedulesIntervalCollapsed);
                }
            } 
        }
    }
}
