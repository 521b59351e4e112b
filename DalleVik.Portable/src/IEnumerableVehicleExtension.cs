namespace DalleVik.Portable
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using DalleVik.Portable.Models;

    #endregion

    /// <summary>
    /// Compares vehicle lists by Guid without regard to order.
    /// </summary>
    public static class IEnumerableVehicleExtension
    {
        /// <summary>
        /// Determines whether two vehicle lists hold the same vehicles in any order.
        /// </summary>
        /// <param name="existingList">The existing list.</param>
        /// <param name="newList">The new list.</param>
        /// <returns>
        ///   <c>true</c> if both lists hold the same vehicles;
        ///   otherwise, <c>false</c>.
        /// </returns>
        public static bool ScrambledEquals(this ObservableCollection<Vehicle> existingList, ObservableCollection<Vehicle> newList)
        {
            if (existingList == null && newList == null)
            {
                return true;
            }

            if (existingList == null || newList == null || existingList.Count != newList.Count)
            {
                return false;
            }

            // Equal hashes are taken as equal lists. Counts are already known to match.
            int existingHashCode = GetUnorderedVehicleListHash(existingList);
            int newHashCode = GetUnorderedVehicleListHash(newList);
            return existingHashCode == newHashCode;
        }

        /// <summary>
        /// XOR of the Guid hash codes gives the same result in any order. A Guid present an even
        /// number of times cancels out of the result.
        /// </summary>
        private static int GetUnorderedVehicleListHash(IEnumerable<Vehicle> vehicleList)
        {
            int hash = 0;
            foreach (var vehicle in vehicleList)
            {
                hash = hash ^ vehicle.Guid.GetHashCode();
            }

            return hash;
        }
    }
}
