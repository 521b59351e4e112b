/*
 * Carries an invite code and a group id. The constructor requires both, though the nullable public
 * properties may later be set to null.
 */
using System;

namespace DalleVik.Portable
{
    public class JoinTrackerGroupMessage
    {
        public JoinTrackerGroupMessage(Guid inviteCode, Guid groupId)
        {

            InviteCode = inviteCode;
            GroupId = groupId;
        }

        public Guid? InviteCode { get; set; }

        public Guid? GroupId { get; set; }
    }
}
