/*
 * Shared formatter that the unit types call from ToString to render a quantity with a precision
 * chosen by its size, followed by the unit label.
 */
namespace DalleVik.Portable.Models.Units
{
    using System.Globalization;

    internal static class BaseUnit
    {
        /// <param name="quantity">Quantity to be used</param>
        /// <param name="unitLabel">Units abbreviation</param>
        public static string ToString(double quantity, string unitLabel)
        {
            string visibleQuantity;

            // Precision drops as size grows: 3.14159 gives "3.14", 42.37 gives "42.4", 1234.6
            // gives "1235". Negative values fall into the first branch, so -250 gives "-250.00".
            if (quantity < 10.0)
            {
                visibleQuantity = "0.00";
            }
            else if (quantity < 100.0)
            {
                visibleQuantity = "##.0";
            }
            else
            {
                visibleQuantity = "##########";
            }

            // The current culture decides the decimal separator, so the text differs between
            // locales.
            return quantity.ToString(visibleQuantity, CultureInfo.CurrentCulture) + unitLabel;
        }
    }
}
