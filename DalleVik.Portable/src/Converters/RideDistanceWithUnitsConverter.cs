/*
 * Formats a ride distance with units, showing a configurable text when there is no value.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Extensions
{
    public class RideDistanceWithUnitsConverter : IValueConverter
    {
        /// <summary>
        /// Shown for a null value. It defaults to an empty string.
        /// </summary>
        public string DisplayIfNull { get; set; } = string.Empty;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return DisplayIfNull;
            // A bool parameter overrides the app-wide metric setting for this binding. A fresh
            // distance converter is created on each call and does the formatting.
            return UserUnitsConverter.CreateForDistance().Convert(value, targetType, parameter is bool metric ? metric : ModelBase.StaticUseMetricUnits, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
