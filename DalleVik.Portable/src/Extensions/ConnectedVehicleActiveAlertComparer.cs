/*
 * Treats two active alerts as the same when their Vin and NotificationType match, ignoring case,
 * so that LINQ set operations and hashed collections can deduplicate them.
 */
using DalleVik.Portable.Models;
using System;
using System.Collections.Generic;

namespace DalleVik.Portable.Extensions
{
    public class ConnectedVehicleActiveAlertComparer : IEqualityComparer<ConnectedVehicleActiveAlert>
    {
        public bool Equals(ConnectedVehicleActiveAlert x, ConnectedVehicleActiveAlert y)
        {
            bool retVal = false;

            if (x.Vin.Equals(y.Vin, StringComparison.InvariantCultureIgnoreCase) &&
                x.NotificationType.Equals(y.NotificationType, StringComparison.InvariantCultureIgnoreCase))
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Hashes with the same case-insensitive comparer that Equals uses, so alerts that compare
        /// equal hash alike. A null field hashes to 0, and the multiplier 397 keeps the two parts
        /// from cancelling when they are equal.
        /// </summary>
        public int GetHashCode(ConnectedVehicleActiveAlert obj)
        {
            int vinHash = obj.Vin == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.Vin);
            int typeHash = obj.NotificationType == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.NotificationType);
            return (vinHash * 397) ^ typeHash;
        }
    }
}
