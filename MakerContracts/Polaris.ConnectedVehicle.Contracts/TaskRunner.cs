using System;
using System.Threading;
using System.Threading.Tasks;

namespace Polaris.ConnectedVehicle.Contracts
{
    public static class TaskRunner
    {
        /// <summary>Runs the action with the argument on the context that was current at the call
        /// (the main thread when called from it), else on the thread pool.</summary>
        public static Task PostToMainThread<T>(Func<T, Task> action, T argument)
        {
            var context = SynchronizationContext.Current;
            if (context == null)
                return Task.Run(() => action(argument));
            var done = new TaskCompletionSource<bool>();
            context.Post(async _ =>
            {
                try { await action(argument); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            }, null);
            return done.Task;
        }
    }
}
