/*
 * Presents one service interval to the UI: it holds a ServiceInterval and its task list, and turns
 * the interval's raw distances, hours, state and progress into display text and a colour. The unit
 * system starts from the user's static metric setting and then follows UseMetricChangedMessage
 * events on the UI thread; a change re-announces only the text that contains units. SetItem fills
 * the task list and then stores the interval, and storing it re-announces every derived property.
 * The name leaves out the hours part for an electric vehicle, which it checks by reading the
 * garage service's selected member at format time.
 */
using System;
using System.Linq;

using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Base;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.Maintenance
{
    public class ServiceIntervalItemViewModel : ItemViewModelBase<ServiceInterval>, IServiceIntervalItemViewModel
    {
        private readonly IEventHub eventHub;
        private readonly IGarageService garageService;
        private readonly Extensions.IThreadInvocationHelper threadHelper;

        #region Fields

        private IServiceIntervalTaskListViewModel _Tasks;
        private bool _IsMetric;
        private ServiceInterval _InternalItem;

        #endregion

        #region Properties

        // Delegated properties for InternalItem
        public Guid Id => InternalItem?.ServiceIntervalId ?? Guid.Empty;
        public string Name => GetName();
        public string Description => GetDescription();
        public string IntervalKey => InternalItem?.IntervalKey;
        public int ScheduledMiles => InternalItem?.Miles ?? default(int);
        public int ScheduledKilometers => InternalItem?.Kilometers ?? default(int);
        public int ScheduledHours => InternalItem?.Hours ?? default(int);
        public int DueInMeters => InternalItem?.DueInMeters ?? default(int);
        public int DueInHours => InternalItem?.DueInHours ?? default(int);
        public string DueInLabel => GetDueInLabel();
        public int ProgressPercent => GetProgressPercent();
        public string ProgressColor => GetProgressColor();
        public string IntervalState => InternalItem?.IntervalState;
        /// <summary>
        /// Each state flag compares IntervalState case-insensitively with one fixed name. When the
        /// state is null or any other text, all six flags are false.
        /// </summary>
        public bool IsCompleted => string.Equals(IntervalState, "Completed", StringComparison.InvariantCultureIgnoreCase);
        public bool IsUnknown => string.Equals(IntervalState, "Unknown", StringComparison.InvariantCultureIgnoreCase);
        public bool IsExpanded => InternalItem?.IsExpanded ?? default(bool);
        public bool IsInProgress => string.Equals(IntervalState, "InProgress", StringComparison.InvariantCultureIgnoreCase);
        public bool IsSkipped => string.Equals(IntervalState, "Skipped", StringComparison.InvariantCultureIgnoreCase);
        public bool IsOverdue => string.Equals(IntervalState, "Overdue", StringComparison.InvariantCultureIgnoreCase);
        public bool IsFuture => string.Equals(IntervalState, "Future", StringComparison.InvariantCultureIgnoreCase);

        public IServiceIntervalTaskListViewModel Tasks
        {
            get => _Tasks;
            set
            {
                if (object.Equals(_Tasks, value))
                {
                    return;
                }

                _Tasks = value;
                RaisePropertyChanged(() => Tasks);
            }
        }

        public DateTime? DismissedDate => InternalItem?.DismissedDate;
        /// <summary>
        /// This value stays nullable so that a missing reading can be told apart from 0, and the
        /// description and label check it for null. The dismissal hours fall back to 0 instead.
        /// </summary>
        public int? DismissedAtOdometerMeters => InternalItem?.DismissedAtOdometerMeters;
        public int DismissedAtHours => InternalItem?.DismissedAtHours ?? default(int);

        protected bool IsMetric
        {
            get => _IsMetric;
            set
            {
                // Only a real change goes on, so the metric event does not cause needless
                // refreshes when it repeats the current setting.
                if (_IsMetric == value)
                {
                    return;
                }

                _IsMetric = value;
                // These are exactly the members whose text depends on the unit system. Progress
                // and colour do not change with units, so they are not raised.
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => DueInLabel);
                RaisePropertyChanged(() => IsMetric);
            }
        }

        protected ServiceInterval InternalItem
        {
            get => _InternalItem;
            set
            {
                if (object.Equals(_InternalItem, value))
                {
                    return;
                }

                // All the listed properties are derived from this field, so all of them are
                // re-announced, including the computed text and colour.
                _InternalItem = value;
                RaisePropertyChanged(() => Id);
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => IntervalKey);
                RaisePropertyChanged(() => ScheduledMiles);
                RaisePropertyChanged(() => ScheduledKilometers);
                RaisePropertyChanged(() => ScheduledHours);
                RaisePropertyChanged(() => DueInMeters);
                RaisePropertyChanged(() => Description);
                RaisePropertyChanged(() => DueInLabel);
                RaisePropertyChanged(() => DueInHours);
                RaisePropertyChanged(() => ProgressPercent);
                RaisePropertyChanged(() => ProgressColor);
                RaisePropertyChanged(() => IntervalState);
                RaisePropertyChanged(() => IsCompleted);
                RaisePropertyChanged(() => IsUnknown);
                RaisePropertyChanged(() => IsInProgress);
                RaisePropertyChanged(() => IsSkipped);
                RaisePropertyChanged(() => IsOverdue);
                RaisePropertyChanged(() => IsFuture);
                RaisePropertyChanged(() => IsExpanded);
                RaisePropertyChanged(() => DismissedDate);
                RaisePropertyChanged(() => DismissedAtOdometerMeters);
                RaisePropertyChanged(() => DismissedAtHours);
                RaisePropertyChanged(() => InternalItem);
            }
        }

        #endregion

        public ServiceIntervalItemViewModel(IGarageService garageService, IEventHub eventHub, IServiceIntervalTaskListViewModel tasks, Extensions.IThreadInvocationHelper threadHelper)
        {
            this.threadHelper = threadHelper;
            this.garageService = garageService ?? throw new ArgumentNullException(nameof(garageService));
            this.eventHub = eventHub ?? throw new ArgumentNullException(nameof(eventHub));
            Tasks = tasks ?? throw new ArgumentNullException(nameof(tasks));
            // The value is read once here and then kept up to date only by the subscription below,
            // whose handler runs on the UI thread where bindings are updated.
            IsMetric = User.StaticUseMetricUnits;
            eventHub.SubscribeOnUiThread<UseMetricChangedMessage>(msg =>
            {
                IsMetric = msg.UseMetric;
            });
        }

        #region Public Methods

        public override bool Equals(ServiceInterval item)
        {
            // Matches the wrapped interval using the == operator of ServiceInterval.
            return InternalItem == item;
        }

        public override void SetItem(ServiceInterval item)
        {

            // A null interval clears the tasks through an empty sequence. The tasks are filled
            // before InternalItem is set, so both are in place when the property notifications
            // fire.
            Tasks.SetItems(item?.Tasks ?? Enumerable.Empty<ServiceTask>());

            InternalItem = item;
        }

        /// <summary>
        /// For example, with Kilometers 8000, Hours 250, metric units and a vehicle that is not
        /// electric, the name is 8000, the kilometre abbreviation, " / 250", the hour abbreviation
        /// and the Service text. With Hours 0 or an electric vehicle, the hours part is left out.
        /// With no interval the name is empty.
        /// </summary>
        private string GetName()
        {
            if (InternalItem == null)
                return string.Empty;

            if (ScheduledHours > 0 && !IsElectricVehicle())
            {
                return IsMetric
                    ? $"{ScheduledKilometers} {StringResources.UnitsKilometerAbbreviation} / {ScheduledHours} {StringResources.UnitsHourAbbreviation} {StringResources.Service}"
                    : $"{ScheduledMiles} {StringResources.UnitsMileAbbreviation} / {ScheduledHours} {StringResources.UnitsHourAbbreviation} {StringResources.Service}";
            }

            return IsMetric
                ? $"{ScheduledKilometers} {StringResources.UnitsKilometerAbbreviation} {StringResources.Service}"
                : $"{ScheduledMiles} {StringResources.UnitsMileAbbreviation} {StringResources.Service}";
        }

        private string GetDescription()
        {
            // The order of the checks decides which text wins. Skipped comes first, then overdue
            // at 100 percent or more, then the due distance for in progress or future, then the
            // completed-at odometer, then overdue below 100 percent. A completed interval with no
            // odometer reading falls through to the empty string.
            if (IsSkipped)
                return StringResources.NextServiceSkippedLabel ?? "";

            if (IsOverdue && ProgressPercent >= 100)
                return StringResources.NextServiceOverdueStateLabel;


            if (IsInProgress || IsFuture)
            {
                // DueInMeters is wrapped as a Distance and formatted in the user's miles or
                // kilometres with no decimals. The text falls back to "0" when the formatter
                // returns null.
                var dueInString = UserUnitsConverter.NumberAndUnits(Models.Units.Distance.InMeters(DueInMeters), UserUnits.MiKm, "F0") ?? "0";
                return StringResources.NextServiceDueInLabel + " " + dueInString;
            }

            if (IsCompleted)
            {
                if (DismissedAtOdometerMeters != null)
                {
                    var dueInString = UserUnitsConverter.NumberAndUnits(
                            Models.Units.Distance.InMeters((int)DismissedAtOdometerMeters), UserUnits.MiKm, "F0") ??
                                      "0";
                    return StringResources.NextServiceCompletedAtLabel + " " + dueInString;
                }
            }

            if (IsOverdue)
                return StringResources.NextServiceOverdueStateLabel ?? "";

            return string.Empty;
        }

        /// <summary>
        /// This text differs from GetDescription in its order (completed comes before skipped) and
        /// in its overdue case, which adds how far past due the interval is.
        /// </summary>
        private string GetDueInLabel()
        {
            if (IsInProgress || IsFuture)
            {
                var dueInString = UserUnitsConverter.NumberAndUnits(Models.Units.Distance.InMeters(DueInMeters), UserUnits.MiKm, "F0") ?? "0";
                return StringResources.NextServiceDueInLabel + " " + dueInString;
            }

            if (IsCompleted)
            {
                if (DismissedAtOdometerMeters != null)
                {
                    var dueInString = UserUnitsConverter.NumberAndUnits(Models.Units.Distance.InMeters((int)DismissedAtOdometerMeters), UserUnits.MiKm, "F0") ?? "0";
                    return StringResources.NextServiceCompletedAtLabel + " " + dueInString;
                }
            }

            if (IsSkipped)
                return StringResources.NextServiceSkippedLabel ?? "";

            if (IsOverdue)
            {
                // Math.Abs drops the sign, so a DueInMeters of -1500, for example, is shown as
                // 1500 meters converted into the user's units.
                var dueInString = UserUnitsConverter.NumberAndUnits(Math.Abs(Models.Units.Distance.InMeters(DueInMeters)), UserUnits.MiKm, "F0") ?? "0";
                return StringResources.NextServiceOverdueStateLabel +
                       StringResources.UpcomingServiceOverdueByLabel + dueInString;
            }

            return string.Empty;

        }

        /// <summary>
        /// Completed is green and skipped is gray. Any other state depends only on progress: 89
        /// gives green, while 90 and above, including overdue values past 100, give yellow.
        /// </summary>
        private string GetProgressColor()
        {
            if (IsCompleted)
                return "green";

            if (IsSkipped)
                return "gray";

            return GetProgressPercent() < 90 ? "green" : "yellow";
        }

        private int GetProgressPercent()
        {
            // A completed interval always reports 100, whatever progress the interval itself
            // carries. This also keeps the colour green through GetProgressColor.
            if (IsCompleted)
                return 100;

            return InternalItem?.ProgressPercent ?? default(int);
        }

        private bool IsElectricVehicle()
        {
            // With no selected vehicle this answers false, so the name still shows scheduled hours
            // when they are set.
            var vehicle = garageService.SelectedGarageMember;
            if (vehicle == null)
                return false;
            var garageType = vehicle.GetGaugeConfigurationType();
            return garageType.Value == Models.Gauge.GaugeConfigurationType.EV;
        }

        #endregion
    }
}
