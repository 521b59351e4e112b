/*
 * Implements Splat's ILogger by writing messages at or above a settable minimum level to debug
 * output. The exception and type overloads fold their extra data into one string and pass it to
 * the two-argument Write, so the level check lives in one place.
 */
using System;
using System.Diagnostics;
using Splat;

namespace DalleVik.Portable.Services
{
    public class PortableLogger : ILogger
    {
        public PortableLogger()
        {
        }

        /// <summary>
        /// Until Level is set, this holds the enum's default zero value.
        /// </summary>
        LogLevel _level;
        public LogLevel Level
        {
            get
            {
                return _level;
            }
            set
            {
                _level = value;
            }
        }

        public void Write(string message, LogLevel logLevel)
        {
            // Messages exactly at Level are written too; ordering follows LogLevel's numeric
            // values.
            if (logLevel >= Level)
            {
                // Debug.WriteLine calls are dropped when built without DEBUG.
                Debug.WriteLine(message);
            }
        }

        /// <summary>
        /// The exception is appended through its ToString after a space.
        /// </summary>
        public void Write(Exception exception, string message, LogLevel logLevel) => Write($"{message} {exception}", logLevel);

        /// <summary>
        /// A null type yields an empty name, so "hi" becomes ": hi".
        /// </summary>
        public void Write(string message, Type type, LogLevel logLevel) => Write($"{type?.Name}: {message}", logLevel);

        public void Write(Exception exception, string message, Type type, LogLevel logLevel) => Write($"{type?.Name}: {message} {exception}", logLevel);
    }
}
