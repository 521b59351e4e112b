/*
 * Declares an OS version check and a settable language-changed flag.
 */
namespace DalleVik.Portable.Services.Device
{
	public interface IDeviceOSVersionService
	{
		bool IsOSVersionGreaterOrEqualTo(int majorVersion, int minorVersion);
		bool LanguageChangedInCurrentInstance { get; set; }
	}
}
