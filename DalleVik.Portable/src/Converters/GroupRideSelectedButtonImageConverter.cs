/*
 * Chooses the follow button image for a group ride from a following flag.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class GroupRideSelectedButtonImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true shows the following image. Null or a non-bool shows the follow
            // image.
            return ImageSource.FromFile(value is bool following && following ? "IconGroupRideFollowing.png" : "IconGroupRideFollow.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
