/*
 * Delegate type for handlers that receive a leader's id as a string.
 */
namespace DalleVik.Portable.Services.GroupRide
{
    public delegate void UnfollowLeader(string leaderId);
}
