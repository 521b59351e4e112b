// Stands in for the ANR-WatchDog binding (app-not-responding detection): the listener and interceptor contracts and the error type.
using System;
using Android.Runtime;

namespace ANRWatchDog
{
    public interface IANRListener
    {
        void OnAppNotResponding(ANRError error);
    }

    public interface IANRInterceptor { }

    [Serializable]
    public class ANRError : Java.Lang.Throwable
    {
        public ANRError(string message) : base(message) { }
    }
}
