/*
 * Picks the image for a ride on the Rides tab from its snapshot list.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class RidesTabSnapshotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the first snapshot with a non-empty URL, skipping null entries. A null or
            // non-snapshot list, or one with no usable URL, gives null.
            return (value as IEnumerable<Snapshot>)?.FirstOrDefault(s => !string.IsNullOrEmpty(s?.Url))?.Url;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
