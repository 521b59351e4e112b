/*
 * Keeps an offset between the device clock and NTP time and adds it to UtcNow and Now. Reading
 * either clock before a successful sync starts a background Synchronize and returns at once with
 * the current offset, which is zero until a sync succeeds. Synchronize holds a mutex and makes up
 * to 10 calibration attempts 300 ms apart. A measurement is accepted only if its round-trip
 * latency is below the current error bound. Unix epoch conversions and a relative hours-or-days
 * string are also provided.
 */
using DalleVik.Portable.Exceptions;
using DalleVik.Portable.Extensions;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DalleVik.Portable.Services
{
    public static class SyncTime
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Starting error bound, so the first accepted calibration needs a round trip under 5000
        /// ms.
        /// </summary>
        private static readonly TimeSpan MaximumError = TimeSpan.FromMilliseconds(5000);
        /// <summary>
        /// The retry loop runs only while the error is above this.
        /// </summary>
        private static readonly TimeSpan MinimumError = TimeSpan.FromMilliseconds(0);
        private static TimeSpan timeAdjustment = TimeSpan.FromSeconds(0);
        /// <summary>
        /// Lowered to each accepted calibration's latency, which makes later measurements harder to
        /// accept.
        /// </summary>
        private static TimeSpan error = MaximumError;

        private static int syncAttemptCount = 0;
        private static bool isTimeSynced = false;

        /// <summary>
        /// Serializes Synchronize runs. Its deadlock exception is caught there, and the call is
        /// then skipped.
        /// </summary>
        private static SafeMutex semaphoreSlim = new SafeMutex(3500);
        private static IThreadInvocationHelper threadHelper;

        private static bool showDebugInfo = false;


        // This will not sync it, at this point 
        public static void DisableCalibration()
        {
            // A zero error ends the retry loop before any attempt and makes every calibration fail
            // the comparison. isTimeSynced stays false, though, so clock reads keep scheduling
            // syncs that do nothing.
            error = TimeSpan.FromSeconds(0);
        }
        public static DateTime UtcNow
        {
            get
            {
                // Don't let this run on main thread.  If the time has not been sync'ed or if login has not been sync'ed, then
                // its not going to work.
                if (!isTimeSynced)
                {
                    // Not awaited, so the returned time may still lack the adjustment.
                    RunSynchronizeInBackgroundAndForget();
                }

                return DateTime.UtcNow + timeAdjustment;
            }
        }

        /// <summary>
        /// async void, so callers can't await it; every exception is caught and written to the
        /// console here.
        /// </summary>
        public static async void RunSynchronizeInBackgroundAndForget()
        {
            try
            {
                await Task.Run(Synchronize);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"ERROR: Failed to synchronize in background.  {ex}");
            }
        }

        public static DateTime Now
        {
            get
            {
                // If the time has not been synced already, it'll attempt another sync each time the time is requested
                // until it is successful.  This can result in infinitely many calls to Sycn, which is more than we would
                // need to if we were waiting on a failed Sync result.  As this issue has been left unresolved already, it 
                // may be preferable to keep the current structure.
                if (!isTimeSynced)
                {
                    if (threadHelper == null)
                        threadHelper = AppIoC.Resolve<IThreadInvocationHelper>();

                    threadHelper.InvokeOnBackgroundThread(Synchronize).Forget();
                }

                return DateTime.Now + timeAdjustment;
            }
        }

        public static double ToUnixMilliseconds(this DateTime target)
        {
            // ToUniversalTime treats an Unspecified kind as local time. The Epoch itself gives 0.
            return (target.ToUniversalTime() - Epoch).TotalMilliseconds;
        }

        public static double ToUnixSeconds(this DateTime target)
        {
            // For example, 1500 ms becomes 1.5.
            return target.ToUnixMilliseconds() / 1000;
        }

        public static DateTime FromUnixMilliseconds(double milliseconds)
        {
            // The result has Utc kind because Epoch does.
            return Epoch + TimeSpan.FromMilliseconds(milliseconds);
        }

        public static DateTime FromUnixSeconds(double seconds)
        {
            // The cast drops fractions of a millisecond, so 1.0005 s becomes 1000 ms.
            return SyncTime.FromUnixMilliseconds((long)(seconds * 1000));
        }

        public static async Task Synchronize()
        {
            if (showDebugInfo) { }

            // Returns early once synced, so repeated clock reads cost nothing after the first
            // success.
            if (isTimeSynced)
            {
                return;
            }

            var isLocked = false;
            try
            {
                // isLocked records whether the finally block must release the mutex.
                isLocked = await semaphoreSlim.WaitAsync();

                // Reset on each run, so every call gets a fresh 10 attempts.
                syncAttemptCount = 0;
                while (error > MinimumError && syncAttemptCount < 10)
                {
                    ++syncAttemptCount;
                    try
                    {
                        if (showDebugInfo) { }
                        await TryCalibrateTime();

                        // TryCalibrateTime sets the flag only when it accepts a measurement.
                        if (isTimeSynced)
                        {
                            if (showDebugInfo) { }
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[SyncTime]: {ex}");
                    }
                    // Also runs after a failed attempt; a success leaves through the break and
                    // skips it.
                    await Task.Delay(300);
                }
            }
            catch (SafeMutexDeadlockException ex)
            {
                Console.WriteLine($"[SyncTime]: Deadlock encountered, already trying to calibrate - ignoring this call. {ex}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[SyncTime]: {ex}");
            }
            finally
            {
                if (isLocked)
                {
                    semaphoreSlim.Release();
                }
            }

            if (showDebugInfo) { }
        }

        public static string NumberOfHoursOrDaysDifferenceString(DateTime compareTime)
        {
            // Uses the absolute gap to UtcNow, read afresh for each use. CompareTo ignores Kind,
            // so compareTime is expected in UTC.
            var comparison = compareTime.CompareTo(SyncTime.UtcNow) < 0
                ? SyncTime.UtcNow.Subtract(compareTime)
                : compareTime.Subtract(SyncTime.UtcNow);
            // Days are used once the gap is at least a day, otherwise hours, with a floor of 1.
            // For example, 20 minutes counts as 1 hour.
            var number = Math.Max(comparison.Days > 0 ? comparison.Days : comparison.Hours, 1);

            var numberString = number > 1 ? number.ToString() : string.Empty;
            // A value of 1 drops the number: 30 hours gives "day", 5 hours gives "5 hours" and 3
            // days gives "3 days".
            var unitString = ((number == 1) ? string.Empty : " ") +
                             ((comparison.Days > 0) ? "day" : "hour") + ((number == 1) ? string.Empty : "s");

            return numberString + unitString;
        }

        private static async Task TryCalibrateTime()
        {
            TimeSyncResult calibration;
            try
            {
                calibration = await GetNtpTimeMessage();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[SyncTime]: {ex}");
                // A failed request leaves the offset, error and sync flag unchanged.
                return;
            }

            // For example, with the error at 5 s, a 200 ms round trip is accepted, and only a
            // measurement under 200 ms can replace it later.
            if (calibration.Error < error)
            {
                isTimeSynced = true;
                timeAdjustment = calibration.TimeAdjustment;
                error = calibration.Error;
            }
        }

        private static async Task<TimeSyncResult> GetNtpTimeMessage()
        {
            try
            {
                var callId = DiagnosticsLogger.NextNetworkCallId;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[SyncTime]: {ex}");
            }

            var start = DateTime.UtcNow; // note our start time
            var ntpClient = new NtpServiceClient();
            var networkTime = await ntpClient.GetNetworkTimeAsync();
            // The full round trip, used both as the error and, halved, in the offset.
            var latencyError = DateTime.UtcNow - start;

            try
            {
                // A diagnostics failure is logged and, with a debugger attached, breaks into it;
                // the result is still returned.
                DiagnosticsLogger.RecordMethodCall(start, "SyncTime.GetNtpTimeMessage");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[SyncTime]: {ex}");
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }

            return new TimeSyncResult
            {
                TimeAdjustment = TimeSpan.FromSeconds((networkTime - start).TotalSeconds + latencyError.TotalSeconds / 2),
                Error = latencyError
            };
        }

        /// <summary>
        /// One measurement: the offset to apply and the round-trip latency used as its error.
        /// </summary>
        private class TimeSyncResult
        {
            public TimeSpan TimeAdjustment { get; set; }

            public TimeSpan Error { get; set; }
        }
    }
}
