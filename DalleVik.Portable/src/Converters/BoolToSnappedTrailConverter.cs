/*
 * Loads the snap-trail icon as a file ImageSource, using the disabled image for anything but a
 * true bool, so a null binding shows it disabled.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class BoolToSnappedTrailConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromFile(value is bool on && on ? "iconSnapTrail.png" : "iconSnapTrailDisabled.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
