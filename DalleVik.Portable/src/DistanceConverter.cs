/*
 * Formats a Distance for display in metric or imperial units. By size it switches between a small
 * unit, one decimal place and grouped whole numbers.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Units;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class DistanceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //might receive null, but type must be cast to nullable to avoid exception
            var distance = (Distance?)value;
            if (distance == null)
            {
                return string.Empty;
            }

            var useMetric = false;

            // A null parameter falls back to the user's stored preference, a bool overrides it,
            // and any other type leaves imperial.
            if (parameter == null)
            {
                useMetric = User.StaticUseMetricUnits;
            }
            else if(parameter is bool)
            {
                useMetric = (bool)parameter;
            }

            if (useMetric)
            {
                return ConvertMetric(distance.Value);
            }

            return ConvertImperial(distance.Value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static string ConvertMetric(Distance distance)
        {
            // Below 0.1 km the value switches to whole meters with no decimals.
            if (distance.Kilometers < 0.1)
            {
                return $"{distance.Meters.ToString("F0")} {StringResources.UnitsMeters}";
            }

            if (distance.Kilometers < 10)
            {
                return $"{distance.Kilometers.ToString("F1")} {StringResources.UnitsKilometers}";
            }

            // "#,#" rounds to a whole number with group separators, so 12345.6 gives "12,346".
            return $"{distance.Kilometers.ToString("#,#")} {StringResources.UnitsKilometers}";
        }

        private static string ConvertImperial(Distance distance)
        {
            // Below 0.1 mile the value switches to whole feet with no decimals.
            if (distance.Miles < 0.1)
            {
                return $"{distance.Feet.ToString("F0")} {StringResources.UnitsFeet}";
            }

            //0-9.9 gets one decimal place but 10 and up doesn't.
            if (distance.Miles < 10)
            {
                // F1 rounds 9.95 up to "10.0", which the replace trims to "10" to match the
                // whole-number style used from 10 upward.
                return $"{distance.Miles.ToString("F1")} {StringResources.UnitsMiles}".Replace("10.0", "10");
            }

            return $"{distance.Miles.ToString("#,#")} {StringResources.UnitsMiles}";
        }
    }
}
