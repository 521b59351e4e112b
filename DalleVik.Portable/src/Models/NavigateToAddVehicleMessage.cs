/*
 * Carries an optional Vehicle, which is null when the constructor gets no argument. The property
 * stays publicly settable.
 */
namespace DalleVik.Portable.Models
{
    public class NavigateToAddVehicleMessage
    {
        public NavigateToAddVehicleMessage(Vehicle vehicle = null)
        {
            Vehicle = vehicle;
        }

        public Vehicle Vehicle { get; set; }

    }
}
