using Android.Views;
using DalleVik.Portable;

namespace DalleVik.Droid.LocalServices
{
    /// <summary>
    /// Keeps the phone awake (the settings' screen lock) through the main activity window's keep-screen-on flag.
    /// </summary>
    public class DroidScreenLocker : IScreenLocker
    {
        public bool IsScreenLockedOn { get; private set; }

        public bool OnAwakeResumeScreenLockOn { get; set; }

        public void LockScreen(bool lockScreen)
        {
            var window = MainActivity.Activity.Window;
            if (lockScreen)
                window.AddFlags(WindowManagerFlags.KeepScreenOn);
            else
                window.ClearFlags(WindowManagerFlags.KeepScreenOn);
            IsScreenLockedOn = lockScreen;
        }
    }
}
