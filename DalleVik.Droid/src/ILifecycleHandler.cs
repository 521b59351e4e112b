/*
 * Contract for code that reacts to Android activity lifecycle callbacks, including state saving
 * and low memory.
 */
using Android.OS;

namespace DalleVik.Droid
{
    public interface ILifecycleHandler
    {
        void OnCreate(Bundle bundle);
        void OnResume();
        void OnPause();
        void OnSaveInstanceState(Bundle outState);
        void OnDestroy();
        void OnLowMemory();
    }
}
