/*
 * Puts Xamarin.Forms Device dispatching and Task.Run behind IThreadInvocationHelper. The
 * main-thread methods and StartTimer forward to Device, and the background methods forward to
 * Task.Run. StartTimerOnBackgroundThread and DelayAsync build their own loops from Task.Delay.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalleVik.Portable.Extensions
{
    /// <summary>
    /// Runs work on the main (UI) thread or on the thread pool, and starts timers on either.
    /// </summary>
    public interface IThreadInvocationHelper
    {
        void BeginInvoke(Action action);

        Task InvokeOnMainThreadAsync(Action action);

        Task InvokeOnMainThreadAsync(Func<Task> action);

        Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> func);

        /// <summary>
        /// The token is handed to Task.Run, which cancels only a task that has not started yet;
        /// running work must check the token itself.
        /// </summary>
        Task InvokeOnBackgroundThread(Action action, CancellationToken cancellationToken = default);

        Task InvokeOnBackgroundThread(Func<Task> action, CancellationToken cancellationToken = default);

        Task<T> InvokeOnBackgroundThread<T>(Func<T> func, CancellationToken cancellationToken = default);

        Task<T> InvokeOnBackgroundThread<T>(Func<Task<T>> func, CancellationToken cancellationToken = default);

        /// <summary>
        /// Calls the callback on the main thread every interval while it returns true.
        /// </summary>
        void StartTimer(TimeSpan interval, Func<bool> callback);

        void StartTimerOnBackgroundThread(TimeSpan interval, Func<bool> callback);

        Task DelayAsync(TimeSpan delay, Func<Task> action);
    }

    public class ThreadInvocationHelper : IThreadInvocationHelper
    {
        /// <summary>
        /// Queues the action on the UI thread and returns without waiting for it.
        /// </summary>
        public void BeginInvoke(Action action) => Device.BeginInvokeOnMainThread(action);

        public Task InvokeOnMainThreadAsync(Action action) => Device.InvokeOnMainThreadAsync(action);

        public Task InvokeOnMainThreadAsync(Func<Task> action) => Device.InvokeOnMainThreadAsync(action);

        public Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> func) => Device.InvokeOnMainThreadAsync(func);

        public Task InvokeOnBackgroundThread(Action action, CancellationToken cancellationToken = default) => Task.Run(action, cancellationToken);

        public Task InvokeOnBackgroundThread(Func<Task> action, CancellationToken cancellationToken = default) => Task.Run(action, cancellationToken);

        public Task<T> InvokeOnBackgroundThread<T>(Func<T> func, CancellationToken cancellationToken = default) => Task.Run(func, cancellationToken);

        public Task<T> InvokeOnBackgroundThread<T>(Func<Task<T>> func, CancellationToken cancellationToken = default) => Task.Run(func, cancellationToken);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => Device.StartTimer(interval, callback);

        /// <summary>
        /// Each pass waits the interval and then runs the callback on a pool thread, and a false
        /// return ends the loop. The next wait starts only after the callback returns, so ticks
        /// never overlap and the period grows by the callback's run time.
        /// </summary>
        public void StartTimerOnBackgroundThread(TimeSpan interval, Func<bool> callback)
        {
            Task.Run(async () =>
            {
                do
                    await Task.Delay(interval).ConfigureAwait(false);
                while (callback());
            });
        }

        /// <summary>
        /// Because of ConfigureAwait(false), the action may start on a pool thread rather than in
        /// the caller's context. The returned task completes when the action's own task does.
        /// </summary>
        public async Task DelayAsync(TimeSpan delay, Func<Task> action)
        {
            await Task.Delay(delay).ConfigureAwait(false);
            await action().ConfigureAwait(false);
        }
    }
}
