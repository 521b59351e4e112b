using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models;
using Xamarin.Forms;
using static DalleVik.Portable.TrailSystem;

namespace DalleVik.Portable
{
    /// <summary>The trail layers the map offers, one Trail per vehicle class.</summary>
    public static class TrailSystemExtensions
    {
        private static readonly TrailSystemVehicleClass[] OffRoadClasses =
        {
            TrailSystemVehicleClass.ATV, TrailSystemVehicleClass.ORV, TrailSystemVehicleClass.HLV, TrailSystemVehicleClass.ROV,
            TrailSystemVehicleClass.ROV50, TrailSystemVehicleClass.OHM, TrailSystemVehicleClass.ORM, TrailSystemVehicleClass.OHV
        };

        /// <summary>The class's trail layer; its legend icon is "IconLegend" + the class name.</summary>
        public static Trail GetTrail(this TrailSystemVehicleClass vehicleClass, bool satelliteEnabled = false)
        {
            return new Trail
            {
                VehicleClassCode = vehicleClass,
                Title = vehicleClass.ToString(),
                AppSku = vehicleClass == TrailSystemVehicleClass.SNO ? AppSku.SNO : AppSku.ORV,
                Icon = ImageSource.FromResource($"DalleVik.Portable.Resources.IconLegend{vehicleClass}.png")
            };
        }

        /// <summary>The off-road classes' trails, led by the all-classes one when includeAll.</summary>
        public static IEnumerable<Trail> GetOffRoadTrails(bool includeAll, bool satelliteEnabled = false)
        {
            var classes = includeAll ? new[] { TrailSystemVehicleClass.ALL }.Concat(OffRoadClasses) : OffRoadClasses;
            return classes.Select(c => c.GetTrail(satelliteEnabled)).ToList();
        }

        public static IEnumerable<Trail> GetSnowTrails(bool satelliteEnabled = false)
        {
            return new List<Trail> { TrailSystemVehicleClass.SNO.GetTrail(satelliteEnabled) };
        }

        /// <summary>Lets a route on this trail also use trails of the other class.</summary>
        public static void AddOtherTrail(this Trail trail, TrailSystemVehicleClass otherClass)
        {
            if (!trail.LargerTrailVehicleClasses.Contains(otherClass))
            {
                trail.LargerTrailVehicleClasses.Add(otherClass);
            }
        }

        /// <summary>The trail class names a route may follow: the trail's own and the others added.</summary>
        public static List<string> GetTrailTypesForRouting(this Trail trail, AppSku rideType)
        {
            return new[] { trail.VehicleClassCode }.Concat(trail.LargerTrailVehicleClasses).Distinct().Select(c => c.ToString()).ToList();
        }
    }
}
