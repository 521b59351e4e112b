using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using DalleVik.Droid;
using TinyIoC;
using Xamarin.Forms;

namespace DalleVik.Tests.Droid
{
    /// <summary>The app started in this test process as the host starts it in a new one (AndroidHost.Program.Start on the host's main loop).
    /// What an earlier start in this process left is ended first, as the end of its process would end it.</summary>
    public static class InProcessApp
    {
        static readonly Type host = typeof(AndroidHost.Program);
        static readonly object loop = new object();

        /// <summary>The host's main loop, running. An exception that escapes a message there ends the app as on Android, with its process: the test run stops on it.</summary>
        public static Handler Main
        {
            get
            {
                lock (loop)
                    if (Looper.MainLooper.Thread == null)
                        new Thread(Looper.Loop) { IsBackground = true }.Start();
                return new Handler(Looper.MainLooper);
            }
        }

        /// <summary>Ends the earlier app and starts the app; gives what the start threw, else null.</summary>
        public static Task<Exception> Start()
        {
            var started = new TaskCompletionSource<Exception>();
            Main.Post(() =>
            {
                try
                {
                    End();
                    host.GetMethod("Start", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { typeof(MainActivity).Assembly });
                    started.SetResult(null);
                }
                catch (Exception e) { started.SetResult(e); }
            });
            return started.Task;
        }

        /// <summary>Ends what an app started earlier in this process left, on the main loop.</summary>
        public static Task Stop()
        {
            var done = new TaskCompletionSource();
            Main.Post(() => { try { End(); done.SetResult(); } catch (Exception e) { done.SetException(e); } });
            return done.Task;
        }

        /// <summary>Its activity is paused and stopped as the host does when its main loop ends, and the rest goes with its process: the host's
        /// activity, services and bindings, Android's receivers and system services, the message subscribers and the app's container.</summary>
        static void End()
        {
            var foreground = host.GetField("foreground", BindingFlags.Static | BindingFlags.NonPublic);
            if (foreground.GetValue(null) is Activity activity)
            {
                activity.PerformPause();
                activity.PerformStop();
                foreground.SetValue(null, null);
            }
            foreach (var name in new[] { "services", "bindings" })
                ((IDictionary)host.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            var receivers = (IList)typeof(Context).GetField("receivers", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            lock (receivers) receivers.Clear();
            var systemServices = (IDictionary)typeof(Context).GetField("systemServices", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            lock (systemServices) systemServices.Clear();
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            var registrations = (IDictionary)typeof(TinyIoCContainer).GetField("registrations", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(TinyIoCContainer.Current);
            lock (registrations) registrations.Clear();
        }
    }
}
