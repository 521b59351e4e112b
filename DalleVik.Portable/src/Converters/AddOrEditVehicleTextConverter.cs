/*
 * Chooses title text from an editing flag and a field type passed as the parameter.
 */
using System;
using System.Globalization;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    /// <summary>
    /// The vehicle details page's title by whether it edits (IsEditing) or adds a vehicle.
    /// </summary>
    public class AddOrEditVehicleTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value counts as not editing, so the add title appears.
            var editing = value is bool isEditing && isEditing;
            // Only the Title field type gets text; any other or missing parameter yields an empty
            // string.
            return parameter is VehicleTextFieldType field && field == VehicleTextFieldType.Title
                ? (editing ? StringResources.EditVehicleTitle : StringResources.AddVehicles)
                : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
