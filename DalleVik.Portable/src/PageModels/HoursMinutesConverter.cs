/*
 * Formats a TimeSpan as whole hours and two-digit minutes for binding. It converts one way only,
 * because ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
	/// <summary>
	/// Shows a TimeSpan as hours and minutes, 2:05 for 125 minutes.
	/// </summary>
	public class HoursMinutesConverter : IValueConverter
	{
		public static string ToHoursMinutes(TimeSpan span)
		{
			// TotalHours is truncated, so days fold into hours: 1 day, 2 hours and 5 minutes gives
			// "26:05".
			return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}", (int)span.TotalHours, span.Minutes);
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null value or any other type shows empty text.
			return value is TimeSpan span ? ToHoursMinutes(span) : string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
	}
}
