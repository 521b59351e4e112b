/*
 * Locks or unlocks the screen and exposes its state and a resume-on-awake flag.
 */
namespace DalleVik.Portable
{
    public interface IScreenLocker
    {
        bool IsScreenLockedOn { get; }
        bool OnAwakeResumeScreenLockOn { get; set; }
        void LockScreen(bool lockScreen);
    }
}
