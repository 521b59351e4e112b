/*
 * Turns a nullable DateTime into relative text: "just now" under one minute, "Today" or
 * "Yesterday" with a local clock time, otherwise a full local date and time. The value is
 * converted to UTC before the elapsed time is measured against DateTime.UtcNow.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class TimeAndDateGeneralConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives an empty string; a boxed value of any other type fails this cast.
            var dateTimeToConvert = (DateTime?)value;

            if (dateTimeToConvert == null)
                return string.Empty;

            return BuildGeneralTimeAndDate(dateTimeToConvert.Value.ToUniversalTime());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static String BuildGeneralTimeAndDate(DateTime dateTimeToConvert)
        {
            // Whole minutes and days are truncated, so an elapsed 90 minutes gives 90 and 0
            // (Today), 30 hours gives day 1 (Yesterday), and 49 hours gives day 2 (full date).
            var timeElapsed = DateTime.UtcNow - dateTimeToConvert;

            var totalMinutes = (int)timeElapsed.TotalMinutes;
            var totalDays = (int)timeElapsed.TotalDays;

            if (totalMinutes < 1)
            {
                return StringResources.GeneralTimeFormatJustNow;
            }

            // "Today" means less than 24 hours elapsed, not the same calendar date, so last
            // night's time can show as Today.
            if (totalDays < 1)
            {
                // The clock time is formatted from the UTC value passed in, converted back to
                // local time.
                return $"{StringResources.Today}, {dateTimeToConvert.ToLocalTime().ToString("hh:mm tt")}";
            }

            if (totalDays == 1)
            {
                return $"{StringResources.TimeElapsedConverterYesterday.ToTitleCase()}, {dateTimeToConvert.ToLocalTime().ToString("hh:mm tt")}";
            }

            return $"{dateTimeToConvert.ToLocalTime().ToString("MM/dd/yy, hh:mm tt")}";
        }
    }
}
