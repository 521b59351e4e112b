/*
 * Runs a callback on the thread pool, first after dueTime milliseconds and then every period
 * milliseconds, until Dispose cancels the token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.Portable.Extensions
{
    public sealed class Timer : CancellationTokenSource, IDisposable
    {
        public Timer(TimerCallback callback, object state, int dueTime, int period)
        {
            var task = Task.Delay(dueTime, Token);
            // If the token is cancelled during the first delay, that delay ends cancelled and this
            // continuation never runs, so the callback is never called.
            task.ContinueWith(async (t, s) =>
            {
                var tuple = (Tuple<TimerCallback, object>)s;
                while (!IsCancellationRequested)
                {
                    // Each tick starts the callback without waiting for it to finish. Cancellation
                    // is checked only between ticks.
                    Task.Run(() => tuple.Item1(tuple.Item2));
                    await Task.Delay(period);
                }
            },
            Tuple.Create(callback, state),
            CancellationToken.None,
            TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
        }

        public new void Dispose()
        {
            base.Cancel();
        }
    }
}
