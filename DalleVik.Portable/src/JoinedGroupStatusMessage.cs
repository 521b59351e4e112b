/*
 * Pairs a text message with an invite acceptance status. Empty() returns an instance with an empty
 * message and the UnableToJoin status, for use as a default.
 */
namespace DalleVik.Portable
{
    using Models;

    public class JoinedGroupStatusMessage
    {
        public JoinedGroupStatusMessage(string message, GroupRideInviteAcceptanceStatus status)
        {
            Message = message;
            Status = status;
        }
        public string Message { get; set; }
        public GroupRideInviteAcceptanceStatus Status { get; set; }

        public static JoinedGroupStatusMessage Empty()
        {
            return new JoinedGroupStatusMessage(string.Empty, GroupRideInviteAcceptanceStatus.UnableToJoin);
        }

    }
}
