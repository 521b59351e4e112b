using System;

namespace DalleVik.Portable.Exceptions
{
    /// <summary>
    /// Derived from the Navigation Exception; raised when a navigation parameter is missing
    /// </summary>
    public class MissingNavParamException : NavigationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MissingNavParamException"/> class.
        /// </summary>
        public MissingNavParamException()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingNavParamException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public MissingNavParamException(string message) : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingNavParamException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="innerException">Inner exception.</param>
        public MissingNavParamException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
