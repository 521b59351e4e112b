using System;

namespace DalleVik.Portable
{
    /// <summary>
    /// Used when the platform determines that network is unavailable.
    /// </summary>
    public class NetworkUnreachableException : Exception
    {
        /// <summary>
        /// No message. IsNetworkException and CanPollyRetryForException both test for this exact
        /// type.
        /// </summary>
        public NetworkUnreachableException()
        {
        }
    }
}
