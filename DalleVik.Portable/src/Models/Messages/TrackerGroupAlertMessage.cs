/*
 * Message carrying a list of group ride alerts; the property holds the alert objects passed to the
 * constructor, not separate IDs.
 */
using DalleVik.Portable.Models.GroupRide;
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Messages
{
    public class TrackerGroupAlertMessage
    {
        public TrackerGroupAlertMessage(List<GroupRideAlert> groupRideAlerts)
        {
            GroupRideAlertIds = groupRideAlerts;
        }

        public List<GroupRideAlert> GroupRideAlertIds { get; private set; }
    }


}
