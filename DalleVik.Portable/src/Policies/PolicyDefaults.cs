using Polly;

namespace DalleVik.Portable.Policies
{
    /// <summary>
    /// Contains default values for policies, like timeout, retry amounts etc.
    /// </summary>
    public static class PolicyDefaults
    {
        /// <summary>
        /// Retry settings; three retries means up to four attempts in total.
        /// </summary>
        public static class WaitAndRetry
        {
            public const int RetryCount = 3;

            /// <summary>
            /// Median delay before the first retry, in seconds.
            /// </summary>
            public const int MedianFirstRetryDelayInSeconds = 3;
        }

        public static class Bulkhead
        {
            /// <summary>
            /// At most three calls run at once.
            /// </summary>
            public const int MaxParallelization = 3;
            /// <summary>
            /// Queue length is effectively unbounded, so excess calls wait instead of being
            /// rejected.
            /// </summary>
            public const int MaxQueueing = int.MaxValue;
        }
    }
}
