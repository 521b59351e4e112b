/*
 * Splat logger that writes to the console any message whose level is at or above Level, which
 * starts from Configuration.LogLevel and can be changed later.
 */
using System;
using Splat;
using DalleVik.Portable.Models;

namespace DalleVik.Droid
{
	public class DefaultDroidLogger : ILogger
	{
		public DefaultDroidLogger ()
		{
			this.Level = Configuration.LogLevel;
		}
		public LogLevel Level{ get; set; }

		public void Write (string message, LogLevel logLevel)
		{
			// Lower levels are dropped; the other overloads add the exception and/or type after
			// the message, separated by pipes.
			if (logLevel >= this.Level)
				Console.WriteLine (message);
		}

		public void Write (Exception exception, string message, LogLevel logLevel)
		{
			if (logLevel >= this.Level)
				Console.WriteLine (string.Format ("{0} | Exception: {1}", message, exception));
		}

		public void Write (string message, Type type, LogLevel logLevel)
		{
			if (logLevel >= Level)
				Console.WriteLine (string.Format ("{0} | Type: {1}", message, type));
		}

		public void Write (Exception exception, string message, Type type, LogLevel logLevel)
		{
			if (logLevel >= Level)
				Console.WriteLine (string.Format ("{0} | Exception: {1} | Type: {2}", message, exception, type));
		}
	}
}
