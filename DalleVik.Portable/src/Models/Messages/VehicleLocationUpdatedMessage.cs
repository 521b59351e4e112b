namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Message denoting that a vehicle has been updated
    /// </summary>
    public class VehicleLocationUpdatedMessage
    {
        /// <summary>
        /// Create a new instance of the <see cref="VehicleLocationUpdatedMessage"/>
        /// </summary>
        /// <param name="vehicle"></param>
        public VehicleLocationUpdatedMessage(Vehicle vehicle)
        {
            // The vehicle is stored without a null check. The public setter lets handlers replace
            // it.
            this.Vehicle = vehicle;
        }
        /// <summary>
        /// Vehicle that has been updated
        /// </summary>
        public Vehicle Vehicle { get; set; }
    }
}
