/*
 * An HttpRequestException that carries only a message, so HttpRequestException handlers also catch
 * it.
 */
using System.Net.Http;

namespace DalleVik.Portable.Exceptions
{
    public class IncompleteRideException : HttpRequestException
    {
        public IncompleteRideException(string message) : base(message)
        {
        }
    }
}
