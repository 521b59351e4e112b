using System;
using System.Globalization;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// The location icon of a vehicle's product line, encircled (the small map marker) unless
    /// asked otherwise.
    /// </summary>
    public class VehicleToLocationIconConverter : IValueConverter
    {
        private readonly bool getEncircledIcon;

        public VehicleToLocationIconConverter() : this(true)
        {
        }

        public VehicleToLocationIconConverter(bool getEncircledIcon)
        {
            this.getEncircledIcon = getEncircledIcon;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var icon = (value as IGarageable)?.AppSku.GetLocationIcon(getEncircledIcon);
            if (icon == null)
                return null;
            return targetType == typeof(string) ? (object)icon : new ColorableImageSource(icon);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
