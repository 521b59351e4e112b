using System;

namespace DalleVik.Portable
{
    /// <summary>
    /// Used when the authorization server rejects operations such as login or password reset because the user is not
    /// authorized to perform the operation
    /// </summary>
    public class UserUnauthorizedException : Exception
    {
        /// <summary>
        /// This form keeps the default Exception message. Use the message overloads to say which
        /// operation was rejected.
        /// </summary>
        public UserUnauthorizedException()
        {
        }

        public UserUnauthorizedException(string message)
            : base(message)
        {
        }

        public UserUnauthorizedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
