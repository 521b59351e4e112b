/*
 * Passcode states: locked, unlocked, too many attempts, or none set.
 */
namespace DalleVik.Portable.Models
{
    public enum MiniZeusPasscodeStatus
    {
        Locked,
        Unlocked,
        TooManyAttempts,
        NoPasscodeSet
    }
}
