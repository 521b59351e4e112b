/*
 * Maps Android's default locale to a .NET culture and applies a chosen culture to the app's
 * threads.
 */
using System.Globalization;
using System.Threading;
using DalleVik.Portable.Services;

namespace DalleVik.Droid.LocalServices
{
    /// <summary>
    /// The device's language and region, as Android's default locale gives them ("en_US" is en-US).
    /// </summary>
    public class DroidLocalizationService : LocalizationServiceBase
    {
        public override CultureInfo GetCurrentCultureInfo()
        {
            var locale = Java.Util.Locale.Default;
            try
            {
                // Language en with country US gives en-US; an empty country gives just en.
                return new CultureInfo(string.IsNullOrEmpty(locale.Country) ? locale.Language : locale.Language + "-" + locale.Country);
            }
            catch (CultureNotFoundException)
            {
                // If .NET does not know the pair, the culture falls back to the language alone.
                return new CultureInfo(locale.Language);
            }
        }

        public override void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ci;
            // Also set as the default, so threads created later start with this culture.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = ci;
        }

        public override string GetSupportedAppLanguage(string appLanguage, string appLanguageWithRegion) => appLanguageWithRegion ?? appLanguage;
    }
}
