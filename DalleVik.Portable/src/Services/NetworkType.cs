/*
 * Defines network connection kinds, with Unknown as the first, zero value.
 */
namespace DalleVik.Portable.Services
{
	public enum NetworkType
	{
		Unknown,
		Bluetooth,
		Cellular,
		Ethernet,
		WiFi
	}
}
