/*
 * Reports a navigation outcome: a success flag, any exception, and an optional page instance id.
 */
using System;

namespace DalleVik.Portable.Models
{
	public interface INavigationResult
	{
		bool Success { get; set; }

		Exception Exception { get; set; }

		Guid? PageInstanceId { get; set; }
	}
}
