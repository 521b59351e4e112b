using System;

namespace DalleVik.Portable.Services
{
    /// <summary>
    /// The health check could not be read: the server failed, answered other than OK, or sent no constants.
    /// </summary>
    public class HealthCheckException : Exception
    {
        public HealthCheckException()
        {
        }

        public HealthCheckException(string message) : base(message)
        {
        }
    }
}
