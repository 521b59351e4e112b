/*
 * An exception that carries optional diagnostic data alongside the usual message and inner
 * exception. Each constructor stores CustomData and Tags as given, so either may be null.
 */
using System;
using System.Collections.Generic;

namespace DalleVik.Portable
{
    public class DalleVikException : Exception
    {
        public DalleVikException(Dictionary<string, object> customData = null, List<KeyValuePair<string, string>> tags = null)
        {
            CustomData = customData;
            Tags = tags;
        }

        public DalleVikException(string message, Dictionary<string, object> customData = null, List<KeyValuePair<string, string>> tags = null) : base(message)
        {
            CustomData = customData;
            Tags = tags;
        }

        public DalleVikException(string message, Exception innerException, Dictionary<string, object> customData = null, List<KeyValuePair<string, string>> tags = null) : base(message, innerException)
        {
            CustomData = customData;
            Tags = tags;
        }

        /// <summary>
        /// Tags is a list of pairs rather than a dictionary, so the same key can appear more than
        /// once.
        /// </summary>
        public List<KeyValuePair<string, string>> Tags { get; set; }

        public Dictionary<string, object> CustomData { get; set; }
    }
}
