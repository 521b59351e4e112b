/*
 * Carries one rider's GroupRideStatus together with a flag that defaults to false.
 * HasJustTurnedOff is get-only, so it is fixed at construction.
 */
namespace DalleVik.Portable.Models
{
    public class TrackerUpdateMessage
    {
        public TrackerUpdateMessage(GroupRideStatus rider, bool hasJustTurnedOff = false)
        {
            Tracker = rider;
            HasJustTurnedOff = hasJustTurnedOff;
        }

        public GroupRideStatus Tracker { get; private set; }
        public bool HasJustTurnedOff { get; }

    }
}
