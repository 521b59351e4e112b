/*
 * Bundles a Vehicle with its VehicleIgnitionSecurityStatus. Both are set once in the constructor
 * and cannot be changed afterward because their setters are private.
 */
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;

namespace DalleVik.Portable
{
    public class IgnitionSecurityUpdateMessage
    {
        public IgnitionSecurityUpdateMessage(Vehicle vehicle, VehicleIgnitionSecurityStatus status)
        {
            Vehicle = vehicle;
            Status = status;
        }
        public Vehicle Vehicle { get; private set; }

        public VehicleIgnitionSecurityStatus Status { get; private set; }
    }
}
