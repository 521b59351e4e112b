/*
 * Turns a service interval item's ProgressColor name into a palette Color for binding, working
 * through the typed OnConvert hook of ValueConverterBase.
 */
using System;
using System.Globalization;
using DalleVik.Portable.PageModels.Maintenance;
using DalleVik.Portable.Converters;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
  public class ServiceIntervalItemViewModelToProgressColor : ValueConverterBase<IServiceIntervalItemViewModel,Color>
  {
    public ServiceIntervalItemViewModelToProgressColor ()
    {
    }

    protected override Color OnConvert ( IServiceIntervalItemViewModel value,
      Type targetType,
      Object parameter,
      CultureInfo culture )
    {
      // Green is the fallback, so a null item or a null or empty ProgressColor skips the switch
      // and still returns green.
      var output = ColorPalette.VehicleNotificationGreen;

      if(!String.IsNullOrEmpty(value?.ProgressColor))
      {
        // Lower-casing first lets "Yellow" or "GRAY" match, and any other name falls to the
        // default and stays green.
        switch (value.ProgressColor.ToLower())
        {
          case "yellow":
            output = ColorPalette.VehicleNotificationYellow;
              break;
          case "gray":
            output = ColorPalette.GrayDividerLine;
            break;
          case "green":
            output = ColorPalette.VehicleNotificationGreen;
            break;
          default:
            output = ColorPalette.VehicleNotificationGreen;
            break;
        }
      }

      return output;
    }
  }
}
