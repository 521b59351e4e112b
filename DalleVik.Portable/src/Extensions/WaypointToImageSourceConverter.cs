/*
 * One-way binding converter that picks an icon for a waypoint from the first entry of its
 * WaypointType array. It accepts either a Waypoint or a PlannedRideWaypointFeatureLabels that
 * wraps one. It maps the type to a bundled image file name, then passes that name through
 * StringToImageSourceConverter to get the bound image. Null input or an empty type list yields an
 * empty string rather than an image.
 */
using System;
using System.Globalization;

using DalleVik.Portable.Models;
using DalleVik.Portable.Models.V2;

using Xamarin.Forms;

namespace DalleVik.Portable.Extensions
{
    public class WaypointToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Because this starts from a new Waypoint, a value of any other type is treated as
            // that blank waypoint. Its type list then decides whether an empty string or an image
            // comes back.
            Waypoint waypoint = new Waypoint();
            if (value is PlannedRideWaypointFeatureLabels plannedRideWaypointFeatureLabels)
            {
                // A wrapper whose Waypoint is null reaches the null check below and returns an
                // empty string.
                waypoint = plannedRideWaypointFeatureLabels.Waypoint;
            }
            else if (value is Waypoint waypointVal)
            {
                waypoint = waypointVal;
            }

            if (waypoint == null || waypoint.WaypointType == null || waypoint.WaypointType.Length < 1)
            {
                return string.Empty;
            }

            // Default Image value
            string waypointTypeImageSrc = "PublicWaypointDefault.png";

            // Only the first type counts, so a waypoint typed { Structure, Camping } shows
            // "Shelter.png". Unlisted types get the default public waypoint icon.
            switch (waypoint.WaypointType[0])
            {
                case WaypointType.Trailhead:
                    waypointTypeImageSrc = "Trailhead.png";
                    break;
                case WaypointType.Parking:
                    waypointTypeImageSrc = "Parking.png";
                    break;
                case WaypointType.Restrooms:
                    waypointTypeImageSrc = "Restrooms.png";
                    break;
                case WaypointType.Scenic:
                    waypointTypeImageSrc = "ScenicArea.png";
                    break;
                case WaypointType.Structure:
                    waypointTypeImageSrc = "Shelter.png";
                    break;
                case WaypointType.Camping:
                    waypointTypeImageSrc = "Camping.png";
                    break;
                case WaypointType.Picnic_area:
                    waypointTypeImageSrc = "PicnicArea.png";
                    break;
                case WaypointType.Drinking_water:
                    waypointTypeImageSrc = "DrinkingWater.png";
                    break;
                case WaypointType.Historic_site:
                    waypointTypeImageSrc = "HistoricSite.png";
                    break;
                case WaypointType.Junction:
                    waypointTypeImageSrc = "TrailJunction.png";
                    break;
                case WaypointType.Bridge:
                    waypointTypeImageSrc = "Bridge.png";
                    break;
                case WaypointType.Stream_crossing:
                    waypointTypeImageSrc = "StreamCrossing.png";
                    break;
                case WaypointType.Mud:
                    waypointTypeImageSrc = "Mud.png";
                    break;
                case WaypointType.Wash:
                    waypointTypeImageSrc = "VehicleWash.png";
                    break;
                case WaypointType.Evac:
                    waypointTypeImageSrc = "Evac.png";
                    break;
                default:
                    waypointTypeImageSrc = "PublicWaypointDefault.png";
                    break;
            }

            // The string parameter "TEST" returns the bare file name instead of an image source.
            // Any other parameter is ignored.
            if (parameter != null)
            {
                if (parameter is string parameterStr)
                {
                    if (parameterStr == "TEST")
                    {
                        return waypointTypeImageSrc;
                    }
                }
            }

            StringToImageSourceConverter converter = new StringToImageSourceConverter(false);
            return converter.Convert(waypointTypeImageSrc, null, null, null);
        }

        /// <summary>
        /// Converting back throws NotImplementedException, so this converter works only in one-way
        /// bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
