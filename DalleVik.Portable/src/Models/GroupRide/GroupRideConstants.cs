/*
 * Outcomes of creating and of joining a group ride, each with a catch-all Error.
 */
namespace DalleVik.Portable.Models.GroupRide
{
    public enum CreateGroupResult
    {
        Created,
        FilteredProfanity,
        Error
    }

    public enum JoinGroupResult
    {
        Joined,
        InvalidPasscode,
        Error
    }
}
