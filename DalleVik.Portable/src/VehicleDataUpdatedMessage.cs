using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    /// <summary>
    /// A notification message that the vehicle info (model, image, etc.) has been updated
    /// </summary>
    public class VehicleDataUpdatedMessage
    {
        /// <summary>
        /// The vehicle is stored as given, with no null check. Its setter is public, so it can be
        /// replaced after construction.
        /// </summary>
        public VehicleDataUpdatedMessage(Vehicle vehicle)
        {
            Vehicle = vehicle;
        }

        /// <summary>
        /// The vehicle whose data has been updated.
        /// </summary>
        public Vehicle Vehicle { get; set; }
    }
}
