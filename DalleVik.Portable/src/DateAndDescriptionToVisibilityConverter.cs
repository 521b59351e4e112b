/*
 * Decides whether a date/description line should be visible: true when a notification or reminder
 * has a real date or non-blank text, false for null. Service records and other types throw.
 */
using DalleVik.Portable.Models;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class DateAndDescriptionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }

            DateTime date;
            string description;
            if (value is VehicleNotification) {
                date = (value as VehicleNotification).PostedDate;
                description = (value as VehicleNotification).Description;
            } else if (value is MaintenanceReminder) {
                // A reminder without a CreationDate maps to MinValue, which the check below treats
                // as "no date".
                date = (value as MaintenanceReminder).CreationDate ?? DateTime.MinValue;
                description = (value as MaintenanceReminder).Description;
            } else {
                throw new NotImplementedException();
            }

            // A reminder with no date and a description of "  " gives false.
            return value != null && (date != DateTime.MinValue || !string.IsNullOrWhiteSpace(description));
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
