/*
 * Drives a widget that shows a vehicle's upcoming service. Its item is a tuple of vehicle, policy,
 * user profile and maintenance schedule. SetItem builds a service interval list from the schedule
 * and asks the maintenance service which interval is current. It selects that interval, or the
 * first one when there is no match, and stores the tuple last. The odometer, its label, ownership
 * and progress visibility are computed on every read, and setters raise their names so bindings
 * re-read them. The constructor subscribes to metric-unit change messages.
 */
using System;
using System.Diagnostics;
using System.Linq;
using MongoDB.Bson;
using RoleService.Contracts;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using DalleVik.Portable.PageModels.Base;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable.PageModels.Maintenance
{
    public class UpcomingServiceWidgetViewModel : ItemViewModelBase<(Vehicle Vehicle,
                                                                     VehiclePolicyContract Policy,
                                                                     UserProfileDetail User,
                                                                     MaintenanceSchedule Schedule)>,
                                                  IUpcomingServiceWidgetViewModel
    {
        private readonly IMaintenanceService maintenanceService;
        private readonly Func<IServiceIntervalListViewModel> serviceIntervalListVMFactory;
        /// <summary>
        /// Defaults to false. When true, SetItem writes every schedule interval to the debug
        /// output.
        /// </summary>
        private bool showDebugInfo;

        #region Computed Properties

        /// <summary>
        /// Reads InternalItem.Vehicle, which stays null until SetItem has stored a tuple.
        /// </summary>
        public Distance Odometer => maintenanceService.ExtractOdometer(InternalItem.Vehicle);
        public string OdometerLabel => GetOdometerLabel();
        public bool IsOwner => IsVehicleOwner();
        public bool IsProgressVisible => CheckProgressVisiblity();

        #endregion

        #region Bindable properties

        private IServiceIntervalItemViewModel currentService = null;
        public IServiceIntervalItemViewModel CurrentService
        {
            get => currentService;
            protected set
            {
                if (Equals(currentService, value))
                    return;
                currentService = value;
                // Progress visibility compares the selected service against CurrentService's
                // scheduled kilometers, so it must be re-read as well.
                RaisePropertyChanged(nameof(IsProgressVisible));
                RaisePropertyChanged();
            }
        }

        private IServiceIntervalItemViewModel selectedService = null;
        public IServiceIntervalItemViewModel SelectedService
        {
            get => selectedService;
            set
            {
                if (Equals(selectedService, value))
                    return;
                selectedService = value;
                // Both the label and the progress check read SelectedService, so their bindings
                // are refreshed along with it.
                RaisePropertyChanged(nameof(OdometerLabel));
                RaisePropertyChanged(nameof(IsProgressVisible));
                RaisePropertyChanged(nameof(IsOwner));
                RaisePropertyChanged();
            }
        }

        private IServiceIntervalListViewModel services = null;
        public IServiceIntervalListViewModel Services
        {
            get => services;
            set
            {
                if (Equals(services, value))
                    return;
                services = value;
                RaisePropertyChanged();
            }
        }

        private bool isMetric = false;
        protected bool IsMetric
        {
            get => isMetric;
            set
            {
                if(isMetric == value)
                    return;
                isMetric = value;
                // The label is raised so bindings re-read it after the unit preference changes.
                RaisePropertyChanged(nameof(OdometerLabel));
                RaisePropertyChanged(nameof(IsMetric));
            }
        }

        private (Vehicle Vehicle,
                 VehiclePolicyContract Policy,
                 UserProfileDetail User,
                 MaintenanceSchedule Schedule)
            internalItem = (null, null, null, null);
        protected (Vehicle Vehicle,
                   VehiclePolicyContract Policy,
                   UserProfileDetail User,
                   MaintenanceSchedule Schedule)
            InternalItem
        {
            get => internalItem;
            set
            {
                // ValueTuple equality compares each of the four elements with that element's own
                // Equals.
                if (Equals(InternalItem, value))
                    return;
                internalItem = value;
                // Every computed property reads InternalItem, so each one is raised here.
                RaisePropertyChanged(nameof(Odometer));
                RaisePropertyChanged(nameof(OdometerLabel));
                RaisePropertyChanged(nameof(IsProgressVisible));
                RaisePropertyChanged(nameof(IsOwner));
                RaisePropertyChanged();
            }
        }

        #endregion

        public UpcomingServiceWidgetViewModel(IEventHub eventHub,
                                              IMaintenanceService maintenanceService,
                                              Func<IServiceIntervalListViewModel> serviceIntervalListVMFactory)
        {
            this.maintenanceService = maintenanceService ?? throw new ArgumentNullException(nameof(maintenanceService));
            this.serviceIntervalListVMFactory = serviceIntervalListVMFactory ?? throw new ArgumentNullException(nameof(serviceIntervalListVMFactory));
            // Seeds from the static user setting. After that, UseMetricChangedMessage keeps it in
            // sync on the UI thread.
            IsMetric = User.StaticUseMetricUnits;
            eventHub.SubscribeOnUiThread<UseMetricChangedMessage>(msg =>
            {
                IsMetric = msg.UseMetric;
            });
        }

        #region Overrides

        /// <summary>
        /// Counts as the same item when all four references match, when the vehicle and schedule
        /// match, or when the user and schedule match. For example, the same vehicle and schedule
        /// with a new policy object is equal. The policy by itself never decides the result.
        /// </summary>
        public override bool Equals((Vehicle Vehicle,
                                     VehiclePolicyContract Policy,
                                     UserProfileDetail User,
                                     MaintenanceSchedule Schedule) item)
        {
            var (Vehicle,
                 Policy,
                 User,
                 Schedule) = InternalItem;
            var (newVehicle,
                 newPolicy,
                 newUser,
                 newSchedule) = item;
            return (ReferenceEquals(Vehicle, newVehicle) &&
                    ReferenceEquals(Policy, newPolicy) &&
                    ReferenceEquals(User, newUser) &&
                    ReferenceEquals(Schedule, newSchedule)) ||
                    (ReferenceEquals(InternalItem.Vehicle, item.Vehicle) && ReferenceEquals(InternalItem.Schedule, item.Schedule)) ||
                    (ReferenceEquals(InternalItem.User, item.User) && ReferenceEquals(InternalItem.Schedule, item.Schedule));
        }

        public override void SetItem((Vehicle Vehicle,
                                      VehiclePolicyContract Policy,
                                      UserProfileDetail User,
                                      MaintenanceSchedule Schedule) item)
        {
            // Without a schedule, Services is cleared, so the lookup below finds nothing and
            // selection goes to the fallback.
            if(item.Schedule is null)
            {
                this.Services = null;
            }
            else
            {
                if(showDebugInfo)
                    foreach (var interval in item.Schedule.Intervals)
                        Debug.WriteLine($"{interval.IntervalKey.PadRight(9)} | sched: {interval.Kilometers.ToString().PadRight(11)} | ~sched: {interval.Kilometers.ToString().PadRight(11)}");
                var intervals = serviceIntervalListVMFactory.Invoke();
                intervals.SetItems(item.Schedule?.Intervals ?? Enumerable.Empty<ServiceInterval>());
                this.Services = intervals;
            }
            // Called even when the schedule is null.
            var currentServiceKey = maintenanceService.GetCurrentIntervalKey(item.Schedule);
            var currentService = Services?.FirstOrDefault(s => s.IntervalKey == currentServiceKey);
            // Both properties start on the same interval. CurrentService stays the schedule's
            // current interval, while SelectedService can be changed by the view.
            SelectedService = CurrentService = currentService;
            // If nothing matched, a second list is built from the same intervals and its first
            // entry is selected, while CurrentService stays null. With no schedule that list is
            // empty, so SelectedService stays null.
            if (SelectedService == null)
            {
                var intervals = serviceIntervalListVMFactory.Invoke();
                intervals.SetItems(item.Schedule?.Intervals ?? Enumerable.Empty<ServiceInterval>());
                SelectedService = intervals?.FirstOrDefault();
            }
            // Assigned last, so its notifications refresh the computed properties only after
            // Services and the selection are in place.
            InternalItem = item;
        }

        #endregion

        /// <summary>
        /// Returns text only for a selected service that is in progress, overdue or future. The
        /// odometer is formatted with no decimals ("F0") in mi/km units, and a null result becomes
        /// an empty string.
        /// </summary>
        private string GetOdometerLabel()
        {
            if (SelectedService != null &&
               (SelectedService.IsInProgress || SelectedService.IsOverdue || SelectedService.IsFuture))
                return UserUnitsConverter.NumberAndUnits(Odometer, UserUnits.MiKm, "F0") ?? string.Empty;
            return string.Empty;
        }

        /// <summary>
        /// Requires a rider id, a policy naming that rider as vehicle owner, and the
        /// "view_telemetry" permission. A missing policy yields false.
        /// </summary>
        private bool IsVehicleOwner()
        {
            if (InternalItem.User?.RiderId is null)
                return false;
            var riderId = new ObjectId(InternalItem.User?.RiderId);
            var isOwner = InternalItem.Policy?.IsVehicleOwner(riderId) ?? false;
            var iscanviewtelemetry = InternalItem.Policy?.HasPermission(riderId, "view_telemetry") ?? false;

            return isOwner && iscanviewtelemetry; ;
        }

        /// <summary>
        /// Progress is hidden when the vehicle is missing or not connected-eligible, the user is
        /// not the owner, nothing is selected, or the selection is unknown. A future selection is
        /// also hidden when the odometer has passed its scheduled kilometers, or when it lies
        /// beyond the current service. Example: current 10000 km, selected future 20000 km,
        /// odometer 8000 gives 20000 &gt; 10000, so it is hidden.
        /// </summary>
        private bool CheckProgressVisiblity()
        {
            if (!(InternalItem.Vehicle?.IsConnectedEligible ?? false) ||
                !IsOwner ||
                SelectedService is null ||
                 SelectedService.IsUnknown ||
                  (SelectedService.IsFuture &&
                  (Odometer.Kilometers > SelectedService.ScheduledKilometers ||
                   (CurrentService != null && SelectedService.ScheduledKilometers > CurrentService.ScheduledKilometers))))
                return false;
            return true;
        }
    }
}
