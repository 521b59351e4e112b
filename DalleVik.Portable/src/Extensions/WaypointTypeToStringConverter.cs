/*
 * One-way binding converter that gives the display label for a waypoint's type. A
 * PlannedRideWaypointFeatureLabels is resolved first: if its feature and model names differ, a
 * name is returned directly. Otherwise its Waypoint is unwrapped and handled like a plain
 * Waypoint, whose first type entry picks a localized StringResources label. Null input, an
 * unwrapped null Waypoint, or an empty type list gives an empty string.
 */
using System;
using System.Globalization;

using DalleVik.Portable.Models;
using DalleVik.Portable.Models.V2;

using Xamarin.Forms;

namespace DalleVik.Portable.Extensions
{
    public class WaypointTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if (value is PlannedRideWaypointFeatureLabels plannedRideWaypointFeatureLabels)
            {
                // The passed in PlannedRideWaypointFeatureLabels may contain our feature name, we need to convert that to our model name
                if (plannedRideWaypointFeatureLabels.FeatureName != plannedRideWaypointFeatureLabels.ModelName)
                {
                    if (!string.IsNullOrEmpty(plannedRideWaypointFeatureLabels.ModelName))
                    {
                        return plannedRideWaypointFeatureLabels.ModelName;
                    }
                    else
                    {
                        return plannedRideWaypointFeatureLabels.FeatureName;
                    }
                }
                else if (plannedRideWaypointFeatureLabels.Waypoint != null)
                {
                    value = plannedRideWaypointFeatureLabels.Waypoint;
                }
            }

            if (value is Waypoint waypoint)
            {
                if (waypoint == null || waypoint.WaypointType == null || waypoint.WaypointType.Length < 1)
                {
                    return string.Empty;
                }

                // Only the first entry is used. A type with no label here gets the unknown-type
                // text, which differs from the empty string returned for missing data.
                switch (waypoint.WaypointType[0])
                {
                    case WaypointType.Trailhead:
                        return StringResources.PublicWaypointTrailHeadTypeText;
                    case WaypointType.Parking:
                        return StringResources.PublicWaypointParkingTypeText;
                    case WaypointType.Restrooms:
                        return StringResources.PublicWaypointRestroomsTypeText;
                    case WaypointType.Scenic:
                        return StringResources.PublicWaypointScenicTypeText;
                    case WaypointType.Structure:
                        return StringResources.PublicWaypointStructureTypeText;
                    case WaypointType.Camping:
                        return StringResources.PublicWaypointCampingTypeText;
                    case WaypointType.Picnic_area:
                        return StringResources.PublicWaypointPicnicTypeText;
                    case WaypointType.Drinking_water:
                        return StringResources.PublicWaypointDrinkingWaterTypeText;
                    case WaypointType.Historic_site:
                        return StringResources.PublicWaypointHistoricTypeText;
                    case WaypointType.Junction:
                        return StringResources.PublicWaypointJunctionTypeText;
                    case WaypointType.Bridge:
                        return StringResources.PublicWaypointBridgeTypeText;
                    case WaypointType.Stream_crossing:
                        return StringResources.PublicWaypointStreamCrossingTypeText;
                    case WaypointType.Mud:
                        return StringResources.PublicWaypointMudTypeText;
                    case WaypointType.Wash:
                        return StringResources.PublicWaypointWashTypeText;
                    case WaypointType.Evac:
                        return StringResources.PublicWaypointEvacTypeText;
                    default:
                        return StringResources.PublicWaypointUnknownTypeText;
                }
            }

            return string.Empty;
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
