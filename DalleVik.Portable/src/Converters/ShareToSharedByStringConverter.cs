/*
 * Builds the "Shared by" line for a share.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ShareToSharedByStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = (value as Share)?.SharedByName;
            // A null share or a null or empty sharer name gives an empty string, so no bare
            // "Shared by" shows.
            return string.IsNullOrEmpty(name) ? string.Empty : string.Format(culture, "Shared by {0}", name);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
