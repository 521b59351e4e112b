using System;
using System.Runtime.Serialization;

namespace DalleVik.Portable.Exceptions
{
    /// <summary>
    ///  This class acts as a common base class for all DalleVik Service exceptions.
    /// </summary>
    public abstract class DalleVikServiceExceptionBase : Exception
    {
        /// <summary>
        /// Abstract base for service errors. The PoP service exceptions below derive from it.
        /// </summary>
        public DalleVikServiceExceptionBase() : base() { }

        public DalleVikServiceExceptionBase(string message) : base(message) { }

        public DalleVikServiceExceptionBase(string message, Exception innerException) : base(message, innerException) { }

        protected DalleVikServiceExceptionBase(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Exception class that is raised when a ride is too short
    /// </summary>
    public class RideTooShortException : ArgumentException
    {
        /// <summary>
        /// Derives from ArgumentException rather than the service base, so service-error handlers
        /// do not catch it.
        /// </summary>
        public RideTooShortException() : base("ride too short.") { }
    }

    public class SafeMutexDeadlockException : ArgumentException
    {
        /// <summary>
        /// Also an ArgumentException, outside the service hierarchy.
        /// </summary>
        public SafeMutexDeadlockException(string message) : base(message)
        {
        }
    }
}
