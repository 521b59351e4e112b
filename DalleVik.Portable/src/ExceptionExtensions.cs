using DalleVik.Portable.Exceptions;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace DalleVik.Portable
{
    public static class ExceptionExtensions
    {
        public static bool IsNetworkException(this Exception exception)
        {
            // OperationCanceledException also covers TaskCanceledException, which HttpClient
            // throws on timeouts.
            if (exception is OperationCanceledException || exception is NetworkUnreachableException)
            {
                return true;
            }

            return false;
        }

        public static bool IsContentRejectedException(this Exception exception)
        {
            if (exception is ContentRejectedException)
                return true;
            return false;
        }

        /// <summary>
        /// Used to flag that we requested an asset from the server, but the server replied that it couldn't find it.  Useful for suppressing reporting and trying to fetch an asset again.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static bool ContentDoesNotExistOnServer(this Exception exception)
        {
            if (exception is NotFoundException)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns ex and its inner chain, outermost first. ex must not be null: the null is added,
        /// and then reading its InnerException throws.
        /// </summary>
        public static IEnumerable<Exception> GetInnerExceptions(this Exception ex)
        {
            var innerExceptions = new List<Exception>();
            var currentException = ex;

            do
            {
                var aggretateException = currentException as AggregateException;
                if (aggretateException != null)
                {
                    // The aggregate itself is listed, then each flattened child with that child's
                    // own chain.
                    innerExceptions.Add(aggretateException);
                    var flattenedException = aggretateException.Flatten();

                    if (flattenedException.InnerExceptions != null)
                    {
                        foreach (var iex in flattenedException.InnerExceptions)
                            innerExceptions.AddRange(GetInnerExceptions(iex));
                    }

                    // Ends the loop, because the flattened children already cover the aggregate's
                    // inner exceptions.
                    currentException = null;
                    continue;
                }

                innerExceptions.Add(currentException);
                currentException = currentException.InnerException;
            }
            while (currentException != null);

            return innerExceptions;
        }

        /// <summary>
        /// Tests whether it is worthwhile to retry operations that throw this exception.
        /// </summary>
        /// <param name="ex">The exception to test.</param>
        /// <returns>True if we should retry after encountering this exception, otherwise False.</returns>
        public static bool CanPollyRetryForException(this Exception ex)
        {
            if (ex is NetworkUnreachableException)
            {
                // The device has determined that the network is off. 
                // We don't retry.  We want to fail fast so we can move to offline mode.
                return false;
            }

            if (ex is HttpRequestException)
            {
                // The HttpClient bubbled up a connection issue or a timeout.
                // We don't retry.  We want to fail fast so we can move to offline mode.
                return false;
            }

            // OperationCanceledException is a SystemException, so it is excluded here to keep it
            // retryable. Other system errors, such as InvalidOperationException, are not retried.
            // NetworkUnreachableException and HttpRequestException are not SystemExceptions, which
            // is why they need their own checks above.
            if (ex is SystemException && !(ex is OperationCanceledException))
            {
                // SocketExceptions occur when the system hasn't detected a loss of network connection and fails attempting a send
                // so don't retry in those cases
                return false;
            }

            // Polly should retry anything that is not explicitly excluded in the logic above.
            return true;
        }
    }
}
