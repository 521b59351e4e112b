/*
 * Either names one vehicle or, through the parameterless constructor, leaves Vehicle null.
 */
namespace DalleVik.Portable.Models.Messages
{
    public class LocateVehiclesMessage
    {
        public LocateVehiclesMessage()
        {
        }

        public LocateVehiclesMessage(Vehicle vehicle)
        {
            Vehicle = vehicle;
        }

        public Vehicle Vehicle { get; private set; }
    }
}
