/*
 * Lets the user pick the restart lock delay for the vehicle passed in on navigation, from a fixed
 * list of minute values. On arrival, the option equal to the vehicle's current delay is marked.
 * Selecting an option writes it straight onto the shared Vehicle object, sends the vehicle to the
 * garage service, tags an analytics event and goes back. Zero appears as the no-delay option, with
 * a not-recommended subtext.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable.PageModels
{
    public class EngineLockoutEditPageModel : PageModelBase
    {
        #region --  Fields  --

        private readonly IGarageService garageService;

        private CommandEx selectTimeoutCommand;
        private CommandEx cancelCommand;

        private Vehicle vehicle;
        private List<LockoutTime> lockoutTimes;

        #endregion

        public EngineLockoutEditPageModel(IGarageService garageService)
        {
            this.garageService = garageService;
            // The options are in minutes, as the display strings show. Zero is listed last and
            // renders as the no-delay choice.
            this.LockoutTimes = new List<LockoutTime>
            {
                new LockoutTime(1),
                new LockoutTime(5),
                new LockoutTime(10),
                new LockoutTime(20),
                new LockoutTime(30),
                new LockoutTime(0)
            };
        }

        #region --  Properties  --

        public Vehicle Vehicle
        {
            get => vehicle;
            set
            {
                if (Equals(vehicle, value))
                {
                    return;
                }

                vehicle = value;

                RaisePropertyChanged(nameof(Vehicle));
            }
        }

        public List<LockoutTime> LockoutTimes
        {
            get => lockoutTimes;
            set
            {
                if (Equals(LockoutTimes, value))
                {
                    return;
                }

                lockoutTimes = value;

                RaisePropertyChanged(nameof(LockoutTimes));
            }
        }

        #endregion

        #region --  Commands  --

        public CommandEx SelectTimeoutCommand => selectTimeoutCommand ?? (selectTimeoutCommand =
            new CommandEx(async selectedLockoutTime =>
            {
                // The parameter must be a LockoutTime; any other type throws InvalidCastException
                // here.
                var lockoutTime = (LockoutTime)selectedLockoutTime;
                // Tell the calling page to update it's selected item.
                Vehicle.VehicleIntegrationProperties.RestartLockDelay = lockoutTime.Time;
                // Send a request to the backend to update this change.
                await garageService.UpsertVehicle(Vehicle, true, false, true);
                // The analytics event is tagged only after the upsert completes. If UpsertVehicle
                // throws, no event is tagged and the page does not go back, but the new delay is
                // already set on the Vehicle object.
                App.Localytics.TagEvent(AnalyticsEventTags.YouthPage.SetRestartLockDelay, new Dictionary<string, string>
                {
                    {"Lockout Time", lockoutTime.TimeString }
                });

                await GoBack(false);
            }));

        public CommandEx CancelCommand => cancelCommand ?? (cancelCommand =
            new CommandEx(async () => { await GoBack(false); }));

        #endregion

        #region --  Overrides  --

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            // Expects a Vehicle as the parameter. Null event args throw NullReferenceException,
            // and another parameter type throws InvalidCastException.
            Vehicle = (Vehicle)navEventArgs.Parameter;

            if (Vehicle.VehicleIntegrationProperties.RestartLockDelay.HasValue)
            {
                // A stored delay that is not one of the six options leaves none marked.
                LockoutTime selectedLockoutTime = LockoutTimes.FirstOrDefault(t =>
                    t.Time == Vehicle.VehicleIntegrationProperties.RestartLockDelay.Value);

                if (selectedLockoutTime != null)
                {
                    selectedLockoutTime.IsSelected = true;
                }
            }

            await Task.Delay(0);
        }

        #endregion

        #region --  Nested Classes  --

        public class LockoutTime
        {
            public LockoutTime(int time)
                : this(time, false)
            {
            }

            public LockoutTime(int time, bool selected)
            {
                Time = time;
                IsSelected = selected;
            }

            public int Time { get; set; }

            public string TimeString => GetLockoutDisplayTime(Time);

            /// <summary>
            /// Only the zero option gets the warning text; every other option gets an empty
            /// subtext.
            /// </summary>
            public string SubtextString => Time == 0 ? StringResources.NotRecommendedString : string.Empty;

            public bool IsSelected { get; set; }

            /// <summary>
            /// Maps minutes to a label. 0 gives NoDelayString, 1 gives "1 " plus MinuteString, and
            /// 5 gives "5 " plus MinutesString. Every value other than 0 and 1, negatives included,
            /// takes the plural form.
            /// </summary>
            public static string GetLockoutDisplayTime(int value)
            {
                bool isZero = value == 0;
                if (isZero)
                {
                    return StringResources.NoDelayString;
                }

                bool isSingular = value == 1;
                if (isSingular)
                {
                    return $"{value.ToString()} {StringResources.MinuteString}";
                }

                return $"{value.ToString()} {StringResources.MinutesString}";
            }
        }

        #endregion
    }
}
