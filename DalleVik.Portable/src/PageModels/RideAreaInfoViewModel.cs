/*
 * Shows one trail system for display. The TrailSystem setter is the only input. The read-only
 * Name, IsOpen, IsOpenText, SeasonText, TypeText and IsVisibleVehicleClassText are computed from
 * it by public static helpers that other code can also call directly. Open status combines an
 * override flag with a season window that is compared by month and day only, ignoring the year.
 * The constructor can also mark preview-feature users by reading the signed-in user on a
 * background thread.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Services;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using static DalleVik.Portable.TrailSystem;

namespace DalleVik.Portable.PageModels
{
    public class RideAreaInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Together these detect a DateTime whose date is default(DateTime), that is
        /// DateTime.MinValue. They format with the invariant culture so the match does not depend
        /// on the device language.
        /// </summary>
        private static readonly string defaultDateFormat = "MMMM d yyyy";
        private static readonly string defaultDateValue = "January 1 0001";
        private DeviceInformationServiceBase display;
        private AppSku currentRideType;
        private bool isPreviewFeatureUser;
        private TrailSystem trailSystem;

        /// <summary>
        /// authService and threadHelper are optional. The preview flag is looked up only when both
        /// are given, on a background thread and without awaiting. So IsPreviewFeatureUser may
        /// change after construction; without both services it stays false.
        /// </summary>
        public RideAreaInfoViewModel(
            DeviceInformationServiceBase display,
            IAuthenticationService authService = null,
            IThreadInvocationHelper threadHelper = null,
            AppSku currentRideType = AppSku.NONE)
        {
            Display = display;
            CurrentRideType = currentRideType;

            if (authService != null && threadHelper != null)
            {
                TaskExtensions.Forget(threadHelper.InvokeOnBackgroundThread(() =>
                {
                    var authUser = authService.CurrentAuthenticatedUser;

                    if (authUser != null)
                        IsPreviewFeatureUser = authUser.IsPreviewFeatureUser();
                }));
            }
        }

        public DeviceInformationServiceBase Display
        {
            get => display;
            private set
            {
                if (Equals(display, value)) return;

                display = value;
                RaisePropertyChanged();
            }
        }

        public AppSku CurrentRideType
        {
            get => currentRideType;
            private set
            {
                if (currentRideType == value) return;

                currentRideType = value;
                RaisePropertyChanged();
            }
        }

        public bool IsPreviewFeatureUser
        {
            get => isPreviewFeatureUser;
            private set
            {
                if (isPreviewFeatureUser == value) return;

                isPreviewFeatureUser = value;
                RaisePropertyChanged();
            }
        }

        public bool IsOpen => GetIsOpen(TrailSystem);

        public string IsOpenText => GetIsOpenText(IsOpen);

        public bool IsVisibleVehicleClassText => GetIsVisibleTrailSystemVehicleClass(TrailSystem);

        public string Name => TrailSystem != null && !string.IsNullOrWhiteSpace(TrailSystem.Name) ? TrailSystem.Name : string.Empty;

        public string SeasonText => GetSeasonText(TrailSystem);

        /// <summary>
        /// Raises a notification for each derived property before TrailSystem itself, because those
        /// getters compute from this field and have no setters of their own.
        /// </summary>
        public TrailSystem TrailSystem
        {
            get => trailSystem;
            set
            {
                if (Equals(trailSystem, value)) return;

                trailSystem = value;
                RaisePropertyChanged(nameof(IsOpen));
                RaisePropertyChanged(nameof(IsOpenText));
                RaisePropertyChanged(nameof(IsVisibleVehicleClassText));
                RaisePropertyChanged(nameof(Name));
                RaisePropertyChanged(nameof(SeasonText));
                RaisePropertyChanged(nameof(TypeText));
                RaisePropertyChanged(nameof(TrailSystem));
            }
        }

        public string TypeText => GetTrailSystemTypeText(TrailSystem);

        /// <summary>
        /// The resource name embeds the enum member's name, so renaming a member changes which file
        /// it looks for.
        /// </summary>
        public static ColorableImageSource GetVehicleClassColorableImageSource(
            TrailSystem.TrailSystemVehicleClass trailSystemVehicleClass)
        {
            switch (trailSystemVehicleClass)
            {
                // default(TrailSystemVehicleClass) cannot equal a listed value, or the switch
                // would not compile. It gets its own icon, e.g. ATV maps to
                // "DalleVik.Portable.Resources.IconLegendATV.png". Unlisted values yield null.
                case default(TrailSystemVehicleClass):
                case TrailSystemVehicleClass.ATV:
                case TrailSystemVehicleClass.HLV:
                case TrailSystemVehicleClass.OHM:
                case TrailSystemVehicleClass.OHV:
                case TrailSystemVehicleClass.ORM:
                case TrailSystemVehicleClass.ORV:
                case TrailSystemVehicleClass.ROV:
                case TrailSystemVehicleClass.ROV50:
                case TrailSystemVehicleClass.SNO:
                    return new ColorableImageSource($"{nameof(DalleVik)}.{nameof(Portable)}.Resources.IconLegend{trailSystemVehicleClass}.png");
                default:
                    return null;
            }
        }

        public static bool GetIsOpen(TrailSystem trailSystem)
        {
            return GetIsOpen(trailSystem, SyncTime.UtcNow);
        }

        /// <summary>
        /// This overload takes the date to test, so callers can check any day. The one-argument
        /// form uses SyncTime.UtcNow.
        /// </summary>
        public static bool GetIsOpen(TrailSystem trailSystem, DateTime currentDate)
        {
            if (trailSystem == null)
                return false;

            // A Closed override wins over any season dates.
            if (trailSystem.AccessibilityOverride == TrailSystem.TrailSystemAccessibility.Closed)
                return false;

            // A missing season, or either bound missing, counts as open all year.
            if (trailSystem.Season == null || trailSystem.Season.Begin == null || trailSystem.Season.End == null)
                return true;

            var startDate = trailSystem.Season.Begin.Value;
            var endDate = trailSystem.Season.End.Value;

            // A bound left at the default date counts as closed.
            if (IsDefaultDate(startDate.Date) || IsDefaultDate(endDate.Date))
                return false;

            // dayResult starts true, so months strictly inside the window pass on the month alone.
            // Only the start and end months also check the day.
            var monthResult = false;
            var dayResult = true;
            // A window that does not wrap, e.g. May 1–Sep 30. On Sep 30 the month 9 lies between 5
            // and 9 and is the end month, and 30 <= 30, so the result is open.
            if (startDate.Month < endDate.Month)
            {
                monthResult = currentDate.Month >= startDate.Month && currentDate.Month <= endDate.Month;
                if (currentDate.Month == startDate.Month)
                    dayResult = currentDate.Day >= startDate.Day;
                else if (currentDate.Month == endDate.Month)
                    dayResult = currentDate.Day <= endDate.Day;
            }
            else if (startDate.Month > endDate.Month)
            {
                // A window that wraps the year end, e.g. Nov 15–Mar 31. Jan 10 passes because 1 <=
                // 3 and is neither bound's month, so it is open. Nov 10 is the start month but 10
                // < 15, so it is closed.
                monthResult = currentDate.Month >= startDate.Month || currentDate.Month <= endDate.Month;
                if (currentDate.Month == startDate.Month)
                    dayResult = currentDate.Day >= startDate.Day;
                else if (currentDate.Month == endDate.Month)
                    dayResult = currentDate.Day <= endDate.Day;
            }
            else
            {
                // Both bounds fall in one month, e.g. Jun 5–Jun 20. This branch compares days
                // only, so the year of either bound does not matter.
                if (startDate.Day < endDate.Day)
                {
                    monthResult = currentDate.Month == startDate.Month;
                    dayResult = currentDate.Day >= startDate.Day && currentDate.Day <= endDate.Day;
                }
                else
                {
                    // The start falls on or after the end in the same month. Every month
                    // qualifies, and the day test decides only within that month.
                    monthResult = true;
                    dayResult = currentDate.Month != startDate.Month || currentDate.Day >= startDate.Day || currentDate.Day <= endDate.Day;
                }
            }

            return monthResult && dayResult;
        }

        public static string GetIsOpenText(bool isOpen)
        {
            // Upper-cases the enum names, giving OPEN or CLOSED.
            return isOpen ? TrailSystem.TrailSystemAccessibility.Open.ToString().ToUpper() : TrailSystem.TrailSystemAccessibility.Closed.ToString().ToUpper();
        }

        /// <summary>
        /// True only when there is at least one vehicle class. A null trail system or a null list
        /// gives false.
        /// </summary>
        public static bool GetIsVisibleTrailSystemVehicleClass(TrailSystem trailSystem)
        {
            if (trailSystem == null)
                return false;

            if (trailSystem.VehicleClasses == null)
                return false;

            return trailSystem.VehicleClasses.Count > 0;
        }

        /// <summary>
        /// A missing trail system, season or either bound gives the not-available text. Otherwise
        /// the result is the season label, a colon, then the start and end dates joined by a
        /// hyphen.
        /// </summary>
        public static string GetSeasonText(TrailSystem trailSystem)
        {
            var notAvailableText = StringResources.RideAreaSeasonNotAvailable;
            if (trailSystem == null)
                return notAvailableText;

            if (trailSystem.Season == null || !trailSystem.Season.Begin.HasValue || !trailSystem.Season.End.HasValue)
            {
                return notAvailableText;
            }
            var startDate = trailSystem.Season.Begin.Value;
            var endDate = trailSystem.Season.End.Value;

            return $"{StringResources.RideAreaSeason}: {startDate.Date.ToAbbreviatedMonthAndDay()}-{endDate.Date.ToAbbreviatedMonthAndDay()}";
        }

        public static string GetTrailSystemTypeText(TrailSystem trailSystem)
        {
            if (trailSystem == null)
                return StringResources.TrailSystem;

            switch (trailSystem.TypeIndicator)
            {
                // TrailSystemType.All (never set), like a missing trail system, shows the generic trail
                // system label.
                case TrailSystemType.All:
                    return StringResources.TrailSystem;
                default:
                    return trailSystem.TypeIndicator.GetDisplayValue();
            }
        }

        /// <summary>
        /// Only month, day and year are formatted, so the time of day never affects the result. For
        /// example, DateTime.MinValue at any time matches.
        /// </summary>
        public static bool IsDefaultDate(DateTime date)
        {
            return date.ToString(defaultDateFormat, CultureInfo.InvariantCulture) == defaultDateValue;
        }
    }
}
