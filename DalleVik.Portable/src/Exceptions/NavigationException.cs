using System;
using System.Runtime.Serialization;

namespace DalleVik.Portable.Exceptions
{
    /// <summary>
    /// Navigation Exception indicates that a problem has occured while trying to Navigate to a new page
    /// </summary>
    public abstract class NavigationException : Exception
    {
        /// <summary>
        /// Abstract, so only subclasses can be thrown; catching this type handles all navigation
        /// failures.
        /// </summary>
        public NavigationException() { }
        public NavigationException(string message) : base(message) { }
        public NavigationException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Lets subclasses support serialization.
        /// </summary>
        protected NavigationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
