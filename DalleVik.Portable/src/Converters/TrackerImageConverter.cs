using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Extensions
{
    public class TrackerImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string url && Uri.TryCreate(url, UriKind.Absolute, out var uri) ? ImageSource.FromUri(uri) : ImageSource.FromFile("IconGroupRideRider.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
