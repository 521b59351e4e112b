using System;
using System.Threading.Tasks;
using Splat;
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable
{
    /// <summary>
    /// Debounces events by waiting a given amount of time after the last event to notify.
    /// </summary>
    public class Debouncer<T> : IEnableLogger
    {
        private readonly int milliseconds;
        private readonly Action<T> operation;
        private readonly Func<T, Task> operationAsync;
        private readonly IThreadInvocationHelper mainThread;
        private readonly object mutex = new object();

        private bool pendingUpdate;
        private T pendingState;

        public Debouncer(Action<T> operation, int milliseconds, IThreadInvocationHelper mainThread)
        {
            this.operation = operation;
            this.milliseconds = milliseconds;
            this.mainThread = mainThread;
        }

        public Debouncer(Func<T, Task> task, int milliseconds, IThreadInvocationHelper mainThread)
        {
            operationAsync = (arg) =>
            {
                return task(arg);
            };

            this.milliseconds = milliseconds;
            this.mainThread = mainThread;
        }

        /// <summary>
        /// Only the first call while no run is pending schedules OnStateSettled. Later calls just
        /// replace pendingState, so the operation runs once, with the latest value, a delay of
        /// milliseconds after the scheduling call.
        /// </summary>
        public void Invoke(T newState)
        {
            lock (mutex)
            {
                pendingState = newState; // Overwrite the pending state with the new one

                if (!pendingUpdate)
                {
                    pendingUpdate = true;

                    // Note: We wait even if the pending state hasn't changed
                    mainThread.InvokeOnMainThreadAsync(OnStateSettled).Forget();
                }
            }
        }

        /// <summary>
        /// Runs through mainThread, and ConfigureAwait(true) keeps the operation on that context
        /// after the delay.
        /// </summary>
        private async Task OnStateSettled()
        {
            bool taken = false;

            try
            {
                await Task.Delay(milliseconds).ConfigureAwait(true); // Wait after the most recent update

                T pending;

                lock (mutex)
                {
                    pending = pendingState;
                    pendingUpdate = false; // Invoke calls from here on schedule a new run
                    taken = true;
                }

                // Only one of operation and operationAsync is set, depending on which constructor
                // was used.
                if (operation != null)
                {
                    operation(pending);
                }

                if (operationAsync != null)
                {
                    await operationAsync(pending);
                }
            }
            finally
            {
                // Cleared here too if the delay fails, so the next Invoke can schedule again.
                lock (mutex)
                {
                    if (!taken)
                    {
                        pendingUpdate = false;
                    }
                }
            }
        }
    }
}
