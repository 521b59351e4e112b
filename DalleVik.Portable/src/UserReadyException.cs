/*
 * An exception whose message is meant to be shown to the user, optionally with a title. The
 * GlobalAlert constructor takes its message from the alert's display value.
 */
using System;
using DalleVik.Portable.Models;
using TinyIoC;

namespace DalleVik.Portable
{
    public class UserReadyException : Exception
    {
        public UserReadyException(GlobalAlert alertId) : base(alertId.GetDisplayValue())
        {
        }

        public UserReadyException(string message) : base(message)
        {
        }

        public UserReadyException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public UserReadyException(string title, string message) : base(message)
        {
            Title = title;
        }

        /// <summary>
        /// Set only by the two-string constructor; the other constructors leave it null.
        /// </summary>
        public string Title { get; }
    }
}
