/*
 * Navigation exception with no extra data; a handler for NavigationException also catches it.
 */
namespace DalleVik.Portable.Exceptions
{
    public class ReauthenticationRequiredNavException : NavigationException
    {
        public ReauthenticationRequiredNavException() : base() { }

        public ReauthenticationRequiredNavException(string message) : base(message) { }
    }
}
