/*
 * Builds one display line from a vehicle notification, maintenance reminder or service record. It
 * takes a date and a description from whichever of the three types arrives, treats
 * DateTime.MinValue as "no date" and blank text as "no description", and joins whatever is
 * present. Reminders never supply a date and service records never supply a description.
 */
using DalleVik.Portable.Models;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class DateAndDescriptionToAbreviatedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            DateTime date;
            string description;
            if (value is VehicleNotification) {
                date = (value as VehicleNotification).PostedDate;
                description = (value as VehicleNotification).Description;
            } else if (value is MaintenanceReminder) {
                date = DateTime.MinValue;
                description = (value as MaintenanceReminder).Description;
            } else if (value is MaintenanceServiceRecord) {
                date = (value as MaintenanceServiceRecord).ServiceDate;
                description = null;
            } else {
                // Any other non-null type throws, so bindings must supply one of the three model
                // types.
                throw new NotImplementedException();
            }

            var hasDate = date != DateTime.MinValue;
            var hasDescription = !string.IsNullOrWhiteSpace(description);

            // With both present the result is the abbreviated date, then ". ", then the text, e.g.
            // "<date>. Oil change".
            if (hasDate && hasDescription) {
                return date.ToAbbreviatedMonthDayYear() + ". " + description;
            } else if (!hasDate && hasDescription) {
                return description;
            } else if (hasDate && !hasDescription) {
                return  date.ToAbbreviatedMonthDayYear() ?? "";
            }

            // Neither a date nor a description gives an empty string.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
