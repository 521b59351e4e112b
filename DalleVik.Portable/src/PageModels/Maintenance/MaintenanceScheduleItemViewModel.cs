/*
 * Presents one maintenance schedule to the UI: it holds a MaintenanceSchedule together with a list
 * view model of its service intervals, and singles out the current interval and its two
 * neighbours. SetItem fills the interval list first and then stores the schedule, so the change
 * notifications raised when the schedule is stored are read against the new intervals. The current
 * interval is looked up anew on each read by asking the maintenance service for a key and matching
 * it against the list. Previous and next are the list entries directly before and after it.
 */
using System;
using System.Linq;

using DalleVik.Portable.Models;
using DalleVik.Portable.PageModels.Base;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels.Maintenance
{
    public class MaintenanceScheduleItemViewModel : ItemViewModelBase<MaintenanceSchedule>, IMaintenanceScheduleItemViewModel
    {
        #region Fields

        private readonly IMaintenanceService maintenanceService;

        private IServiceIntervalListViewModel _Intervals;
        private MaintenanceSchedule _InternalItem;

        #endregion

        #region Properties

        // Delegated properties for InternalItem
        public string ModelNumber => InternalItem?.ModelNumber;
        public string LanguageCode => InternalItem?.LanguageCode;
        /// <summary>
        /// Reads 0 rather than null when no schedule is set, like CurrentHours below.
        /// </summary>
        public int CurrentOdometerMeters => InternalItem?.CurrentOdometerMeters ?? default(int);
        public int CurrentHours => InternalItem?.CurrentHours ?? default(int);

        // Properties

        public IServiceIntervalItemViewModel PreviousInterval
        {
            get
            {
                // IndexOf gives -1 when CurrentInterval is null or not in the list, and the ??
                // gives -1 when there is no list. Index 0 is the first interval, which has no
                // predecessor, so only indexes of 1 or more go on.
                var currentIndex = Intervals?.IndexOf(CurrentInterval) ?? -1;
                if (currentIndex > 0)
                {
                    var previousIndex = currentIndex - 1;
                    if (previousIndex >= 0 && previousIndex < Intervals.Count)
                    {
                        return Intervals.ElementAtOrDefault(previousIndex);
                    }
                }

                return null;
            }
        }

        public IServiceIntervalItemViewModel CurrentInterval
        {
            get
            {
                // Nothing is cached: the service is asked on every read, so the result follows
                // InternalItem as soon as it changes.
                var currentIntervalKey = maintenanceService.GetCurrentIntervalKey(this.InternalItem);
                // Matches on IntervalKey. With duplicate keys the first in list order wins, and
                // when no key matches the result is null.
                return Intervals?.FirstOrDefault(i => i.IntervalKey == currentIntervalKey);
            }
        }

        public IServiceIntervalItemViewModel NextInterval
        {
            get
            {
                var currentIndex = Intervals?.IndexOf(CurrentInterval) ?? -1;
                // For example, with 5 intervals and the current one at index 4, nextIndex is 5,
                // which fails the Count check, so the last interval has no next one and null is
                // returned.
                if (currentIndex != -1)
                {
                    var nextIndex = currentIndex + 1;
                    if (nextIndex >= 0 && nextIndex < Intervals.Count)
                    {
                        return Intervals.ElementAtOrDefault(nextIndex);
                    }
                }

                return null;
            }
        }

        public IServiceIntervalListViewModel Intervals
        {
            get => _Intervals;
            set
            {
                // The check skips the notifications when the same list is assigned again.
                if (object.Equals(_Intervals, value))
                {
                    return;
                }

                _Intervals = value;
                // The three interval properties are computed from the list, so bindings to them
                // must be refreshed whenever the list is replaced.
                RaisePropertyChanged(() => PreviousInterval);
                RaisePropertyChanged(() => CurrentInterval);
                RaisePropertyChanged(() => NextInterval);
                RaisePropertyChanged(() => Intervals);
            }
        }

        protected MaintenanceSchedule InternalItem
        {
            get => _InternalItem;
            set
            {
                if (object.Equals(_InternalItem, value))
                {
                    return;
                }

                // Every delegated and derived property reads through this field, so all of them
                // are re-announced together.
                _InternalItem = value;
                RaisePropertyChanged(() => ModelNumber);
                RaisePropertyChanged(() => LanguageCode);
                RaisePropertyChanged(() => CurrentOdometerMeters);
                RaisePropertyChanged(() => CurrentHours);
                RaisePropertyChanged(() => CurrentInterval);
                RaisePropertyChanged(() => PreviousInterval);
                RaisePropertyChanged(() => NextInterval);
                RaisePropertyChanged(() => InternalItem);
            }
        }

        #endregion

        #region Constructor

        public MaintenanceScheduleItemViewModel(IMaintenanceService maintenanceService, IServiceIntervalListViewModel intervals)
        {
            this.maintenanceService = maintenanceService ?? throw new ArgumentNullException(nameof(maintenanceService));
            // Assigning through the property runs the setter's notifications during construction.
            // A null list throws here, so later members can use Intervals without guarding it.
            Intervals = intervals ?? throw new ArgumentNullException(nameof(intervals));
        }

        #endregion

        #region Public Methods

        public override bool Equals(MaintenanceSchedule item)
        {
            // Matches the wrapped schedule using the == operator of MaintenanceSchedule.
            return InternalItem == item;
        }

        public override void SetItem(MaintenanceSchedule item)
        {
            // A null schedule clears the list through an empty sequence. This must run before
            // InternalItem is set, so the Current, Previous and Next notifications that setter
            // raises see the intervals of the new schedule.
            Intervals.SetItems(item?.Intervals ?? Enumerable.Empty<ServiceInterval>());

            InternalItem = item;
        }

        public IServiceIntervalItemViewModel GetNextService(int odometer)
        {
            // Returns the first interval in list order that is in progress or overdue, or null
            // when there is none. The odometer argument is not used in the lookup.
            return Intervals?.FirstOrDefault(i => i.IsInProgress || i.IsOverdue);
        }

        #endregion
    }
}
