/*
 * Carries one Vehicle, set by the constructor and replaceable through its public setter.
 */
namespace DalleVik.Portable.Models
{
    public class VehicleSecuritySettingsUpdatedMessage
    {
        public VehicleSecuritySettingsUpdatedMessage(Vehicle vehicle)
        {
            Vehicle = vehicle;
        }

        public Vehicle Vehicle { get; set; }
    }
}
