/*
 * Carries one Vehicle, set by the constructor and replaceable later through its public setter.
 */
namespace DalleVik.Portable.Models
{
    public class ConnectedVehicleActiveAlertsUpdatedMessage
    {
        public Vehicle Vehicle { get; set; }

        public ConnectedVehicleActiveAlertsUpdatedMessage(Vehicle vehicle)
        {
            Vehicle = vehicle;
        }
    }
}
