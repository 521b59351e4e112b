using System;

namespace DalleVik.Portable.Exceptions
{
    /// <summary>
    /// Invalid current location exception.
    /// </summary>
    public class InvalidCurrentLocationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidCurrentLocationException"/> class.
        /// </summary>
        public InvalidCurrentLocationException() : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidCurrentLocationException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public InvalidCurrentLocationException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidCurrentLocationException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="innerException">Inner exception.</param>
        public InvalidCurrentLocationException(string message, Exception innerException) : base(message, innerException) { }
    }
}
