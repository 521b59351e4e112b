/*
 * Pairs a WaypointMessageType with an optional Waypoint. Passing null, or omitting the argument,
 * leaves Waypoint null, and both values are fixed after construction.
 */
namespace DalleVik.Portable.Models
{
    public class WaypointMessage
    {

        public WaypointMessage(WaypointMessageType messageType, Waypoint waypoint = null)
        {
            MessageType = messageType;

            if (waypoint != null)
            {
                Waypoint = waypoint;
            }
        }

        public WaypointMessageType MessageType { get; private set; }

        public Waypoint Waypoint { get; private set; }

    }
}
