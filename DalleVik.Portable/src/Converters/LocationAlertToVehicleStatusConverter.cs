/*
 * Builds the formatted banner text for a vehicle location alert: a bold headline, then the last
 * known address on a new line when there is one.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class LocationAlertToVehicleStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not an alert gives null, so the bound label shows no formatted text.
            if (!(value is ConnectedVehicleActiveAlert alert))
                return null;
            var text = new FormattedString();
            // The alert's own banner text wins, and the default "vehicle has moved" text is used
            // only when it is null.
            text.Spans.Add(new Span { Text = alert.CustomBannerText ?? StringResources.VehicleHasMovedText, FontAttributes = FontAttributes.Bold });
            // The second span is added only for a non-empty address. Its leading newline puts the
            // address under the headline.
            if (alert.LastKnownAddress?.AddressFormatted is string address && address.Length > 0)
                text.Spans.Add(new Span { Text = Environment.NewLine + address });
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
