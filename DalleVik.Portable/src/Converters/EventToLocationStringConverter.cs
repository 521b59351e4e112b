/*
 * Shows an event's formatted address; a null value, a non-Event, a missing Address or a null
 * AddressFormatted each collapse to an empty string through the null-conditional chain.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class EventToLocationStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as Event)?.Address?.AddressFormatted ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
