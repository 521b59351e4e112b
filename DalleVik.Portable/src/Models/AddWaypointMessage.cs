namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Add waypoint message.
    ///
    /// Sent by MenuViewModel and recieved by MapViewModel.
    /// Instructs the MapViewModel that the user wants to add a waypoint at the current map
    /// center, after loading some details from an info view.
    /// </summary>
    public class AddWaypointMessage
    {
        /// <summary>
        /// Carries no data; the map centre at the time of handling supplies the location.
        /// </summary>
        public AddWaypointMessage()
        {
        }
    }
}
