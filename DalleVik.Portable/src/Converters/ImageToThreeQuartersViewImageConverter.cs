/*
 * Turns an image file name into its three-quarter view variant by inserting a suffix before the
 * ".png" extension.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ImageToThreeQuartersViewImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var image = value as string;
            // For example, "Bike.png" has length 8, so the suffix goes in at index 4, giving
            // "BikeThreeQuarters.png". Non-png names pass unchanged, and a non-string becomes
            // null.
            return string.IsNullOrEmpty(image) || !image.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? image : image.Insert(image.Length - 4, "ThreeQuarters");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
