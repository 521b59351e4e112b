/*
 * Serves both the message and the icon of the Explore page's connectivity state, choosing by the
 * binding's target type.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class HasConnectivityExplorePageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a boxed true counts as offline.
            var online = value is bool b && b;
            // A string target gets text, where online means no message. Any other target type gets
            // an icon file name.
            if (targetType == typeof(string))
                return online ? string.Empty : StringResources.TryAgainWithBetterConnectivity;
            return online ? "IconSearch.png" : "IconNoConnectivity.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
