/*
 * Declares reading a device ID synchronously and an advertising ID asynchronously.
 */
using System.Threading.Tasks;

namespace DalleVik.Portable.Services.Device
{
	public interface IDeviceInfoService
	{
		string GetDeviceID();
		Task<string> GetAdvertizingID();
	}
}
