using System;

namespace DalleVik.Portable.Exceptions
{
    /// <summary>
    /// Location service not enabled exception.
    /// </summary>
    public class LocationServiceNotEnabledException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LocationServiceNotEnabledException"/> class.
        /// </summary>
        public LocationServiceNotEnabledException() : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationServiceNotEnabledException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public LocationServiceNotEnabledException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationServiceNotEnabledException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="innerException">Inner exception.</param>
        public LocationServiceNotEnabledException(string message, Exception innerException) : base(message, innerException) { }
    }
}
