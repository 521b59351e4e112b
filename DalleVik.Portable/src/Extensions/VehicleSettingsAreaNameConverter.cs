/*
 * One-way binding converter that turns a GeofenceDataWrapper into the label shown for it: either
 * the area's own name, or the add-speed-limit text for the add entry.
 */
using System;
using System.Globalization;

using DalleVik.Portable.Models;

using Xamarin.Forms;

namespace DalleVik.Portable.Extensions
{
    public class VehicleSettingsAreaNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // An add-option entry always gets the add text, even if it has a name. A regular entry
            // with a null or empty name yields an empty string, and so does any other value type.
            if (value is GeofenceDataWrapper geofenceDataWrapper)
            {
                if (!geofenceDataWrapper.AddGeofenceOption && !string.IsNullOrEmpty(geofenceDataWrapper.Name))
                {
                    return geofenceDataWrapper.Name;
                }
                else if (geofenceDataWrapper.AddGeofenceOption)
                {
                    return StringResources.AddSpeedLimitText;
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
