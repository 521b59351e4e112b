/*
 * Filters explore results by trail vehicle class, sending one vehicleType argument, named after
 * the enum member, for each selected class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models.Community.Filters
{
    public class VehicleTypeFilter : IExploreFilter
    {
        public bool IsEnabled { get; set; } = true;

        public VehicleTypeFilter()
        {
        }

        public VehicleTypeFilter(IEnumerable<TrailSystem.TrailSystemVehicleClass> vehicleTypes)
        {
            VehicleTypes = vehicleTypes;
        }

        public IEnumerable<TrailSystem.TrailSystemVehicleClass> VehicleTypes { get; set; }

        public string GetDisplayText()
        {
            // The label is a count only when three or more classes are chosen, for example "3";
            // with fewer, or with null, it is empty. Count() walks the sequence on each call.
            if (VehicleTypes != null && VehicleTypes.Count() >= 3)
            {
                return VehicleTypes.Count().ToString();
            }

            return string.Empty;
        }

        public QueryStringCollection GetQueryString()
        {
            var args = new QueryStringCollection();

            if (VehicleTypes != null)
            {
                foreach (var type in VehicleTypes)
                {
                    args.Add("vehicleType", type.ToString());
                }
            }

            return args;
        }
    }
}
