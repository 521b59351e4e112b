/*
 * Converts a nullable VehicleType into an image. It picks an embedded resource name for the type
 * and hands that name to StringToImageSourceConverter, which builds the actual ImageSource. Only
 * one-way binding is supported.
 */
using System;
using System.Globalization;
using System.Text;
using Xamarin.Forms;

namespace DalleVik.Portable
{
    public class VehicleTypeToImageConverter : IValueConverter
    {
        public VehicleTypeToImageConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This fallback name is kept when the value is null or is a VehicleType not listed in
            // the switch below.
            var key = "DalleVik.Portable.Resources.Silhouetteother.png";

            // Any target type other than ImageSource gets null, so the converter yields nothing
            // for such bindings.
            if (targetType == typeof(ImageSource))
            {
                // A null binding value casts to an empty nullable, which skips the switch and
                // keeps the fallback name.
                var vehicleType = (VehicleType?)value;
                if (vehicleType.HasValue)
                {
                    switch (vehicleType.Value)
                    {
                        case VehicleType.Motorcycle:
                            key = "DalleVik.Portable.Resources.Silhouettemotorcycle.png";
                            break;
                        case VehicleType.ORV:
                            key = "DalleVik.Portable.Resources.SilhouetteOrv.png";
                            break;
                        case VehicleType.SnowGeneric:
                            key = "DalleVik.Portable.Resources.SilhouetteSNO.png";
                            break;
                        case VehicleType.GEM:
                            key = "DalleVik.Portable.Resources.SilhouetteGEM.png";
                            break;
                        // RZR, ATV and UTV all map to the same resource name, so they display one
                        // shared image.
                        case VehicleType.RZR:
                            key = "DalleVik.Portable.Resources.Vehicleorv.png";
                            break;
                        case VehicleType.ATV:
                            key = "DalleVik.Portable.Resources.Vehicleorv.png";
                            break;
                        case VehicleType.UTV:
                            key = "DalleVik.Portable.Resources.Vehicleorv.png";
                            break;
                        case VehicleType.IND:
                            key = "DalleVik.Portable.Resources.VehicleIND.png";
                            break;
                        case VehicleType.SS:
                            key = "DalleVik.Portable.Resources.VehicleSLG.png";
                            break;
                        case VehicleType.VIC:
                            key = "DalleVik.Portable.Resources.VehicleVIC.png";
                            break;
                        case VehicleType.Snow:
                            key = "DalleVik.Portable.Resources.VehicleSNO.png";
                            break;
                    }
                   
                }
               // A new StringToImageSourceConverter is created on each call, and the target type,
               // parameter and culture are passed to it unchanged.
               return new StringToImageSourceConverter(false).Convert(key, targetType, parameter, culture);
            }
            return null;
        }

        /// <summary>
        /// Returns null for any input, so a two-way binding cannot turn an image back into a
        /// VehicleType.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
