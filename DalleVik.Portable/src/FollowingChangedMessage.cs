/*
 * Carries an optional GroupRideLeaderStatus in Following, null until a sender assigns it.
 */
namespace DalleVik.Portable
{
    public class FollowingChangedMessage
    {
        public GroupRideLeaderStatus Following { get; set; }

        public FollowingChangedMessage()
        {
        }
    }
}
