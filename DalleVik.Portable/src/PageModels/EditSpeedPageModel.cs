/*
 * Shows a speed picker whose range and step come from the EditSpeedArguments passed in on
 * navigation. The chosen speed is written back into that same arguments object before the page
 * goes back. The caller therefore reads the result from the reference it passed, because nothing
 * else is returned. Speeds are built as whole miles per hour, and any earlier selection is marked
 * by matching its rounded value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;

namespace DalleVik.Portable.PageModels
{
    public class EditSpeedPageModel : PageModelBase
    {
        private CommandEx selectSpeedCommand;
        private CommandEx cancelCommand;

        private List<SpeedWrapper> speeds;
        private EditSpeedArguments args;

        #region --  Properties  --

        public List<SpeedWrapper> Speeds
        {
            get => speeds;
            set
            {
                if (Equals(Speeds, value))
                {
                    return;
                }

                speeds = value;

                RaisePropertyChanged(nameof(Speeds));
            }
        }

        public EditSpeedArguments Arguments
        {
            get => args;
            private set
            {
                if (Equals(args, value))
                {
                    return;
                }

                args = value;

                RaisePropertyChanged(nameof(Arguments));
            }
        }

        #endregion

        #region --  Commands  --

        public CommandEx SelectSpeedCommand => selectSpeedCommand ?? (selectSpeedCommand = new CommandEx(async obj =>
        {
            var speedWrapper = (SpeedWrapper)obj;

            // Converted back to a whole number of miles per hour. Values built by CreateSpeedsList
            // are whole numbers, so they return unchanged.
            Arguments.SelectedSpeed = Convert.ToInt32(speedWrapper.Speed.MilesPerHour);

            await GoBack(false);
        }));

        public CommandEx CancelCommand => cancelCommand ?? (cancelCommand =
            new CommandEx(async () => { await GoBack(false); }));

        #endregion

        #region --  Overrides  --

        protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
        {
            if (navEventArgs?.Parameter is EditSpeedArguments args)
            {
                this.Arguments = args;
                // The list is rebuilt on every arrival, so a new range or interval in the
                // arguments takes effect.
                Speeds = CreateSpeedsList();

                if (Arguments.SelectedSpeed.HasValue)
                {
                    // If the stored speed is not in the list, for example because it is off the
                    // interval, nothing is marked.
                    SpeedWrapper selectedSpeed = Speeds.FirstOrDefault(s =>
                        (int)Math.Round(s.Speed.MilesPerHour) == Arguments.SelectedSpeed.Value);

                    if (selectedSpeed != null)
                    {
                        selectedSpeed.IsSelected = true;
                    }
                }

                // Only gives the async method something to await. The delay task is already
                // complete.
                await Task.Delay(0);
            }
        }

        #endregion

        #region --  Private Methods  --

        /// <summary>
        /// Keeps the multiples of the interval, not steps counted from the minimum. With min 10,
        /// max 30 and interval 5, Range(10, 21) gives 10 to 30, and the filter keeps 10, 15, 20, 25
        /// and 30. With min 12, the result is 15, 20, 25 and 30. An interval of zero makes % throw
        /// DivideByZeroException. A max below min gives Range a negative count, which throws.
        /// </summary>
        private List<SpeedWrapper> CreateSpeedsList() =>
            Enumerable.Range(Arguments.PickerMinSpeed, (Arguments.PickerMaxSpeed - Arguments.PickerMinSpeed) + 1)
                .Where(n => n % Arguments.PickerValuesInterval == 0)
                .Select(i => new SpeedWrapper(Speed.InMilesPerHour(i))).ToList();

        #endregion

        #region --  Nested Classes  --

        /// <summary>
        /// Pairs a speed with a selection flag for the list. IsSelected is a plain auto-property,
        /// so setting it raises no change notification.
        /// </summary>
        public class SpeedWrapper
        {
            public SpeedWrapper(Speed speed)
            {
                Speed = speed;
            }

            public Speed Speed { get; set; }

            public bool IsSelected { get; set; }
        }

        #endregion
    }
}
