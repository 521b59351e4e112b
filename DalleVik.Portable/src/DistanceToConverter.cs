/*
 * Turns a bound position into display text giving its distance from the user's current location.
 * Convert reads the current location from the injected location service, wraps it as a
 * GeoCoordinate and passes both points to BuildDistanceMessage. That method chooses the unit set
 * and decimal places by distance. Create builds the converter with the service resolved from
 * AppIoC.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class DistanceToConverter : IValueConverter
    {
        /// <summary>
        /// Queried on every Convert call, so each conversion uses the location at that moment.
        /// </summary>
        private readonly ILocationService locationService;

        public DistanceToConverter(ILocationService locationService)
        {
            this.locationService = locationService;
        }

        /// <summary>
        /// Resolves ILocationService from AppIoC.
        /// </summary>
        public static DistanceToConverter Create()
        {
            return new DistanceToConverter(AppIoC.Resolve<ILocationService>());
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if value is not an ILatLon.
            var riderLocation = (ILatLon) value;
            var userLocation = locationService.GetCurrentLocation();

            return BuildDistanceMessage(riderLocation, new GeoCoordinate(userLocation.Latitude, userLocation.Longitude));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private string BuildDistanceMessage(ILatLon riderLocation, ILatLon userLocation)
        {
            // Example: a 1234 m distance skips the short-range branch and is shown in MiKm units
            // with one decimal.
            var distance = riderLocation.DistanceTo(userLocation);

            // Below 500 m the distance uses the UserUnits.Ftm units with no decimals. From 500 m
            // it uses UserUnits.MiKm with one decimal.
            if (distance.Meters < 500)
            {
                return $"{UserUnitsConverter.Number(distance, UserUnits.Ftm, "F0")} {UserUnitsConverter.Units(UserUnits.Ftm)}";
            }
            return $"{UserUnitsConverter.Number(distance, UserUnits.MiKm, "F1")} {UserUnitsConverter.Units(UserUnits.MiKm)}";
        }
    }
}
