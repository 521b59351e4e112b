using System;
using System.Runtime.Serialization;

namespace DalleVik.Portable.Exceptions.ServiceClientExceptions
{
    /// <summary>
    /// Abstract base for service-client errors, separate from DalleVikServiceExceptionBase; a
    /// handler for one does not catch the other.
    /// </summary>
    public abstract class ServiceClientBaseException : Exception
    {
        public ServiceClientBaseException() : base() { }
        public ServiceClientBaseException(string message) : base(message) { }
        public ServiceClientBaseException(string message, Exception innerException) : base(message, innerException) { }
        protected ServiceClientBaseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
