/*
 * Reports the device language as a PlatformCulture built from the Java default locale string, such
 * as en_US.
 */
using DalleVik.Portable.I18n;

namespace DalleVik.Droid.LocalServices
{
    public class DeviceLanguage : IDeviceSystemLanguage
    {
        public PlatformCulture GetDeviceLanguage()
        {
            return new PlatformCulture(Java.Util.Locale.Default.ToString());
        }
    }
}
