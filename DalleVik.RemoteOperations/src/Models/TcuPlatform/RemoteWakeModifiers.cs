/*
 * Qualifiers for remote wake: one enum adds detail to the wake state, the other to eligibility,
 * and both use zero for None.
 */
namespace DalleVik.RemoteOperations.Models.TcuPlatform
{
    public enum RemoteWakeStateModifiers
    {
        None = 0,
        Full = 1,
        Limited = 2,
        PreventedByBattery = 3,
        PreventedByConnection = 4,
        Failure = 5,
        LowBattery = 6,
        SessionOpen = 7,
        Ineligible = 8,
    }

    public enum RemoteWakeEligibleModifiers
    {
        None = 0,
        TooManyRequests = 1,
        TcuAwakeTooManyTimes = 2
    }
}
