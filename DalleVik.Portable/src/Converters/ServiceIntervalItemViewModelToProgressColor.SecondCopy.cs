/*
 * Turns a service interval item's ProgressColor text into a Xamarin.Forms Color for display,
 * through the OnConvert override of ValueConverterBase. Green is the result unless the text names
 * one of two other colours.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class ServiceIntervalItemViewModelToProgressColor : ValueConverterBase<PageModels.Maintenance.IServiceIntervalItemViewModel, Color>
    {
        protected override Color OnConvert(PageModels.Maintenance.IServiceIntervalItemViewModel value, Type targetType, object parameter, CultureInfo culture)
        {
            var toReturn = ColorPalette.VehicleNotificationGreen;

            // A null item gives a null progressColor, so the check below is skipped and green is
            // returned.
            var progressColor = value?.ProgressColor;

            if (!string.IsNullOrEmpty(progressColor))
            {
                // Lower-casing makes the match case-insensitive: "Yellow" and "YELLOW" both give
                // the yellow palette colour.
                switch (progressColor.ToLower())
                {
                    case "yellow":
                        {
                            toReturn = ColorPalette.VehicleNotificationYellow;
                            break;
                        }
                    case "gray":
                        {
                            toReturn = ColorPalette.GrayDividerLine;
                            break;
                        }
                    // Any other non-empty text, such as "red", also gives green, the same as null
                    // or empty text.
                    default:
                        {
                            toReturn = ColorPalette.VehicleNotificationGreen;
                            break;
                        }
                }
            }

            return toReturn;
        }
    }
}
