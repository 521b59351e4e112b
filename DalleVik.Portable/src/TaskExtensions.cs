using System;
using System.Threading.Tasks;
using Splat;

namespace DalleVik.Portable
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Used to suppress awaiting on methods to remove compiler warnings about awaiting in Android builds
        /// </summary>
        public static void Forget(this Task task)
        {
        }

        public static void LogFaulted(this Task task, string message, IEnableLogger logger, LogLevel level = LogLevel.Warn)
        {
            // Only faulted tasks are logged. Success and cancellation pass without a log entry.
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    if (t.Exception != null)
                        logger.Log().Write(t.Exception.GetBaseException(), message, level);
                    else
                        logger.Log().Write(message, level);
                }
            }).Forget();
        }

        /// <summary>
        /// Waits for the task at most the given time; true when it finished within it.
        /// </summary>
        public static async Task<bool> Timeout(this Task task, int milliseconds) => task != null && await Task.WhenAny(task, Task.Delay(milliseconds)) == task;

        /// <summary>
        /// Awaits the task and drops any exception it ends with.
        /// </summary>
        public static async Task SwallowException(this Task task)
        {
            try
            {
                await task;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The task's result, or defaultValue when the task fails.
        /// </summary>
        public static async Task<T> FromResultOrDefault<T>(this Task<T> task, T defaultValue)
        {
            try
            {
                return await task;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Awaits the task and logs, then drops, any exception it ends with.
        /// </summary>
        public static async Task SwallowExceptionWithLogging(this Task task, string message, IEnableLogger logger)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                logger.Log().Error(ex, message);
            }
        }

        /// <summary>
        /// The await rethrows the unwrapped exception and also catches cancellation, so unlike
        /// LogFaulted a canceled task is logged.
        /// </summary>
        public static async Task AwaitAndLogFaulted(this Task task, string message, IEnableLogger logger)
        {
            try 
            {
                await task;
            }
            catch (Exception ex)
            {
                logger.Log().WarnException(message, ex);
            }
        }
    }
}
