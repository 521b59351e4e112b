/*
 * Runs the app's value converters directly through IValueConverter.Convert and checks their
 * outputs case by case. Run fixes the culture to en-US so number and date text does not depend on
 * the machine. Two tests go beyond converters: one calls RideAreaInfoViewModel helpers, and one
 * builds its expected dates from DateTime.Today.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DalleVik.Portable;
using DalleVik.Portable.Converters;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Community.Filters;
using Xamarin.Forms;
using Xunit;

namespace DalleVik.Tests.Portable.Ui
{
    public class ConverterRuleTests
    {
        /// <summary>
        /// Only the value, the parameter and the fixed en-US culture vary between calls; the target
        /// type is always object.
        /// </summary>
        private static object Run(IValueConverter converter, object value, object parameter = null)
            => converter.Convert(value, typeof(object), parameter, CultureInfo.GetCultureInfo("en-US"));

        [Fact]
        public void VisibilityConvertersShowOnlyWhatHasContent()
        {
            Assert.Equal(true, Run(new NotNullToBoolConverter(), new object()));
            Assert.Equal(false, Run(new NotNullToBoolConverter(), null));
            Assert.Equal(true, Run(new NullToBoolConverter(), null));
            // Whitespace-only text counts as having no value.
            Assert.Equal(false, Run(new StringHasValueConverter(), "  "));
            Assert.Equal(true, Run(new StringHasValueConverter(), "Main St"));
            Assert.Equal(true, Run(new StringNotNullOrEmptyConverter(), "Required"));
            Assert.Equal(false, Run(new StringNotNullOrEmptyConverter(), ""));
            Assert.Equal(false, Run(new IntGreaterThanZeroToBoolConverter(), 0));
            Assert.Equal(true, Run(new IntEqualsZeroToBoolConverter(), 0));
            // The parameter is the expected count as text: one item matches "1", two do not.
            Assert.Equal(true, Run(new CollectionCountEqualsToConverter(), new List<int> { 7 }, "1"));
            Assert.Equal(false, Run(new CollectionCountEqualsToConverter(), new List<int> { 7, 8 }, "1"));
        }

        [Fact]
        public void MaintenanceProgressIsClampedPercentAsFraction()
        {
            // The group runs its converters in order: 0 is raised to the minimum of 1, then
            // divided by 100 to give 0.01; 50 passes the clamp and becomes 0.5.
            var clamped = new ValueConverterGroup { new MinimumIntValueConverter { MinimumValue = 1 }, new PercentToDecimalFormatConverter() };
            Assert.Equal(0.01, (double)Run(clamped, 0), 6);
            Assert.Equal(0.5, (double)Run(clamped, 50), 6);
        }

        [Fact]
        public void DatesShowInTheGivenFormatAndFiltersBlankWhenUnset()
        {
            var date = new DateTime(2024, 3, 5, 14, 30, 0, DateTimeKind.Local);
            // The parameter is the format string, so the test date shows as month/day, 3/5.
            Assert.Equal("3/5", Run(new DateTimeToLocalFormattedDateStringConverter(), date, "M/d"));
            Assert.Equal(string.Empty, Run(new DateTimeToLocalFormattedDateStringConverter(), null, "M/d"));
            // An unset filter date yields a single space, not empty text.
            Assert.Equal(" ", Run(new NullableDateTimeToDateFilterFormatConverter(), null));
            // A set date yields a format string, not the formatted date.
            Assert.Equal("MMM d, yyyy", Run(new NullableDateTimeToDateFilterFormatConverter(), date));
        }

        [Fact]
        public void DurationsAndCountsAreShortened()
        {
            // Plain numbers are read as seconds: 3900 = 3600 (1 hour) + 300 (5 minutes). TimeSpans
            // are accepted as well.
            Assert.Equal("1h 5m", Run(new TimeToHrsMinsDurationStringConverter(), 3900));
            // Hours are not rolled over into days.
            Assert.Equal("26h 0m", Run(new TimeToHrsMinsDurationStringConverter(), TimeSpan.FromHours(26)));
            // The threshold is one full hour, inclusive: 60 minutes gives true, 59 gives false.
            Assert.Equal(true, Run(new TimeSpanTotalHoursToBoolConverter(), TimeSpan.FromMinutes(60)));
            Assert.Equal(false, Run(new TimeSpanTotalHoursToBoolConverter(), TimeSpan.FromMinutes(59)));
            // 1234 becomes 1.2K with one decimal, 2,500,000 given as a double becomes 2.5M, and 12
            // stays as it is.
            Assert.Equal("1.2K", Run(new IntOrDoubleToAbbreviatedStringConverter(), 1234));
            Assert.Equal("2.5M", Run(new IntOrDoubleToAbbreviatedStringConverter(), 2500000d));
            Assert.Equal("12", Run(new IntOrDoubleToAbbreviatedStringConverter(), 12));
        }

        [Fact]
        public void ARideAreaShowsOpenInItsSeasonInLaterYears()
        {
            var area = new TrailSystem { Season = new TrailSystem.TrailSystemSeason { Begin = new DateTime(2019, 6, 5), End = new DateTime(2019, 6, 20) } };
            // The season's dates are in an earlier year, yet a later-year date between its begin
            // and end days reads OPEN, so the year need not match.
            Assert.Equal("OPEN", DalleVik.Portable.PageModels.RideAreaInfoViewModel.GetIsOpenText(DalleVik.Portable.PageModels.RideAreaInfoViewModel.GetIsOpen(area, new DateTime(2025, 6, 10))));
        }

        [Fact]
        public void DealerNamesAreTitleCased()
        {
            // The letter after an apostrophe stays lower case.
            Assert.Equal("John's Powersports Inc", Run(new StringToTitleCaseConverter(), "JOHN'S POWERSPORTS INC"));
        }

        [Fact]
        public void ExploreLengthLabelsShowTheUsersUnit()
        {
            var label = new ExploreFilterMilesToKilometersLabelConverter();
            // The bool in the tuple picks the unit label, false for miles and true for kilometers.
            // The numbers appear as passed in, and a range tuple joins its two values with " - ".
            Assert.Equal("25 " + StringResources.UnitsMileAbbreviation, Run(label, (25d, false), LengthFilterConversionType.Min));
            Assert.Equal("40 - 1609 " + StringResources.UnitsKilometerAbbreviation, Run(label, (40d, 1609d, true), LengthFilterConversionType.Ranges));
            // A null value gives empty text.
            Assert.Equal(string.Empty, Run(label, null, LengthFilterConversionType.Min));
        }

        [Fact]
        public void ExploreDateRangesRunFromTodayToTheEndOfTheWeekOrMonth()
        {
            var today = DateTime.Today;
            // DayOfWeek counts Sunday as 0, so 6 minus it is the number of days left to Saturday:
            // 3 on a Wednesday, 0 on a Saturday.
            var saturday = today.AddDays(6 - (int)today.DayOfWeek);
            // The first of the month plus one month minus one day is the month's last day, such as
            // the 29th in a leap-year February.
            var monthEnd = new DateTime(today.Year, today.Month, 1).AddMonths(1).AddDays(-1);
            var dates = new ExploreFilterDateConverter();
            // The value is a format string whose {0} and {1} receive the start and end dates in
            // M/d form.
            Assert.Equal($"{today:M/d}|{saturday:M/d}", Run(dates, "{0}|{1}", DateType.ThisWeek));
            Assert.Equal($"{today:M/d}|{monthEnd:M/d}", Run(dates, "{0}|{1}", DateType.ThisMonth));
        }

        [Fact]
        public void ExploreFilterButtonsShowTextAndTheClearIconOnlyForSetFilters()
        {
            var visible = new ExploreFilterToBoolConverter();
            var thisWeek = new DateFilter(null, null, DateType.ThisWeek);
            var anyDate = new DateFilter(null, null, DateType.None);
            // With parameter "true" the result is true only for a set filter, so an unset
            // DateFilter and the placeholder string "•••" give false.
            Assert.Equal(true, Run(visible, thisWeek, "true"));
            Assert.Equal(false, Run(visible, anyDate, "true"));
            // With "false", an unset DateFilter gives true but an empty ExploreFilterSet gives
            // false.
            Assert.Equal(true, Run(visible, anyDate, "false"));
            Assert.Equal(false, Run(visible, "•••", "true"));
            Assert.Equal(false, Run(visible, new ExploreFilterSet(), "false"));
            // A plain string passes through unchanged as display text.
            Assert.Equal("•••", Run(new ExploreFilterToDisplayStringConverter(), "•••"));
            Assert.Equal("IconClose.png", Run(new ExploreFilterToImageSourceConverter(), thisWeek, "true"));
        }

        [Fact]
        public void LocationTextAbbreviatesStatesAndProvinces()
        {
            var states = new StateNameToAbbreviationConverter();
            Assert.Equal("IL", Run(states, "Illinois"));
            // Full names match regardless of case, Canadian provinces included.
            Assert.Equal("BC", Run(states, "british columbia"));
            Assert.Equal("WY", Run(states, "Wyoming"));
            // Text that is already abbreviated, or is not a known state or province, passes
            // through unchanged; null becomes empty text.
            Assert.Equal("MN", Run(states, "MN"));
            Assert.Equal("Bavaria", Run(states, "Bavaria"));
            Assert.Equal(string.Empty, Run(states, null));
        }

        [Fact]
        public void RecordedRideTimeShowsHoursAndMinutes()
        {
            // Seconds are dropped, not rounded, so 3:05:59 shows as 3:05, and hours past 24 are
            // not wrapped.
            Assert.Equal("3:05", Run(new RideRecordingActiveLengthTimeConverter(), new TimeSpan(3, 5, 59)));
            Assert.Equal("26:00", Run(new RideRecordingActiveLengthTimeConverter(), TimeSpan.FromHours(26)));
        }
    }
}
