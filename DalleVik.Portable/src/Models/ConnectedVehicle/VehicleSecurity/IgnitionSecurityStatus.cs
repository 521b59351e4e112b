/*
 * Ignition states with fixed numeric values from 0 to 5, including the pending transitions.
 */
namespace DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity
{
    public enum IgnitionSecurityStatus
    {
        NotAvailable = 0,
        On = 1,
        Off = 2,
        PendingOn = 3,
        PendingOff = 4,
        Unknown = 5
    }
}
