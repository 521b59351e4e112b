/*
 * Converts trail-system values for Xamarin.Forms bindings, choosing the conversion by the
 * requested target type alone: a bool becomes a green or red color or an Open/Closed label, and a
 * vehicle class becomes its legend icon.
 */
using System;
using Xamarin.Forms;

namespace DalleVik.Portable
{
	public class TrailSystemTypeConverter: IValueConverter
	{
		#region IValueConverter implementation

		/// <summary>
		/// Other target types give null. The Color and string branches unbox value as bool, so null
		/// throws there, whereas the image branches accept null.
		/// </summary>
		public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			object returnable = null;
			if (targetType == typeof(Color)) {
				returnable = (((bool)value) == true) ? ColorPalette.Green : ColorPalette.Red;
			} else if (targetType == typeof(ImageSource)) {
				if (value == null) {
					returnable = string.Empty;
				} else {
					// For example, ATV gives DalleVik.Portable.Resources.IconLegendATV.png.
					returnable = ImageSource.FromResource("DalleVik.Portable.Resources.IconLegend" + ((TrailSystem.TrailSystemVehicleClass)value).ToString() + ".png");
				}
			} else if (targetType == typeof(Models.ColorableImageSource)) {
				returnable = value == null ? null : new Models.ColorableImageSource("DalleVik.Portable.Resources.IconLegend" + ((TrailSystem.TrailSystemVehicleClass)value).ToString() + ".png");
			} else if (targetType == typeof(string)) {
				returnable = (((bool)value) == true) ? TrailSystem.TrailSystemAccessibility.Open.ToString() : TrailSystem.TrailSystemAccessibility.Closed.ToString();
			}
			return returnable;
		}

		public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Enum.Parse throws on names other than Open, Closed and NA.
			return Enum.Parse(typeof(TrailSystem.TrailSystemAccessibility), (string)value);
		}

		#endregion
	}
}
