using System;

namespace DalleVik.Portable
{
    /// <summary>
    /// Used when an auth service attempts an operation against the remote service that would have an unknown effect if performed multiple times in a short period
    /// e.g. changing the password or PIN
    /// </summary>
    public class ActionTooFrequentException : Exception
    {
        public ActionTooFrequentException()
        {
        }

        /// <summary>
        /// This is how long the caller should wait before retrying. The parameterless constructor
        /// leaves it at 0.
        /// </summary>
        public ActionTooFrequentException(int secondsBeforeActionAllowed)
        {
            SecondsBeforeActionAllowed = secondsBeforeActionAllowed;
        }

        public int SecondsBeforeActionAllowed { get; set; }
    }
}
