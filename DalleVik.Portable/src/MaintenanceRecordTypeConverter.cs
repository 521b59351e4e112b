/*
 * Converts a MaintenanceRecordType for bindings: to its display text for string targets, or to an
 * embedded icon image named after the enum member. Null values and other target types give null;
 * converting back parses a string by member name.
 */
using System;
using System.Globalization;
using System.Text;
using DalleVik.Portable.Models;
using TinyIoC;
using Xamarin.Forms;

namespace DalleVik.Portable
{
	public class MaintenanceRecordTypeConverter : IValueConverter
	{
		public MaintenanceRecordTypeConverter ()
		{
		}

		#region IValueConverter implementation

		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null) {
				return null;
			}

			if (targetType == typeof(string))
				return ((MaintenanceRecordType)value).GetDisplayValue();

			if (targetType == typeof(ImageSource))
			{
				var resourceId = string.Format("DalleVik.Portable.Resources.MaintenanceRecordIcon{0}.png", ((MaintenanceRecordType)value).ToString());

				return new StringToImageSourceConverter(false).Convert(resourceId, targetType, parameter, culture);

			}

			return null;
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Enum.Parse throws if the string is null or names no member.
			return Enum.Parse(typeof(MaintenanceRecordType), (string)value);
		}

		#endregion
	}
}
