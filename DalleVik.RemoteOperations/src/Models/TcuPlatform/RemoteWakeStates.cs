/*
 * States a remote wake can be in; unset values default to Unknown.
 */
namespace DalleVik.RemoteOperations.Models.TcuPlatform
{
    public enum RemoteWakeStates
    {
        Unknown = 0,
        Asleep = 1,
        Waking = 2,
        Awake = 3,
        Enabled = 4,
        Processing = 5,
        Unavailable = 6,
    }
}
