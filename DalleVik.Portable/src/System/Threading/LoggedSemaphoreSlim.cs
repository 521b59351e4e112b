/*
 * Wraps a SemaphoreSlim so that an asynchronous wait that fails to enter in time throws an
 * exception tagged with the wrapper's construction site, instead of returning false. Release,
 * CurrentCount and Dispose pass straight through.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace System.Threading
{
    public class LoggedSemaphoreSlim : IDisposable
    {
        private readonly SemaphoreSlim semaphore;
        private readonly string tag;

        public LoggedSemaphoreSlim(int start, [CallerFilePath] string path = "", [CallerLineNumber] int line = 0)
        {
            semaphore = new SemaphoreSlim(start);
            // Caller attributes fill this with the constructing file and line, e.g. "Foo.cs:42".
            tag = $"{path}:{line}";
        }

        public LoggedSemaphoreSlim(int start, int max, [CallerFilePath] string path = "", [CallerLineNumber] int line = 0)
        {
            semaphore = new SemaphoreSlim(start, max);
            tag = $"{path}:{line}";
        }

        public async Task<bool> WaitAsync()
        {
            // Waits at most 5000 ms; a timeout throws, so this only returns true.
            var entered = await semaphore.WaitAsync(5000);
            if (!entered)
            {
                throw new Exception("Deadlock: " + tag);
            }

            return entered;
        }

        public async Task<bool> WaitAsync(int timeout)
        {
            // A timeout of 10000 is clamped to 5000, but -1 stays -1 and waits indefinitely.
            var entered = await semaphore.WaitAsync(Math.Min(timeout, 5000));
            if (!entered)
            {
                throw new Exception("Deadlock: " + tag);
            }

            return entered;
        }

        public async Task<bool> WaitAsync(TimeSpan timeout)
        {
            // This TimeSpan timeout is not clamped.
            var entered = await semaphore.WaitAsync(timeout);
            if (!entered)
            {
                throw new Exception("Deadlock: " + tag);
            }

            return entered;
        }

        public void Wait()
        {
            // Blocks with no timeout and never throws the tagged exception.
            semaphore.Wait();
        }

        public int CurrentCount => semaphore.CurrentCount;

        public int Release() => semaphore.Release();
        public void Dispose() => semaphore.Dispose();


    }
}
