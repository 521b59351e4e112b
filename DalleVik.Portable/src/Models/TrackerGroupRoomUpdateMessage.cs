/*
 * Carries a list of group message rooms. UpdatedRooms starts as an empty list and is replaced only
 * by a non-null argument, so passing null never leaves it null.
 */
using DalleVik.Portable.Models.GroupRide;
using System.Collections.Generic;

namespace DalleVik.Portable.Models
{
    public class TrackerGroupRoomUpdateMessage
    {
        public TrackerGroupRoomUpdateMessage(List<GroupMessageRoom> updatedRooms)
        {
            if (updatedRooms != null)
            {
                // A non-null list is stored as the same reference the caller passed in, not as a
                // copy.
                UpdatedRooms = updatedRooms;
            }
        }

        public List<GroupMessageRoom> UpdatedRooms { get; private set; } = new List<GroupMessageRoom>();

    }
}
