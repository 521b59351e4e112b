using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace DalleVik.RemoteOperations.Threading;

/// <summary>
/// A one-slot semaphore used as a lock that throws when entry times out, reporting which caller
/// still holds it.
/// </summary>
public class SafeMutex
{
    /// <summary>
    /// Initial and maximum count of one, so only one holder at a time; a Release without a matching
    /// Wait throws SemaphoreFullException.
    /// </summary>
    private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);
    private string lockedTag = string.Empty;
    private bool showDebugInfo = false;

    //timeout to wait for entering the semaphore.
    int Timeout { get; set; } = 20000;

    /// <summary>
    /// Default wait of 20000 milliseconds, that is 20 seconds, before a wait is reported as a
    /// deadlock.
    /// </summary>
    public SafeMutex() => this.Timeout = 20000;

    public SafeMutex(int timeout) => this.Timeout = timeout;

    //provide current count that semaphore is in.
    public int CurrentCount => this.semaphore.CurrentCount;

    /// <summary>
    /// Waits with the specified CallerFilePath, CallerMemberName, CallerLineNumber and item key.
    /// </summary>
    /// <param name="callerFile">Caller file.</param>
    /// <param name="callerMember">Caller member.</param>
    /// <param name="callerLine">Caller line.</param>
    /// <param name="itemKey">Item key.</param>
    public void Wait(
        [CallerFilePath] string callerFile = "",
        [CallerMemberName] string callerMember = "",
        [CallerLineNumber] int callerLine = -1,
        string? itemKey = default)
    {
        // The tag records caller member, file, line and optional item key so a timeout message can
        // name the current holder.
        string myLockedTag = this.GetLockedTag(callerFile, callerMember, callerLine, itemKey);
        if (this.showDebugInfo)
        {
            this.LogMessage($"{myLockedTag} waiting");
        }

        //wait for the semaphore to open up for locking.
        var myEnter = this.semaphore.Wait(this.Timeout);
        if (!myEnter)
        {
            var myMessage = string.Format(
                "[SafeMutex] DEADLOCK: Cannot wait for '{0}', because semaphore is still locked by '{1}', current count of '{2}'.",
                myLockedTag,
                this.lockedTag,
                this.semaphore.CurrentCount);
            // A timed-out wait throws instead of returning false, so callers never continue
            // without holding the lock.
            throw new Exception(myMessage);
        }

        // Set only after entry, so lockedTag always names the latest successful entrant.
        this.lockedTag = myLockedTag;
    }

    /// <summary>
    /// Waits the async with the specified action, CallerFilePath, CallerMemberName, CallerLineNumber and item key.
    /// </summary>
    /// <param name="callerFile">Caller file.</param>
    /// <param name="callerMember">Caller member.</param>
    /// <param name="callerLine">Caller line.</param>
    /// <param name="itemKey">Item key.</param>
    public async Task<bool> WaitAsync(
        [CallerFilePath] string callerFile = "",
        [CallerMemberName] string callerMember = "",
        [CallerLineNumber] int callerLine = -1,
        string? itemKey = default)
    {
        string myLockedTag = this.GetLockedTag(callerFile, callerMember, callerLine, itemKey);
        if (this.showDebugInfo)
        {
            this.LogMessage($"{myLockedTag} waiting");
        }

        //wait for the semaphore to open up for locking.
        bool myEnter = await this.semaphore.WaitAsync(this.Timeout).ConfigureAwait(false);
        if (myEnter == false)
        {
            string myMessage = string.Format(
                "[SafeMutex] DEADLOCK: Cannot waitAsync for '{0}', because semaphore is still locked by '{1}', current count of '{2}'.",
                myLockedTag,
                this.lockedTag,
                this.semaphore.CurrentCount);
            throw new Exception(myMessage);
        }

        this.lockedTag = myLockedTag;
        // Always true here, because a failed wait throws instead.
        return myEnter;
    }

    /// <summary>
    /// Waits the async with the specified waitTimeout, action, CallerFilePath, CallerMemberName, CallerLineNumber and
    /// item key.
    /// </summary>
    /// <param name="callerFile">Caller file.</param>
    /// <param name="callerMember">Caller member.</param>
    /// <param name="callerLine">Caller line.</param>
    /// <param name="itemKey">Item key.</param>
    public async Task<bool> WaitAsync(
        int waitTimeout,
        [CallerFilePath] string callerFile = "",
        [CallerMemberName] string callerMember = "",
        [CallerLineNumber] int callerLine = -1,
        string? itemKey = default)
    {
        string myLockedTag = this.GetLockedTag(callerFile, callerMember, callerLine, itemKey);
        if (this.showDebugInfo)
        {
            this.LogMessage($"{myLockedTag} waiting");
        }

        //wait for the semaphore to open up for locking.
        bool myEnter = await this.semaphore.WaitAsync(waitTimeout).ConfigureAwait(false);
        if (myEnter == false)
        {
            string myMessage = string.Format(
                "[SafeMutex] DEADLOCK: Cannot waitAsync for '{0}', because semaphore is still locked by '{1}', current count of '{2}'.",
                myLockedTag,
                this.lockedTag,
                this.semaphore.CurrentCount);
            throw new Exception(myMessage);
        }

        this.lockedTag = myLockedTag;
        return myEnter;
    }

    /// <summary>
    /// Waits the async with the specified timeSpan, action, CallerFilePath, CallerMemberName, CallerLineNumber and
    /// item key.
    /// </summary>
    /// <param name="callerFile">Caller file.</param>
    /// <param name="callerMember">Caller member.</param>
    /// <param name="callerLine">Caller line.</param>
    /// <param name="itemKey">Item key.</param>
    public async Task<bool> WaitAsync(
        TimeSpan timeSpan,
        [CallerFilePath] string callerFile = "",
        [CallerMemberName] string callerMember = "",
        [CallerLineNumber] int callerLine = -1,
        string? itemKey = default)
    {
        string myLockedTag = this.GetLockedTag(callerFile, callerMember, callerLine, itemKey);
        if (this.showDebugInfo)
        {
            this.LogMessage($"{myLockedTag} waiting");
        }

        //wait for the semaphore to open up for locking.
        bool myEnter = await this.semaphore.WaitAsync(timeSpan).ConfigureAwait(false);
        if (myEnter == false)
        {
            string myMessage = string.Format(
                "[SafeMutex] DEADLOCK: Cannot waitAsync for '{0}', because semaphore is still locked by '{1}', current count of '{2}'.",
                myLockedTag,
                this.lockedTag,
                this.semaphore.CurrentCount);
            throw new Exception(myMessage);
        }

        this.lockedTag = myLockedTag;
        return myEnter;
    }

    /// <summary>
    /// Release the specified CallerFilePath, CallerMemberName and CallerLineNumber.
    /// </summary>
    /// <param name="callerFile">Caller file.</param>
    /// <param name="callerMember">Caller member.</param>
    /// <param name="callerLine">Caller line.</param>
    /// <param name="itemKey">Item key.</param>
    public void Release(
        [CallerFilePath] string callerFile = "",
        [CallerMemberName] string callerMember = "",
        [CallerLineNumber] int callerLine = -1,
        string? itemKey = default)
    {
        if (this.showDebugInfo)
        {
            this.LogMessage($"{this.lockedTag} releasing");
        }

        //release the semaphore.
        this.semaphore.Release();
        // Release does not check that the caller is the holder; it clears the tag whatever was
        // stored.
        this.lockedTag = string.Empty;
    }

    /// <summary>
    /// Lock the specified action, CallerFilePath, CallerMemberName, CallerLineNumber and item key.
    /// </summary>
    /// <param name="action">Action.</param>
    /// <param name="callerFile">Caller file.</param>
    /// <param name="callerMember">Caller member.</param>
    /// <param name="callerLine">Caller line.</param>
    /// <param name="itemKey">Item key.</param>
    public async Task Lock(
        Func<Task> action,
        [CallerFilePath] string callerFile = "",
        [CallerMemberName] string callerMember = "",
        [CallerLineNumber] int callerLine = -1,
        string? itemKey = default)
    {
        // Wraps the action so it returns a value, so both overloads share one locking path.
        await this.Lock(async () =>
        {
            await action();
            return true;
        }, callerFile, callerMember, callerLine, itemKey).ConfigureAwait(false);
    }

    /// <summary>
    /// Lock the specified action, CallerFilePath, CallerMemberName, CallerLineNumber and item key.
    /// </summary>
    /// <param name="action">Action.</param>
    /// <param name="callerFile">Caller file.</param>
    /// <param name="callerMember">Caller member.</param>
    /// <param name="callerLine">Caller line.</param>
    /// <param name="itemKey">Item key.</param>
    public async Task<T> Lock<T>(
        Func<Task<T>> action,
        [CallerFilePath] string callerFile = "",
        [CallerMemberName] string callerMember = "",
        [CallerLineNumber] int callerLine = -1,
        string? itemKey = default)
    {
        // Built the same way as GetLockedTag, so messages from Lock and Wait name callers the same
        // way.
        string lockTag = $"{callerMember} on {callerFile}:{callerLine} item:{itemKey}";

        bool lockWait =
            await this.semaphore.WaitAsync(this.Timeout).ConfigureAwait(false);
        // The wait is outside the try, so a timeout throws without ever releasing a slot it did
        // not take.
        if (lockWait == false)
        {
            //throw dead-lock exception.
            var lockErrorMessageFormat =
                "[SafeMutex] DEADLOCK: Cannot enter {0}, because semaphore is still locked by '{1}', current count of '{2}'.";
            var lockErrorMessage =
                $"{string.Format(lockErrorMessageFormat, lockTag, this.lockedTag, this.semaphore.CurrentCount)}";
            throw new Exception(lockErrorMessage);
        }

        // Saved so the finally block can put back whatever tag was there when the lock was
        // entered.
        string previousLockTag = this.lockedTag;
        try
        {
            if (this.showDebugInfo)
            {
                this.LogMessage($"{lockTag} started.");
            }

            //store the current lock tag for a later comparison.
            this.lockedTag = lockTag;
            // Runs inside the try, so the semaphore is released even when the action throws.
            return await action().ConfigureAwait(false);
        }
        finally
        {
            if (this.showDebugInfo)
            {
                this.LogMessage($"{lockTag} ended.");
            }

            //clean-up gracefully.
            this.lockedTag = previousLockTag;
            // Restoring the tag before releasing keeps another thread that enters next from having
            // its new tag overwritten.
            this.semaphore.Release();
            if (this.showDebugInfo)
            {
                this.LogMessage($"{lockTag} lock released.");
            }
        }
    }

    /// <summary>
    /// Gets the locked tag.
    /// </summary>
    /// <returns>The locked tag.</returns>
    /// <param name="callerFile">Caller file.</param>
    /// <param name="callerMember">Caller member.</param>
    /// <param name="callerLine">Caller line.</param>
    /// <param name="itemKey">Item key.</param>
    private string GetLockedTag(
        string callerFile = "",
        string callerMember = "",
        int callerLine = -1,
        string? itemKey = default)
    {
        return $"{callerMember} on {callerFile}:{callerLine} item:{itemKey}";
    }

    private void LogMessage(string message)
    {
        // Masking the hash with 0x1fff keeps it in 0 to 8191, so the printed id falls between 1000
        // and 9191.
        var semaId = 1000 + (this.semaphore.GetHashCode() & 0x1fff);
        Console.WriteLine($"T#{Thread.CurrentThread.ManagedThreadId} S#{semaId}:{this.semaphore.CurrentCount} - {message}");
    }
}
