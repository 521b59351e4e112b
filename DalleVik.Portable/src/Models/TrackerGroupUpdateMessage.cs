/*
 * Carries one Group, fixed after construction because its setter is private.
 */
using DalleVik.Portable.Models.GroupRide;

namespace DalleVik.Portable.Models
{
    public class TrackerGroupUpdateMessage
    {
        public TrackerGroupUpdateMessage(Group trackerGroup)
        {
            TrackerGroup = trackerGroup;
        }

        public Group TrackerGroup { get; private set; }

    }
}
