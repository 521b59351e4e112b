/*
 * Measures how far a coordinate lies from the device's current location in meters, and can pass
 * the result through a unit converter given as the parameter.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using Xamarin.Forms;

namespace DalleVik.Portable.Extensions
{
    public class DistanceToUserConverter : IValueConverter
    {
        private readonly ILocationService locationService;

        /// <summary>
        /// Builds the converter with the location service resolved from AppIoC, for use where no
        /// service is injected.
        /// </summary>
        public static DistanceToUserConverter CreateDefault() => new DistanceToUserConverter(AppIoC.Resolve<ILocationService>());

        public DistanceToUserConverter(ILocationService locationService)
        {
            this.locationService = locationService;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is GeoCoordinate coordinate) || !locationService.HasValidCurrentLocation())
                return parameter is IValueConverter ? null : (object)double.MaxValue;
            var here = locationService.GetCurrentLocation();
            var meters = coordinate.DistanceInMeters(new GeoCoordinate(here.Latitude, here.Longitude));
            return parameter is IValueConverter units ? units.Convert(meters, targetType, null, culture) : meters;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
