/*
 * Declares a single action, opening the device's language settings.
 */
namespace DalleVik.Portable.Services.Device
{
	public interface IAppSettingsService
	{
		void OpenLanguageSettings();
	}
}
