using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.Extensions
{
    /// <summary>
    /// Finds the maintenance vehicle category a vehicle belongs to, by its category name.
    /// </summary>
    public static class VehicleCategoryHelper
    {
        public static Guid? GetVehicleCategoryId(Vehicle vehicle, IEnumerable<MaintenanceVehicleCategory> categories)
            => string.IsNullOrEmpty(vehicle?.Category) ? (Guid?)null
                : categories?.FirstOrDefault(c => c.IsVehicle && string.Equals(c.Name, vehicle.Category, StringComparison.OrdinalIgnoreCase))?.Id;
    }
}
