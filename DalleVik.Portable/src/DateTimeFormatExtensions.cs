/*
 * Formats DateTime values as display strings using the current thread culture, either through
 * standard format strings or by trimming that culture's own patterns. ToRelativeDateTime picks its
 * wording from the elapsed time.
 */
using System;
using System.Threading;

namespace DalleVik.Portable
{
    public static class DateTimeFormatExtensions
    {
        public static string ToShortDateFormat(this DateTime dateTime) 
        {
            return dateTime.ToString("d");
        }

        public static string ToMonthDayFormat(this DateTime dateTime) 
        {
            return dateTime.ToString("M");
        }

        public static string ToMonthYearFormat(this DateTime dateTime)
        {
            return dateTime.ToString("MMMM") + " " + dateTime.ToString("yyyy");
        }

        public static string ToMonthDayYearFormat(this DateTime dateTime)
        {
            return dateTime.ToString(MonthDayYearPattern()) ?? "";
        }

        public static string ToMonthDayYearWithoutCommasFormat(this DateTime dateTime)
        {
            var format = MonthDayYearPattern().Replace(",", string.Empty).Trim();
            return dateTime.ToString(format) ?? "";
        }

        /// <summary>
        /// Drops the weekday from the long date pattern, so en-US "dddd, MMMM d, yyyy" becomes
        /// "MMMM d, yyyy", and ToMonthDayYearWithoutCommasFormat then turns that into "MMMM d
        /// yyyy".
        /// </summary>
        public static string MonthDayYearPattern()
        {
            return Thread.CurrentThread.CurrentCulture.DateTimeFormat.LongDatePattern.Replace("dddd,", string.Empty).Replace("dddd", string.Empty).Trim();
        }

        public static string ToShortTimeFormat(this DateTime dateTime) 
        {
            // "g" gives the short date followed by the short time, not the time alone.
            return dateTime.ToString("g");
        }

        public static string ToAbbreviatedMonthAndDay(this DateTime dateTime)
        {
            // Shortens the full month name in the culture's month-day pattern, so "MMMM d" becomes
            // "MMM d" and prints an abbreviated month such as "Jan 5".
            var format = Thread.CurrentThread.CurrentCulture.DateTimeFormat.MonthDayPattern.Replace("MMMM", "MMM");
            return dateTime.ToString(format);
        }

        public static string ToAbbreviatedMonthDayYear(this DateTime dateTime) 
        {
            var format = Thread.CurrentThread.CurrentCulture.DateTimeFormat.MonthDayPattern.Replace("MMMM", "MMM");
            return dateTime.ToString(format + ", yyyy");
        }

        public static string ToPartialFullDateShortTime(this DateTime dateTime)
        {
            var format = Thread.CurrentThread.CurrentCulture.DateTimeFormat.MonthDayPattern.Replace("MMMM", "MMM");
            return dateTime.ToString("dddd, " + format) + " " + dateTime.ToString("t");
        }

        public static string ToDayShortTime(this DateTime dateTime)
        {
            return dateTime.ToString("ddd") + " " + dateTime.ToString("t");
        }

        public static string ToPartialFullDateWithYearShortTime(this DateTime dateTime)
        {
            var format = Thread.CurrentThread.CurrentCulture.DateTimeFormat.MonthDayPattern.Replace("MMMM", "MMM");
            return dateTime.ToString("dddd, " + format + ", yyyy") + " " + dateTime.ToString("t");
        }

        public static string ToShortDateFormatWithTwoDigitYear(this DateTime dateTime)
        {           
            // Only a four-digit "yyyy" is shortened; a pattern already using "yy" passes through
            // unchanged.
            var format = Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.Replace("yyyy", "yy");
            return dateTime.ToString(format) ?? "";
        }

        public static string ToRelativeDateTime(this DateTime dateTimeToConvert)
        {
            var dateTime = dateTimeToConvert;
            // Only Utc values are converted; Local and Unspecified values are taken as already
            // local.
            if (dateTimeToConvert.Kind == DateTimeKind.Utc)
            {
                dateTime = dateTimeToConvert.ToLocalTime();
            }

            var timeSpan = DateTime.Now - dateTime;
            // The casts truncate toward zero, so 90 minutes ago gives elapsedMins 90 and
            // elapsedDays 0, and 47 hours ago gives elapsedDays 1.
            var elapsedMins = (int) timeSpan.TotalMinutes;
            var elapsedDays = (int) timeSpan.TotalDays;

            // Future times give a negative count and also land here.
            if (elapsedMins < 1)
            {
                return StringResources.GeneralTimeFormatJustNow;
            }
            else
            {
                // Today here means within the last 24 hours, not the same calendar day.
                if (elapsedDays < 1)
                {
                    return StringResources.Today + ", " + dateTime.ToString("h:mm tt");
                }
                else
                {
                    if (elapsedDays == 1)
                    {
                        return StringResources.TimeElapsedConverterYesterday.ToTitleCase() + ", " + dateTime.ToString("h:mm tt");
                    }
                    else
                    {
                        // In this custom pattern "/" is replaced by the culture's date separator
                        // and "tt" by its AM/PM designator.
                        return dateTime.ToString("M/dd/yy, h:mm tt");
                    }
                }
            }
        }
    }
}
