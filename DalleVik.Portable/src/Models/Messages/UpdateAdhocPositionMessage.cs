namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Construct a message used to update the position of an existing adhoc waypoint or end point marker.
    /// </summary>
    public class UpdateAdhocPositionMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateAdhocPositionMessage"/> class from the parent class.
        /// </summary>
        public UpdateAdhocPositionMessage(ILatLon newPosition)
        {
            // The position is stored unchecked, so null is accepted. It cannot be replaced later
            // because the setter is private.
            NewPosition = newPosition;
        }
        /// <summary>
        /// Gets the new position of the adhoc marker.
        /// </summary>
        /// <value>The new position.</value>
        public ILatLon NewPosition { get; private set; }
    }
}
