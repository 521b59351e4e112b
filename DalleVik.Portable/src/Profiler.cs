/*
 * Timing helpers. Profile is a disposable scope that the Profile task extensions wrap around an
 * await, and Profiler measures wall-clock time between calls and logs it. Profile keeps no state,
 * and GetContextName only reports which synchronization context or task scheduler the caller runs
 * on.
 */
namespace DalleVik.Portable
{
    #region using

    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Splat;

    #endregion

    public class Profile : IEnableLogger, IDisposable
    {
        public Profile(string tag)
        {
        }

        /// <summary>
        /// Gets the name of the context.
        /// </summary>
        /// <value>
        /// The name of the context.
        /// </value>
        public static string GetContextName
        {
            get
            {
                // A current SynchronizationContext is reported by its type name; otherwise the
                // current scheduler's Id is used.
                var synchronizationContext = SynchronizationContext.Current;

                if (synchronizationContext != null)
                {
                    return "Main." + synchronizationContext.GetType().Name;
                }

                var taskScheduler = TaskScheduler.Current;

                if (taskScheduler != null)
                {
                    return "Thread." + taskScheduler.Id;
                }
                else
                {
                    return "??";
                }
            }
        }

        public void Dispose()
        {
        }
    }

    public static class ProfileExtensions
    {
        public static async Task Profile(this Task task, string tag)
        {
            using (new Profile(tag))
            {
                // Awaiting inside the using means the scope is disposed only after the task
                // finishes, including when it faults.
                await task;
            }
        }

        public static async Task<T> Profile<T>(this Task<T> task, string tag)
        {
            using (new Profile(tag))
            {
                return await task;
            }
        }
    }

    public class Profiler
    {
        private long start;

        public Profiler()
        {
            this.MarkStart();
        }

        public void LogTime(string tag)
        {
            // Ticks are 100 ns, so multiplying by 0.0001 gives milliseconds: 12,345,000 ticks
            // become 1234.5 ms, logged at Warn level.
            var time = ((DateTime.UtcNow.Ticks - this.start) * 0.0001f);
            LogHost.Default.Warn(string.Format("Time of {0}: {1:f1} ms", tag, time));
            // Restarting the mark makes each LogTime report the interval since the previous call
            // or since construction.
            this.MarkStart();
        }

        private void MarkStart()
        {
            this.start = DateTime.UtcNow.Ticks;
        }
    }
}
