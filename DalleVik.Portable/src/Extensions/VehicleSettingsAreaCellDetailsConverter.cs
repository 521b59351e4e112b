/*
 * Turns a geofence wrapper into the detail text of a vehicle settings cell. An inactive geofence
 * shows the "Off" text, an active one with either speed above zero shows an "in, out" pair of
 * speeds, and every other value shows an empty string. ConvertBack throws, so this converter only
 * works in one-way bindings.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using Xamarin.Forms;

namespace DalleVik.Portable.Extensions
{
    public class VehicleSettingsAreaCellDetailsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Values that are not geofence wrappers, and the "add geofence" option entry, skip to
            // the empty string.
            if (value is GeofenceDataWrapper && !((GeofenceDataWrapper)value).AddGeofenceOption)
            {
                if (!((GeofenceDataWrapper)value).IsActive)
                {
                    return StringResources.OffText;
                }

                // Speeds[0] is shown as the "in" speed and Speeds[1] as the "out" speed. Both are
                // formatted in the user's mph/kph unit with no decimal places.
                if (((GeofenceDataWrapper)value).Speeds[0].MilesPerHour > 0 ||
                    ((GeofenceDataWrapper)value).Speeds[1].MilesPerHour > 0)
                {
                    var speeds = ((GeofenceDataWrapper)value).Speeds;
                    if (speeds.Count == 2)
                    {
                        var speedIn = UserUnitsConverter.NumberAndUnits(speeds[0], UserUnits.Mphkph, "F0");
                        var speedOut = UserUnitsConverter.NumberAndUnits(speeds[1], UserUnits.Mphkph, "F0");
                        return (speedIn + " in, " + speedOut + " out");
                    }
                }
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
