using System;
using System.Collections.Generic;
using System.Globalization;
using DalleVik.Portable.Converters;
using Xamarin.Forms;
using Xunit;

namespace DalleVik.Tests.Portable.Ui
{
    public class ConverterRuleTests
    {
        private static object Run(IValueConverter converter, object value, object parameter = null)
            => converter.Convert(value, typeof(object), parameter, CultureInfo.GetCultureInfo("en-US"));

        [Fact]
        public void VisibilityConvertersShowOnlyWhatHasContent()
        {
            Assert.Equal(true, Run(new NotNullToBoolConverter(), new object()));
            Assert.Equal(false, Run(new NotNullToBoolConverter(), null));
            Assert.Equal(true, Run(new NullToBoolConverter(), null));
            Assert.Equal(false, Run(new StringHasValueConverter(), "  "));
            Assert.Equal(true, Run(new StringHasValueConverter(), "Main St"));
            Assert.Equal(true, Run(new StringNotNullOrEmptyConverter(), "Required"));
            Assert.Equal(false, Run(new StringNotNullOrEmptyConverter(), ""));
            Assert.Equal(false, Run(new IntGreaterThanZeroToBoolConverter(), 0));
            Assert.Equal(true, Run(new IntEqualsZeroToBoolConverter(), 0));
            Assert.Equal(true, Run(new CollectionCountEqualsToConverter(), new List<int> { 7 }, "1"));
            Assert.Equal(false, Run(new CollectionCountEqualsToConverter(), new List<int> { 7, 8 }, "1"));
        }

        [Fact]
        public void MaintenanceProgressIsClampedPercentAsFraction()
        {
            var clamped = new ValueConverterGroup { new MinimumIntValueConverter { MinimumValue = 1 }, new PercentToDecimalFormatConverter() };
            Assert.Equal(0.01, (double)Run(clamped, 0), 6);
            Assert.Equal(0.5, (double)Run(clamped, 50), 6);
        }

        [Fact]
        public void DatesShowInTheGivenFormatAndFiltersBlankWhenUnset()
        {
            var date = new DateTime(2024, 3, 5, 14, 30, 0, DateTimeKind.Local);
            Assert.Equal("3/5", Run(new DateTimeToLocalFormattedDateStringConverter(), date, "M/d"));
            Assert.Equal(string.Empty, Run(new DateTimeToLocalFormattedDateStringConverter(), null, "M/d"));
            Assert.Equal(" ", Run(new NullableDateTimeToDateFilterFormatConverter(), null));
            Assert.Equal("MMM d, yyyy", Run(new NullableDateTimeToDateFilterFormatConverter(), date));
        }

        [Fact]
        public void DurationsAndCountsAreShortened()
        {
            Assert.Equal("1h 5m", Run(new TimeToHrsMinsDurationStringConverter(), 3900));
            Assert.Equal("26h 0m", Run(new TimeToHrsMinsDurationStringConverter(), TimeSpan.FromHours(26)));
            Assert.Equal(true, Run(new TimeSpanTotalHoursToBoolConverter(), TimeSpan.FromMinutes(60)));
            Assert.Equal(false, Run(new TimeSpanTotalHoursToBoolConverter(), TimeSpan.FromMinutes(59)));
            Assert.Equal("1.2K", Run(new IntOrDoubleToAbbreviatedStringConverter(), 1234));
            Assert.Equal("2.5M", Run(new IntOrDoubleToAbbreviatedStringConverter(), 2500000d));
            Assert.Equal("12", Run(new IntOrDoubleToAbbreviatedStringConverter(), 12));
        }

        [Fact]
        public void DealerNamesAreTitleCased()
        {
            Assert.Equal("John's Powersports Inc", Run(new StringToTitleCaseConverter(), "JOHN'S POWERSPORTS INC"));
        }
    }
}
