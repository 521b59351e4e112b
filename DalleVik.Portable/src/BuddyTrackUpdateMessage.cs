/*
 * Wraps one rider snapshot so that subscribers, such as the annotation manager, receive it as a
 * single message.
 */
using DalleVik.Portable;
using Splat;

namespace DalleVik.Portable
{
    public class BuddyTrackUpdateMessage
    {
        public BuddyTrackUpdateMessage(BuddyTrackRiderDto rider)
        {
            this.BuddyTrackRiderDto = rider;
        }

        public BuddyTrackRiderDto BuddyTrackRiderDto { get; private set; }
    }
}
