/*
 * Presents one dealer in a list cell: whether a dealer is set, today's hours text with an open or
 * closed status, a command that hands the dealer to an injected info command, and a toggle for the
 * weekly hours view. Assigning Dealer raises change notifications for every derived property and
 * then computes TodaysHours from the current weekday. The TodaysHours setter in turn refreshes
 * IsOpenToday and TodaysStatus.
 */
using System;

using Splat;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.PageModels.Cells
{
    public class DealerCellViewModel : ViewModelBase, IEnableLogger
    {
        Dealer dealer = null;
        CommandEx showInfoCommand = null;
        string todaysHours;
        bool showWeeklyHours;

        public Dealer Dealer {
            get => dealer;
            // Notifies the derived properties before SetTodaysHours runs. A dealer without usable
            // hours leaves TodaysHours at its previous value, because SetTodaysHours only assigns
            // when every check passes.
            set
            {
                if (Object.Equals(dealer, value))
                    return;
                dealer = value;
                RaisePropertyChanged(() => HasDealer);
                RaisePropertyChanged(() => IsShowingTodayHours);
                RaisePropertyChanged(() => IsOpenToday);
                RaisePropertyChanged(() => TodaysStatus);
                RaisePropertyChanged(() => ShowInfoCommand);
                RaisePropertyChanged(() => ToggleHoursCommand);
                RaisePropertyChanged();
                SetTodaysHours();
            }
        }
        public bool HasDealer => Dealer != null;

        public bool IsShowingTodayHours => Dealer != null && Dealer.Hours != null && Dealer.HasOperatingHours ? true : false;

        public string TodaysHours {
            get => todaysHours;
            set
            {
                if (string.Equals(todaysHours, value, StringComparison.Ordinal))
                    return;
                todaysHours = value;
                RaisePropertyChanged(() => IsOpenToday);
                RaisePropertyChanged(() => TodaysStatus);
                RaisePropertyChanged(() => TodaysHours);
            }
        }

        public bool ShowWeeklyHours
        {
            get => showWeeklyHours;
            set
            {
                if (showWeeklyHours == value)
                    return;
                showWeeklyHours = value;
                RaisePropertyChanged(() => ToggleHoursCommand);
                RaisePropertyChanged(() => ShowWeeklyHours);
            }
        }

        /// <summary>
        /// Open means some hours text exists and it is not exactly the closed resource text. The
        /// string Equals used here is an ordinal, case-sensitive comparison.
        /// </summary>
        public bool IsOpenToday
        {
            get
            {
                // Reads Dealer only when one is set.
                if (Dealer == null || !Dealer.HasOperatingHours)
                    return false;
                else
                   return TodaysHours != null && !TodaysHours.Equals(StringResources.TopDrawerClosedText);
            }
        }

        public string TodaysStatus
        {
            get
            {
                if (Dealer == null || !Dealer.HasOperatingHours)
                    return string.Empty;
                else
                    return IsOpenToday ? StringResources.TopDrawerOpenTodayText : StringResources.TopDrawerClosedTodayText;
            }
        }

        public CommandEx ShowInfoCommand
        {
            // Each read wraps the stored command in a new CommandEx. The wrapper reads Dealer when
            // it executes, not when it is created, so it passes whichever dealer is current at
            // that moment.
            get => showInfoCommand == null ? null : new CommandEx(()=>showInfoCommand.Execute(Dealer));
            set
            {
                if (Object.Equals(showInfoCommand, value))
                    return;
                showInfoCommand = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Returns a new command on each read. When the dealer has no operating hours, the toggle
        /// forces the weekly view off instead of flipping it.
        /// </summary>
        public CommandEx ToggleHoursCommand => new CommandEx(
            () =>
            {
                ShowWeeklyHours = Dealer.HasOperatingHours ? !ShowWeeklyHours : false;
                return;
            });


        protected void SetTodaysHours()
        {
            if (Dealer != null  && Dealer.Hours != null
                && !Is.NullOrEmpty(Dealer.Hours.HoursByDay) && Dealer.HasOperatingHours) {
                 if (Dealer.HasOperatingHours) {
                     // Builds the HoursByDay key from the first three letters of the enum name in
                     // lower case, e.g. Wednesday gives "wed".
                     string currentDay = DateTime.Now.DayOfWeek.ToString().Substring (0, 3).ToLowerInvariant ();
                     Dealer.Hours.InitializeHoursByDay ();
                     var dayHours = Dealer.Hours.HoursByDay?[currentDay];
                     TodaysHours = dayHours.HoursDisplay;
                 }
            }
        }
    }
}
