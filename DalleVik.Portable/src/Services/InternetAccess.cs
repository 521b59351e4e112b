/*
 * Defines internet availability as available, unavailable or unknown.
 */
namespace DalleVik.Portable.Services
{
	public enum InternetAccess
	{
		Available,
		Unavailable,
		Unknown
	}
}
