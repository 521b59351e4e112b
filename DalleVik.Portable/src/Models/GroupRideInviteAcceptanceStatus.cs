/*
 * The two outcomes of joining a group ride from an invitation.
 */
namespace DalleVik.Portable.Models
{
    public enum GroupRideInviteAcceptanceStatus
    {
        NewlyJoined,
        UnableToJoin
    }
}
